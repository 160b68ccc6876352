/*
 * Board-side component of a buildable item. It forwards hover, click, selection and configure
 * calls to the linked BuildablePlaceable, which it gets by casting Placeable, and redraws its
 * sprite from that placeable's state and colour. When no placeable is attached, it tracks only
 * whether a ghost preview is shown and keeps its collider off. While enabled, it follows
 * level-of-detail changes and swaps the sprite, scale and material for each level. Ghost and build
 * animations go to the BoardObjectAnimator, and Clear switches interaction off before the
 * GameObject is destroyed one second later.
 */
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Building;
using Game.Context;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Items
{
    /// <summary>
    /// A <see cref="Placeable"/>-linked UI element that's on the game board.
    /// It allows user interaction over the holding <see cref="Placeable"/> and updates its representation on the game board.
    /// </summary>
    public abstract class BuildableBoardPlaceable<TModelObject> : BoardPlaceable, IInteractable, ILodSpriteHolder, IBoardObject, Highlightable, IPointerEnterHandler, IPointerExitHandler, IFocusable where TModelObject : IModelObject
    {
        /// <summary>
        /// The null-conditional makes Name null when no placeable is attached, while the members
        /// below it dereference the placeable directly.
        /// </summary>
        public string Name => BuildablePlaceable?.Name;

        public bool InteractableInFocusView => BuildablePlaceable.InteractableInFocusView;

        public virtual bool HasConfiguration => BuildablePlaceable.HasConfiguration;

        public IModelObject ModelObject => BuildablePlaceable.ModelObject;

        /// <summary>
        /// This is a direct cast of the base Placeable, so an attached placeable of another type
        /// throws InvalidCastException, and a missing one yields null.
        /// </summary>
        private BuildablePlaceable<TModelObject> BuildablePlaceable => (BuildablePlaceable<TModelObject>) Placeable;

        /// <summary>
        /// Ghost flag used only while no placeable is attached; otherwise the visual state lives on
        /// the placeable.
        /// </summary>
        private bool shownGhost;
                
        /// <inheritdoc cref="IBoardObject.Position"/>
        public Vector3 Position => transform.position;

        /// <inheritdoc cref="IBoardObject.GameObject"/>
        public GameObject GameObject => gameObject;

        public bool IsCleared         { get; private set; }

        /// <summary>
        /// Represents the visibility state of this object.
        /// </summary>
        public VisualState State
        {
            // With a placeable, the state is read from it; without one, only Ghost or Hidden can
            // come back, depending on the ghost flag.
            get
            {
                if (Placeable != null)
                {
                    return BuildablePlaceable.State;
                }
                if (!shownGhost)
                {
                    return VisualState.Hidden;
                }
                return VisualState.Ghost;
            }
            set
            {
                if (Placeable != null)
                {
                    BuildablePlaceable.State = value;
                }
                else
                {
                    // Without a placeable, Normal and Hidden both clear the flag, so setting
                    // Normal reads back as Hidden; any other value, such as Selected, throws.
                    switch (value)
                    {
                        case VisualState.Ghost:
                            shownGhost = true;
                            break;
                        case VisualState.Hidden:
                            shownGhost = false;
                            break;
                        case VisualState.Normal:
                            shownGhost = false;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("value", value, null);
                    }
                }
            }
        }

        [Header("UI Elements")]
        [SerializeField] protected SpriteRenderer spriteRenderer;
        [SerializeField] private BoardObjectAnimator boardObjectAnimator;
        [SerializeField] private BoxCollider2D boxCollider;
        
        [Header("Audio")]
        [SerializeField] private StudioEventEmitter hoverAudio;
        [SerializeField] private EventReference clickAudio;

        [Header("Lod level configuration")]
         [SerializeField] private Sprite[] sprites;
         [SerializeField] private Material[] materials;
         /// <summary>
         /// Halves the width; it is applied at every LOD level except 2, which uses full scale.
         /// </summary>
         private readonly Vector3 halfScale = new Vector3(0.5f, 1, 1);
        
         public int LodLevel { get; private set; }
         
         /// <summary>
         /// Returns the third sprite when at least three exist and the first otherwise; an empty
         /// array throws IndexOutOfRangeException.
         /// </summary>
         public Sprite Lod2Sprite => sprites.Length < 3 ? sprites[0] : sprites[2];
        
        public Quaternion SpriteRotation => spriteRenderer!.transform.rotation;

        /// <summary>
        /// Applies the camera's current level at once, so a newly enabled object matches the board
        /// without waiting for the next change event.
        /// </summary>
        private void OnEnable()
        {
            Ctx.Deps.EventManager.LodChanged += LodChanged;
            LodChanged(Ctx.Deps.CameraController.BoardCamera.LodLevel);
        }

        /// <summary>
        /// Pairs with the subscription in OnEnable, so disabled objects stop reacting to LOD
        /// changes.
        /// </summary>
        private void OnDisable()
        {
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        /// <summary>
        /// Example: for level 3 with three sprites and two materials, the level is clamped to 2, so
        /// it picks sprite 2 at full scale, then clamps to 1 and picks material 1. LodLevel keeps
        /// that last clamped value, and Refresh later compares it to 2.
        /// </summary>
        private void LodChanged(int newLevel)
 {
     LodLevel = newLevel;
     // With no sprites, LodLevel keeps the raw level and the colour, scale and material are left
     // unchanged.
     if (sprites.Length == 0)
     {
         return;
     }

     LodLevel = Math.Min(LodLevel, sprites.Length - 1);
     spriteRenderer!.sprite = sprites[LodLevel];

     // Colour is left untouched in Ghost and Hidden. Reaching the default branch implies a
     // placeable is attached, because without one State can only be Ghost or Hidden.
     switch (State)
     {
         case VisualState.Ghost:
         case VisualState.Hidden:
             break;
         default:
             spriteRenderer.color = LodLevel == 2 ? BuildablePlaceable.GetCurrentColor() + Ctx.Deps.Colors.Lod2Adjustment : BuildablePlaceable.GetCurrentColor();
             break;
     }

     spriteRenderer.transform.localScale = LodLevel == 2 ? Vector3.one : halfScale;
     if (materials.Length == 0)
     {
         return;
     }

     // Clamped again against the material count, which may be shorter than the sprite array.
     LodLevel = Math.Min(LodLevel, materials.Length - 1);
     spriteRenderer.sharedMaterial = materials[LodLevel];
 }

        /// <summary>
        /// Calling it again does nothing. IsCleared is set first, so BoardObjectColliderActive
        /// reads false and the collider ends up off in both branches.
        /// </summary>
        public void Clear()
        {
            if (IsCleared)
            {
                return;
            }
            IsCleared = true;
            if (Placeable == null)
            {
                boxCollider.enabled = false;
            }
            else
            {
                boxCollider.enabled = BuildablePlaceable.BoardObjectColliderActive;
            }
            Destroy(gameObject, 1f);
        }

        /// <inheritdoc cref="IBoardObject.GetBounds"/>
        public Bounds GetBounds() => spriteRenderer!.bounds;

        public void PlayClickSound()
        {
            RuntimeManager.PlayOneShot(clickAudio, transform.position);
        }

        /// <summary>
        /// Once cleared, nothing is refreshed. Without a placeable, only the collider is switched
        /// off. Otherwise the collider follows the placeable, and the colour is recomputed the same
        /// way as on an LOD change.
        /// </summary>
        public override void Refresh()
        {
            if (IsCleared)
            {
                return;
            }
            base.Refresh();
            if (Placeable == null)
            {
                boxCollider.enabled = false;
                return;
            }

            boxCollider.enabled = BuildablePlaceable.BoardObjectColliderActive;
            switch (State)
            {
                case VisualState.Ghost:
                case VisualState.Hidden:
                    break;
                default:
                    spriteRenderer.color = LodLevel == 2 ? BuildablePlaceable.GetCurrentColor() + Ctx.Deps.Colors.Lod2Adjustment : BuildablePlaceable.GetCurrentColor();
                    break;
            }
        }

        /// <inheritdoc cref="IBoardObject.Deselect"/>
        public void Deselect()
        {
            // Without a placeable, only a Refresh happens; with one, the placeable returns to
            // Normal and refreshes itself.
            if (Placeable == null)
            {
                Refresh();
            }
            else
            {
                BuildablePlaceable.BoardObjectDeselected();
            }
        }

        /// <inheritdoc cref="IBoardObject.Hide"/>
        public void Hide() => BuildablePlaceable?.HideBoardObject();
        
        /// <inheritdoc cref="IBoardObject.HighlightForSelection"/>
        public void HighlightForSelection()
        {
            if (Placeable == null)
            {
                Refresh();
            }
            else
            {
                BuildablePlaceable.HighlightBoardObjectForSelection();
            }
        }

        /// <summary>
        /// Delegates configuration to the placeable and returns false in every case.
        /// </summary>
        public bool OnConfigureAction()
        {
            BuildablePlaceable.ConfigureAction();
            return false;
        }

        /// <summary>
        /// Plays the hover sound, then the placeable marks itself hovered and switches to the
        /// selection highlight.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            hoverAudio.Play();
            BuildablePlaceable.PointerEntered();
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            BuildablePlaceable.PointerExited();
        }

        /// <summary>
        /// In Building or Buying mode, it returns true without notifying the placeable. Otherwise
        /// it reports the left click and plays a short shrink punch.
        /// </summary>
        public virtual bool OnPrimaryAction()
        {
            var gameMode = Ctx.Deps.GameController.CurrentGameMode;
            if (gameMode == GameController.GameMode.Building ||
                gameMode == GameController.GameMode.Buying)
            {
                return true;
            }
            BuildablePlaceable.BoardObjectLeftClicked();
            // Finishing any running tween on the transform first keeps rapid clicks from stacking
            // scale offsets.
            transform.DOComplete();
            // Punches the scale by -0.1 on each axis for 0.3 seconds with vibrato 10; SetLink ties
            // the tween's lifetime to this GameObject.
            transform.DOPunchScale(-Vector3.one * 0.1f, 0.3f, 10).SetLink(gameObject).Play();
            return false;
        }

        /// <summary>
        /// Uses the same mode gate as the primary action, then reports a right click.
        /// </summary>
        public virtual bool OnSecondaryAction()
        {
            var gameMode = Ctx.Deps.GameController.CurrentGameMode;
            if (gameMode == GameController.GameMode.Building ||
                gameMode == GameController.GameMode.Buying)
            {
                return true;
            }
            BuildablePlaceable.BoardObjectRightClicked();
            return false;
        }

        /// <summary>
        /// Clears the flag before animating, so State reads Hidden while no placeable is attached.
        /// </summary>
        public void HideGhost(Vector2? gridPoint, bool hasToFadeInstantly = false)
        {
            shownGhost = false;
            boardObjectAnimator!.HideGhost(gridPoint, hasToFadeInstantly);
        }

        public void ShowAsGhost(Vector2 gridPoint, bool canBuild)
        {
            shownGhost = true;
            boardObjectAnimator!.ShowAsGhost(gridPoint, canBuild);
        }

        /// <summary>
        /// This also clears the ghost flag, so State no longer reports Ghost once the fade starts.
        /// </summary>
        public void PlayGhostFadeInOutAnimation() {
            shownGhost = false;
            boardObjectAnimator!.PlayGhostFadeInOutAnimation();
        }

        public void ResetToPrefabState() => boardObjectAnimator!.ResetToPrefabState();

        public void PlayBuildingAnimation() => boardObjectAnimator!.PlayBuildingAnimation();
        public void PlayBulldozingAnimation() => boardObjectAnimator!.PlayBulldozingAnimation();
        public void PlayGrabbingAnimation() => boardObjectAnimator!.PlayGrabbingAnimation();
    }
}
