/*
 * Describes an object placed on the board: its position, backing model, Unity game object and
 * visual state, plus its build, bulldoze, grab and ghost animations. Highlighting, pointer enter
 * and exit handling, and focus come from its base interfaces.
 */
using Game.Board;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Building
{
    public interface IBoardObject : Highlightable, IPointerEnterHandler, IPointerExitHandler, IFocusable
    {
        Vector3 Position { get; }

        /// getter can lead to cleanups and modifications in the underlying prefab!
        IModelObject ModelObject { get; }

        bool IsCleared { get; }

        GameObject GameObject { get; }

        VisualState State { get; set; }

        void PlayGhostFadeInOutAnimation();

        void PlayBuildingAnimation();

        void PlayBulldozingAnimation();

        void PlayGrabbingAnimation();

        void ShowAsGhost(Vector2 gridPoint, bool canBuild);

        void HideGhost(Vector2? gridPoint, bool hasToFadeInstantly = false);
        void ResetToPrefabState();
    }
}
