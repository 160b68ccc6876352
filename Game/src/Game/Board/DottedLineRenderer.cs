/*
 * Thin wrapper over a LineRenderer that toggles visibility, applies one colour to both ends, and
 * replaces the point list.
 */
using UnityEngine;

namespace Game.Board
{
    public class DottedLineRenderer : MonoBehaviour
    {
        public LineRenderer LineRenderer;


        public void SetVisibility(bool visible) { LineRenderer.enabled = visible; }

        public void SetColor(Color color) { LineRenderer.startColor = LineRenderer.endColor = color; }

        public Color GetColor() { return LineRenderer.startColor; }

        public void UpdatePositions(Vector3[] positions)
        {
            // Only this method checks for a missing LineRenderer; the others assume it is
            // assigned.
            if (LineRenderer == null)
                return;
            LineRenderer.positionCount = positions.Length;
            LineRenderer.SetPositions(positions);
        }
    }
}
