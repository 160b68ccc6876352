/*
 * Lets the user drag a target sprite around the board through an overlay that stays hidden until
 * the pointer hovers over it. Each frame the overlay's sprite and collider are resized to match
 * Target, so the hover and drag area always covers it. A drag disables camera panning, records
 * where the pointer grabbed the target, and then moves Target so that grab point stays under the
 * pointer, snapping to the grid while the align key is held. Ending the drag turns panning back
 * on.
 */
using Game.Board;
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Construction
{
    public class PlaceableMover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public SpriteRenderer Target;
        private SpriteRenderer spriteRenderer;

        private BoxCollider2D boxCollider2D;

        private Camera mainCamera;

        private Plane dragPlane;

        private Vector3 offset;
        
        private readonly Vector2 sizeOffset = new Vector2(20f, 20f);

        private void Awake()
        {
            mainCamera = Ctx.Deps.MainCamera;
            spriteRenderer = GetComponent<SpriteRenderer>();
            boxCollider2D = GetComponent<BoxCollider2D>();
            // Hidden until hovered; the collider still receives pointer events while the renderer
            // is off.
            spriteRenderer.enabled = false;
        }

        private void Update()
        {
            // Sets the sprite size to Target.size first, then gives the collider that same value.
            boxCollider2D.size = spriteRenderer.size = Target.size;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            spriteRenderer.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            spriteRenderer.enabled = false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Ctx.Deps.CameraController.DisablePanning();
            
            // A plane facing the camera through the target keeps the dragged object at its current
            // depth.
            dragPlane = new Plane(mainCamera.transform.forward,Target.transform.position);
            Ray ray = mainCamera.ScreenPointToRay(eventData.position);
            float distance;
            dragPlane.Raycast(ray, out distance);
            // Keeps the grab point fixed, e.g. target at (5,3,0) and pointer hit at (4,3,0) give
            // offset (1,0,0), so a later hit at (10,2,0) moves the target to (11,2,0).
            offset =  Target.transform.position - ray.GetPoint(distance);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Reads the pointer from the input controller rather than eventData, re-projecting it
            // onto the plane fixed at drag start.
            Ray ray = mainCamera.ScreenPointToRay(Ctx.Deps.InputController.GetInteractionPosition());
            float distance;
            dragPlane.Raycast(ray, out distance);
            if (Ctx.Deps.PlaceableController.IsAlignToGridPressed())
            {
                // Snapping is applied after the offset, so the target itself lands on the grid,
                // not the pointer.
                Target.transform.position = GameBoard.AlignToGrid(ray.GetPoint(distance) + offset);
            } else Target.transform.position = ray.GetPoint(distance) + offset;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Ctx.Deps.CameraController.EnablePanning();
        }
    }
}
