/*
 * Shows a red arrow on an endpoint mark only while its placeable is not hidden and has a forced
 * direction. Each frame the arrow is placed along that direction and turned to face it.
 */
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using UnityEngine;

namespace Game.Building.Track
{
    [RequireComponent(typeof(EndpointMark))]
    public class DirectionalIndicator : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer currentDirectionIndicator;
        private EndpointMark endpointMark;

        private EndpointMarkPlaceable EndpointMarkPlaceable => endpointMark.EndpointMarkPlaceable;

        private void Awake()
        {
            endpointMark = GetComponent<EndpointMark>();
            currentDirectionIndicator.color = Ctx.Deps.Colors.UiRed;
            currentDirectionIndicator.gameObject.SetActiveWithCheck(false);
        }

        private void Update()
        {
            var direction = EndpointMarkPlaceable.CurrentDirection;
            var visible = !EndpointMarkPlaceable.IsHidden && EndpointMarkPlaceable.IsDirectionForced;

            currentDirectionIndicator.gameObject.SetActiveWithCheck(visible);
            if (!visible) return;

            var azimuth = direction.GetAzimuth();
            // Without an azimuth the arrow stays active but keeps its last position and rotation.
            if (azimuth == null) return;

            var arrowTransform = currentDirectionIndicator.transform;
            // Offset is 30 units along the normalized (Column, Row) vector while the local z is
            // kept; for example, Column 1 and Row 0 gives (30, 0).
            arrowTransform.localPosition = new Vector3(0, 0, arrowTransform.localPosition.z) + new Vector3(direction.Column, direction.Row).normalized * 30;
            arrowTransform.rotation = Quaternion.Euler(0, 0, - azimuth.Value);
        }
    }
}
