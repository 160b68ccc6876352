/*
 * Abstract Unity component that gives a board node its on-screen behaviour: it turns the node's
 * allocation state and its own visual state into a colour, and moves between highlight states on
 * pointer hover and exit. Each state change goes through Refresh, which subclasses override to
 * redraw. Collider size switches between a small and a default set whenever precision is needed,
 * which happens while the precision key is held, in build mode or in the level editor. Primary and
 * secondary actions open the detail panel or go to build-mode hooks. Node must be assigned before
 * pointer events arrive, and the event subscriptions made in Awake are removed in OnDestroy.
 */
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Hud.ContextActions;
using Game.LevelEditor;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utils;

namespace Game
{
    public abstract class BoardNode : MonoBehaviour, IBoardObject, Highlightable, IPointerEnterHandler,
        IPointerExitHandler, IFocusable, IInteractable, IStickable
    {
        [SerializeField] public StudioEventEmitter HoverAudio;
        public EventReference LockedClick; //FMOD
        public EventReference ClickSound; //FMOD
        public virtual Vector3 PlacingOffset { get; } = Vector3.zero;

        protected Colors Colors;
        protected IGameControllers GameControllers;
        protected bool InBuildMode;
        protected bool InEditor;
        /// <summary>
        /// Null means no collider size has been applied yet, so the first RefreshCollidersSize
        /// always runs one of the two size hooks and caches the choice.
        /// </summary>
        bool? smallSizeColliders = null;
        protected bool changingTrackSpeed = false;
        /// <summary>
        /// Kept alive rather than auto-killed so the same punch tween can be replayed; it becomes
        /// null once killed.
        /// </summary>
        Tweener punchScale;
        ContextAction deallocateContextAction;
        public BoardObjectAnimator BoardObjectAnimator { get; private set; }
        public bool SuppressAnimations = false;

        public string Name => Node.Name;

        public bool InteractableInFocusView => false;

        public virtual bool HasConfiguration => false;

        public Node Node { get; set; }

        public IModelObject ModelObject => Node;
        public Vector3 Position { get; protected set; }

        public bool IsCleared { get; protected set; }

        public GameObject GameObject => gameObject;

        public VisualState State { get; set; }

        protected virtual bool CanBeSelectedForDetail => false;
        protected virtual bool CanBeSelected => true;

        /// <summary>
        /// True when any of three sources holds: the precision key is pressed, the node is in build
        /// mode, or the level editor is active.
        /// </summary>
        protected bool IsPrecisionRequired =>
            Ctx.Deps.InputController.PrecissionKeyPressed() || InBuildMode || InEditor;

        protected virtual void Awake()
        {
            BoardObjectAnimator = GetComponent<BoardObjectAnimator>();
            Colors = Ctx.Deps.Colors;
            GameControllers = Ctx.Deps.GameControllers;
            // Punches scale by 0.1 on each axis over 0.15 seconds with vibrato 10 and elasticity
            // 1. Auto-kill is disabled so PunchScale can restart it, and OnKill clears the field
            // so later calls skip a dead tween.
            punchScale = transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.15f, 10, 1f).SetAutoKill(false)
                .OnKill(() => { punchScale = null; });
            // Built once and reused, so hovering registers and unregisters the same instance. It
            // is bound to the secondary action input and labelled with the localized
            // "clear_allocation" entry.
            deallocateContextAction = new ContextAction(
                InputActionReference.Create(Ctx.Deps.InputActions.GameControls.SecondaryAction),
                new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "clear_allocation"));
            // These three subscriptions are mirrored in OnDestroy, so a destroyed node stops
            // receiving precision and build-mode events.
            Ctx.Deps.InputActions.GameControls.PrecisionTool.performed += OnPrecisionTool;
            Ctx.Deps.EventManager.BuildModeOn += RefreshCollidersSize;
            Ctx.Deps.EventManager.BuildModeOff += RefreshCollidersSize;
        }

        public virtual void OnPlaced()
        {
            Position = transform.position;
            // In the base class BuildModeOn only sets InBuildMode, so the collider refresh that
            // follows sees the building mode.
            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building) BuildModeOn();
            else RefreshCollidersSize();

            // The cached smallSizeColliders makes this repeated call return early unless the
            // precision requirement has changed since the previous call.
            RefreshCollidersSize();
        }

        void Update()
        {
            OnUiUpdate();
        }

        protected virtual void OnUiUpdate()
        {
        }

        /// <summary>
        /// Shows the marker's ring filled to the node's construction progress while construction is
        /// in progress, and hides it otherwise.
        /// </summary>
        protected void DriveConstructionMarker(MaintenanceMarker marker)
        {
            // Does nothing when there is no marker or no node yet, so callers may pass a marker
            // that is not wired up.
            if (marker == null || Node == null)
                return;
            marker.SetProgressActive(Node.IsConstructionInProgress);
            if (Node.IsConstructionInProgress)
                marker.SetProgressFill(Node.ConstructionProgress);
        }

        public virtual void OnConstructionCompleted()
        {
            Refresh();
        }

        void OnPrecisionTool(InputAction.CallbackContext callbackContext)
        {
            RefreshCollidersSize();
        }

        protected virtual void RefreshCollidersSize()
        {
            // Unity's bool conversion is false for a destroyed component, so an event delivered
            // after destruction touches no colliders.
            if (!this) return;

            // Example: the first call with no precision compares null with false, runs
            // DefaultSizeColliders and caches false. Later calls return here until the precision
            // key, build mode or editor state flips the requirement.
            if (smallSizeColliders == IsPrecisionRequired) return;

            if (IsPrecisionRequired) SmallSizeColliders();
            else DefaultSizeColliders();

            smallSizeColliders = IsPrecisionRequired;
        }

        protected virtual void SmallSizeColliders()
        {
        }

        protected virtual void DefaultSizeColliders()
        {
        }

        protected virtual void OnDestroy()
        {
            Ctx.Deps.InputActions.GameControls.PrecisionTool.performed -= OnPrecisionTool;
            Ctx.Deps.EventManager.BuildModeOn -= RefreshCollidersSize;
            Ctx.Deps.EventManager.BuildModeOff -= RefreshCollidersSize;
            // Marks the node as cleared, so a later Clear does not try to destroy it again.
            IsCleared = true;
            // Killing the tween also runs its OnKill callback, which nulls the field.
            punchScale?.Kill();
        }

        protected virtual void OnEnable()
        {
            // Reapplies build mode when the node is enabled during building. InEditor is
            // recomputed on every enable, but colliders are not resized here.
            if (GameControllers != null && Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building)
                BuildModeOn();
            InEditor = EditorController.IsEditorActive();
        }

        protected void PunchScale()
        {
            // Replays the kept punch from its start. After the tween has been killed the field is
            // null and nothing happens.
            punchScale?.Restart(true, -1f);
        }

        public abstract Bounds GetBounds();

        public Color CurrentColor
        {
            get
            {
                // White is the fallback before Awake has fetched the palette.
                if (Colors == null) return Color.white;

                var colorToSet = Colors.FreeTrackColor;
                // Hidden returns the free-track colour here, before any allocation or node checks
                // run.
                if (State == VisualState.Hidden)
                {
                    return colorToSet;
                }

                var shouldSimulateDeactivation = true;
                // A node that is not bound yet shows as free track.
                if (Node == null) return Colors.FreeTrackColor;

                // Base colour comes from allocation. Example: an Allocated node gets
                // AllocatedColor and keeps it if State is Normal and the node is active.
                switch (Node.AllocationState)
                {
                    case Node.State.Allocated:
                        colorToSet = Colors.AllocatedColor;
                        break;
                    case Node.State.Free:
                        colorToSet = Colors.FreeTrackColor;
                        break;
                    case Node.State.Occupied:
                        colorToSet = Colors.OccupiedColor;
                        break;
                    case Node.State.Shunting:
                        colorToSet = Colors.ShuntingColor;
                        break;
                }

                // Visual states listed here override the allocation colour. Normal and any
                // unlisted state keep it.
                switch (State)
                {
                    case VisualState.PossibleToBuy:
                        // An inactive node offered for purchase shows the buy colour instead of
                        // the inactive colour. An active one keeps its allocation colour.
                        if (!Node.Active)
                        {
                            shouldSimulateDeactivation = false;
                            colorToSet = Colors.PossibleBuildColor;
                        }

                        break;
                    case VisualState.Selected:
                        colorToSet = Colors.SemaphoreSelectedColor;
                        break;
                    case VisualState.PossibleRouteDestination:
                        colorToSet = Colors.PossibleColor;
                        break;
                    case VisualState.HighlightedForSelection:
                    case VisualState.HighlightedForRouteDestination:
                    case VisualState.HighlightedForBuy:
                        shouldSimulateDeactivation = false;
                        colorToSet = Colors.HighlightedColor;
                        break;
                    case VisualState.Hidden:
                        colorToSet = Colors.NonActiveColor;
                        shouldSimulateDeactivation = false;
                        break;
                }

                // Any state that did not clear the flag (Normal, Selected,
                // PossibleRouteDestination, or PossibleToBuy on an active node) turns an inactive
                // node into NonActiveColor. For example, an inactive Occupied node in Normal state
                // shows NonActiveColor.
                if (shouldSimulateDeactivation)
                {
                    if (!Node.Active)
                    {
                        return Colors.NonActiveColor;
                    }
                }

                return colorToSet;
            }
        }

        public virtual void Refresh()
        {
        }

        public virtual void Clear()
        {
            if (IsCleared) return;

            IsCleared = true;

            // With an enabled animator, destruction is delayed by one second; otherwise the object
            // is destroyed at once.
            if (BoardObjectAnimator != null && BoardObjectAnimator.enabled)
            {
                Destroy(gameObject, 1);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public virtual Color GetBySpeedColor()
        {
            return Colors.FreeTrackColor;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // While the secondary modifier is held, only nodes that allow detail selection are
            // highlighted, and context actions are not registered.
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                if (CanBeSelectedForDetail)
                {
                    HighlightForSelection();
                    if (HoverAudio != null) HoverAudio.Play();
                }

                return;
            }

            // Highlighting for selection moves State away from Normal, so the route and buy checks
            // below no longer match on this hover.
            if (CanBeSelected && Node.Active && State == VisualState.Normal &&
                Node.AllocationState != Node.State.Occupied)
            {
                HighlightForSelection();
                if (HoverAudio != null) HoverAudio.Play();
            }

            // Route highlighting needs an active node, but buy highlighting does not, because
            // inactive nodes can be offered for purchase.
            if (Node.Active && State == VisualState.PossibleRouteDestination)
            {
                HighlightForRouteTo();
                if (HoverAudio != null) HoverAudio.Play();
            }
            else if (State == VisualState.PossibleToBuy)
            {
                HighlightForBuy();
                if (HoverAudio != null) HoverAudio.Play();
            }

            RegisterContextActions(eventData);
        }

        protected virtual void RegisterContextActions(PointerEventData eventData)
        {
            Ctx.Deps.EventManager.TriggerInteractableElementHovered(this);

            // Clearing an allocation is offered only for non-free nodes, outside focus view, and
            // for real pointer events; a null eventData skips it.
            if (Node.AllocationState != Node.State.Free &&
                !Ctx.Deps.FocusViewController.IsFocusViewActive() &&
                eventData != null)
                Ctx.Deps.ContextActionController.RegisterContextAction(deallocateContextAction);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            // Unregistering runs whether or not the action was registered on enter.
            Ctx.Deps.ContextActionController.UnregisterContextAction(deallocateContextAction);
            Ctx.Deps.EventManager.TriggerInteractableElementHovered(null);

            // Each highlight returns to the state it came from: selection to Normal, route
            // destination to PossibleRouteDestination, and buy to PossibleToBuy.
            switch (State)
            {
                case VisualState.HighlightedForSelection:
                    Deselect();
                    break;
                case VisualState.HighlightedForRouteDestination:
                    PossibleToRouteTo();
                    break;
                case VisualState.HighlightedForBuy:
                    PossibleToBuy();
                    break;
            }
        }

        public virtual void Hide()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        protected virtual void StopParticles()
        {
        }

        public virtual void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            Refresh();
        }

        public virtual void PossibleToRouteTo()
        {
            // Skips a redundant Refresh when the node is already a possible route destination.
            if (State == VisualState.PossibleRouteDestination)
            {
                return;
            }

            State = VisualState.PossibleRouteDestination;
            Refresh();
        }

        public virtual void HighlightForRouteTo()
        {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public virtual void HighlightForSelection()
        {
            State = VisualState.HighlightedForSelection;
            Refresh();
        }

        protected virtual void HighlightForBuy()
        {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public virtual void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public virtual void Select()
        {
            State = VisualState.Selected;
            Refresh();
        }

        public virtual bool IsHighlighted()
        {
            // Only the route-destination highlight counts; selection and buy highlights return
            // false.
            return State == VisualState.HighlightedForRouteDestination;
        }

        public void SetName(string nodeName)
        {
            name = nodeName;
        }

        public virtual void BuildModeOn()
        {
            InBuildMode = true;
        }

        public virtual void BuildModeOff()
        {
            InBuildMode = false;
        }

        public virtual bool OnConfigureAction()
        {
            return Ctx.Deps.DetailPanelController.ShowDetailPanel<Node>(Node);
        }

        public virtual bool OnPrimaryAction()
        {
            // The modifier opens the node's detail panel in any game mode.
            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                return Ctx.Deps.DetailPanelController.ShowDetailPanel<Node>(Node);
            }

            // Outside building mode this returns false without calling the building hook; the base
            // hook returns true.
            return Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building &&
                   OnPrimaryActionInBuilding();
        }

        protected virtual bool OnPrimaryActionInBuilding()
        {
            return true;
        }

        public virtual bool OnSecondaryAction()
        {
            // Mirrors the primary action: the secondary building hook runs only in building mode.
            return Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building &&
                   OnSecondaryActionInBuilding();
        }

        protected virtual bool OnSecondaryActionInBuilding()
        {
            return true;
        }

        public void PlayClickSound()
        {
            RuntimeManager.PlayOneShot(ClickSound, transform.position);
        }

        public virtual void PlayBuildingAnimation()
        {
        }

        public virtual void PlayBulldozingAnimation()
        {
        }

        public virtual void PlayGrabbingAnimation()
        {
        }

        public virtual void ShowAsGhost(Vector2 gridPoint, bool canBuild)
        {
        }

        public virtual void HideGhost(Vector2? gridPoint, bool hasToFadeInstantly)
        {
        }

        public virtual void ResetToPrefabState()
        {
        }

        public virtual void PlayGhostFadeInOutAnimation()
        {
        }

        public virtual bool ShouldStickTo()
        {
            return true;
        }

        public Vector3 StickyPoint()
        {
            // Depends on each subclass's GetBounds, so the stick point is the centre of whatever
            // bounds it reports.
            return GetBounds().center;
        }
    }
}
