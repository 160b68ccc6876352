/*
 * A Graphic that draws an empty mesh and ignores dirty requests, so it receives UI raycasts while
 * rendering nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIElements.Layout
{
    [RequireComponent(typeof(CanvasRenderer))]
    public class InvisibleRaycastTarget : Graphic
    {
        public override void SetMaterialDirty()
        {
        }

        public override void SetVerticesDirty()
        {
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
