using System.Collections;
using System.Collections.Generic;
using Game.Context;
using UnityEngine;
using Utils;

namespace Game.Hud
{
    using Time = UnityEngine.Time;

    /// <summary>
    /// Keeps an object at a steady on-screen size as the orthographic camera zooms. On each zoom
    /// change it measures how many screen pixels one world unit spans, inverts that, scales by the
    /// UI scale and clamps it, then multiplies by 1.1, baseScaleMultiplier and the initial scale.
    /// The result is stored in toScale, and Update eases the real scale toward it each frame.
    /// Scaling can be paused, which also sets the target to one, or handed off for good to the
    /// parent's transform.
    /// </summary>
    public class ScaleWithZoom : MonoBehaviour
    {
        /// <summary>
        /// The clamp applies to the zoom ratio before the multipliers and initial scale.
        /// </summary>
        [SerializeField]
        [Tooltip("Min/Max scale values")]
        private Vector2 scaleClamp = new Vector2(0.4f, Mathf.Infinity);

        [SerializeField]
        private float scalingSpeed = 5f;

        [SerializeField]
        [Tooltip("Scale will always be multiplied by this value (1 for default scaling)")]
        public float baseScaleMultiplier = 1f;

        [SerializeField]
        private bool scaleInstantlyOnFirstTime = true;
        
        /// <summary>
        /// Cleared after the first Update. Until then, ZoomChanged also writes the scale directly.
        /// </summary>
        private bool firstTimeScale = true;
        
        [SerializeField]
        private Transform targetComponent;

        [SerializeField]
        private bool limitStartScale = false;
        
        /// <summary>
        /// Captured in Awake. Computed targets are multiples of it, and Reset restores it.
        /// </summary>
        private Vector3 initialScale;
        private Vector3 toScale;

        private bool paused = false;

        void Awake()
        {
            if (targetComponent == null)
                targetComponent = transform;

            toScale = initialScale = targetComponent.localScale;
        }

        void Update()
        {
            if (scaleInstantlyOnFirstTime && firstTimeScale)
            {
                targetComponent.localScale = toScale;
                firstTimeScale = false;
            }
            else
            {
                // Lerp clamps its factor to 1. At speed 5 and 60 fps, each frame covers about 8%
                // of the remaining gap, and a very long frame snaps the scale straight to the
                // target.
                targetComponent.localScale = Vector3.Lerp(targetComponent.localScale, toScale, scalingSpeed * Time.deltaTime);
            }
        }
        
        void OnEnable()
        {
            // The target is computed before subscribing, so it is right on enable even if no zoom
            // event follows.
            ZoomChanged(Ctx.Deps.MainCamera.orthographicSize);
            Ctx.Deps.EventManager.ZoomChanged += ZoomChanged;
        }

        void OnDisable()
        {
            Ctx.Deps.EventManager.ZoomChanged -= ZoomChanged;
        }
        
        private IEnumerator ZoomChangeLate()
        {
            yield return new WaitForUpdate();
            
            ZoomChanged(Ctx.Deps.MainCamera.orthographicSize);
        }

        public void EnableScaling()
        {
            paused = false;
            ZoomChanged(Ctx.Deps.MainCamera.orthographicSize);
        }

        public void DisableScaling()
        {
            // The target becomes one, not the initial scale, and Update keeps easing toward it
            // while zoom events are ignored.
            toScale = Vector3.one;
            paused = true;
        }

        private void ZoomChanged(float zoom)
        {
            if (paused)
                return;
            // Example: one world unit spanning 2 pixels at UI scale 1 gives 0.5, which is above
            // the 0.4 minimum. After the 1.1 factor that is 0.55 times the initial scale. Zooming
            // out lowers the pixel count and raises the scale.
            var scale = (Ctx.Deps.MainCamera.WorldToScreenPoint(Vector3.up) - 
                        Ctx.Deps.MainCamera.WorldToScreenPoint(Vector3.zero)).magnitude;
            var newScale = Mathf.Clamp((1f / scale) * UiScalingUtils.GetUiScale(), scaleClamp.x, scaleClamp.y);
            var actualScale = 1.1f * baseScaleMultiplier * newScale * initialScale;

            // Only the x component is compared. A smaller result leaves the previous target in
            // place.
            if (limitStartScale && actualScale.x < initialScale.x)
            {
                return;
            }

            toScale = actualScale;
            if (scaleInstantlyOnFirstTime && firstTimeScale)
            {
                targetComponent.localScale = toScale;
            }
        }
        
        //will stop listening to camera zoom
        public void ControlZoomByParent()
        {
            var parent = transform.parent;
            // Detaching first makes the local scale written below a world scale. Reparenting with
            // SetParent's default then keeps that world scale. Disabling runs OnDisable, which
            // stops zoom updates and Update easing.
            transform.SetParent(null);
            ZoomChanged(Ctx.Deps.MainCamera.orthographicSize);
            targetComponent.localScale = toScale;
            transform.SetParent(parent);

            enabled = false;
        }

        public void Reset()
        {
            // Unity also calls a method named Reset in the editor when the component is added or
            // reset.
            transform.localScale = initialScale;
        }
    }
}
