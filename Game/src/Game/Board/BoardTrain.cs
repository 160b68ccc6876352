/*
 * Draws a train on the game board as a row of pooled vehicle objects placed along a track overlay,
 * and handles hovering, clicking, reversing and context hints for it. Refresh is called directly,
 * or through RefreshOnBackgroundThread, which builds the overlay before an await and then finishes
 * the refresh. Refresh positions the object, then either shifts the cached vehicle bounds or calls
 * Redraw to match the vehicle list to the overlay. The label and the ambient sound switch between
 * a full view when vehicles are drawn and the head is visible, and a short label at the head node
 * otherwise. Awake must run before Refresh because it creates the overlay and the light tween.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud;
using Game.Hud.ContextActions;
using Game.Hud.Notification;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Board
{
    public class BoardTrain : MonoBehaviour, IFocusable, IPointerEnterHandler, IPointerExitHandler, IInteractable
    {
        /// <summary>
        /// Kept index-aligned with the overlay by Redraw: vehicle i draws overlay vehicle i, new
        /// ones come from the pool and surplus ones are cleared from the end.
        /// </summary>
        public readonly List<BoardVehicle> boardVehicles = new();
        public BoardVehicle BoardVehiclePrefab;
        public GameObject Holder;
        public TrainAlerts TrainAlerts;
        public TrainLabel TrainLabel;
        public BoardTrainSounds TrainSounds;
        public Transform LightHolder;
        public Light2D Light;
        public Light2D AreaLight;
        public TrackOverlay TrackOverlay;
        public Sprite NumberNormalSprite;
        /// <summary>
        /// Off-screen spot used to park the train when it is not on the board or has no label
        /// position.
        /// </summary>
        private readonly Vector3 nonVisibleTrainPosition = new(-1000, -1000);
        public StudioEventEmitter ArrivalSound;
        public StudioEventEmitter HoverSound;
        public EventReference ClickSound;
        public EventReference ReverseSound;
        private ContextAction reverseContextAction;
        private ContextAction configureContextAction;
        private ContextAction configureContextActionAlt;
        private ContextAction selectContextAction;

        /// <summary>
        /// Set by ForceRedraw and reset on the next full redraw in Refresh, so one call defeats
        /// exactly one bounds-shift shortcut.
        /// </summary>
        private bool forceRedraw;
        /// <summary>
        /// Union of the drawn vehicles' bounds. Refresh moves it by the overlay's movement instead
        /// of recomputing it when the shape is unchanged.
        /// </summary>
        private Bounds boardVehiclesBounds;
            
        public bool InteractableInFocusView => false;

        /// <summary>
        /// Uses the same three conditions as OnConfigureAction: an Economy scoring level and a
        /// train whose contract leg has a contract. OnPointerEnter uses it to decide whether to
        /// offer the configure hints.
        /// </summary>
        public bool HasConfiguration => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel ==
                                        ScoringModel.Economy && Train?.ContractLeg?.Contract != null;

        public Train.Train Train
        {
            get => train;
            set
            {
                // Assigning a train also initialises its alerts and links the overlay back to this
                // board train.
                train = value;
                TrainAlerts.Init(train);
                TrackOverlay.BoardTrain = this;
            }
        }

        private Train.Train train;

        public void OnEnable()
        {
            // All four actions are rebuilt on every enable. ClearContextHints unregisters these
            // same instances, so it must run before they are replaced.
            selectContextAction = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls
                .PrimaryAction), new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                "context_action_train_select"));
            reverseContextAction = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls
                .SecondaryAction), new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                "train_button_reverse"));

            configureContextAction = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls
                .Configure), new CachedLocalizedString(
                Ctx.Deps.LocalizationController.UiTableReference, "train_button_adjust_timetable"));
            
            // Same label as the main configure action; OnPointerEnter registers it only under the
            // Keyboard control scheme.
            configureContextActionAlt = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls
                .ConfigureAlternative), new CachedLocalizedString(
                Ctx.Deps.LocalizationController.UiTableReference, "train_button_adjust_timetable"));

            Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            Ctx.Deps.EventManager.FocusViewStateChanged += FocusViewStateChanged;
            Ctx.Deps.EventManager.TrainDetailsShown += TrainDetailsShown;

            // Applies the light setting at once instead of waiting for the first SettingsChanged
            // event.
            UpdateSettings();
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            Ctx.Deps.EventManager.FocusViewStateChanged -= FocusViewStateChanged;
            Ctx.Deps.EventManager.TrainDetailsShown -= TrainDetailsShown;

            // Removes any hints registered by OnPointerEnter so a disabled train leaves none
            // behind.
            ClearContextHints();
        }

        private void FocusViewStateChanged(bool isFocusViewActive)
        {
            // Hides the board visuals of the train while a focus view is open.
            Holder.SetActive(!isFocusViewActive);
        }

        private void TrainDetailsShown(Train.Train train)
        {
            if (train.Equals(Train))
            {
                // The tiny delay makes the per-vehicle arrival effect run one vehicle per frame
                // instead of with the default stagger.
                StartCoroutine(ArriveAnimation(0.001f));
            }
        }

        private void UpdateSettings()
        {
            Light.enabled = PlayerSettings.Get2dLights();
            AreaLight.enabled = PlayerSettings.Get2dLights();
        }

        private void RefreshLightVisibility()
        {
            // The headlight shows only when the train has a head node, that head is visible, and
            // the precision key is not held.
            var isHeadLightActive = Train.Head != null && Train.HeadIsVisible &&
                                    !Ctx.Deps.InputController.PrecissionKeyPressed();
            // Skips SetActive when the state already matches, so calling this every frame costs
            // little.
            if (isHeadLightActive == LightHolder.gameObject.activeSelf)
            {
                return;
            }

            LightHolder.gameObject.SetActive(isHeadLightActive);
        }

        /// <summary>
        /// Null when the train is off the board. If the head is a node other than a Track, the node
        /// gives the direction. Otherwise the overlay heading's x sign decides: heading (-1, 0)
        /// gives East, and any x of 0 or more gives West, as does a missing overlay.
        /// </summary>
        public Railroad.RailroadDirection? Direction => Train.OnBoard ? Train.Head is not Track && Train.Head is { } ? Train.Head.HeadingFrom(Train.BacksFrom) :
            TrackOverlay?.Heading.x < 0 ? Railroad.RailroadDirection.East : Railroad.RailroadDirection.West
            : null;

        public void ForceRedraw(bool forceTimelineRedraw = false)
        {
            forceRedraw = true;
            if (forceTimelineRedraw)
            {
                TrainLabel.ForceTimelineRedraw();
            }
        }
        
        private void Awake()
        {
            TrackOverlay = new TrackOverlay();
            orginalLightIntensity = AreaLight.intensity;

            // Tweens the area light from its starting intensity to twice that over 0.2 s.
            // Auto-kill is off so Refresh can play it forward and backward repeatedly; OnKill
            // nulls the field so Refresh skips it afterwards.
            lightHighlight = DOTween.To(() => orginalLightIntensity, value => AreaLight.intensity = value,
                    orginalLightIntensity * 2f, 0.2f)
                .OnKill(() => lightHighlight = null)
                .SetAutoKill(false);
        }
        
        private void OnDestroy()
        {
            // Kills the tween so it no longer writes to the light after this object is destroyed.
            lightHighlight?.Kill();
        }

        private void Update()
        {
            if (Train == null)
            {
                return;
            }

            // The headlight is updated every frame even when the label is inactive and its text is
            // not.
            RefreshLightVisibility();

            if (!TrainLabel.isActiveAndEnabled)
            {
                return;
            }

            TrainLabel.UpdateTrainText(this);
        }

        /// <summary>
        /// Builds the overlay, awaits WaitForUpdate, then calls Refresh with
        /// trackOverlayPrecomputed set. The overlay is therefore not built twice, and the
        /// shape-change result is carried across the await.
        /// </summary>
        public async Task RefreshOnBackgroundThread()
        {
            bool shapeChanged = TrackOverlay.ConstructTrainOverlay();
            await new WaitForUpdate();
            Refresh(true, shapeChanged);
        }
        
        public void Refresh(bool trackOverlayPrecomputed = false, bool shapeChanged = false)
        {
            // train was cleared in the meantime
            if (Train.HeadPosition == 0)
            {
                return;
            }

            // Captured before the overlay is rebuilt so the shortcut below can move the cached
            // bounds by the difference.
            var oldTrackOverlayPosition = TrackOverlay.Position;

            if (!trackOverlayPrecomputed)
            {
                shapeChanged = TrackOverlay.ConstructTrainOverlay();
            }

            // The tween is null once it has been killed.
            if (lightHighlight != null)
            {
                // Brightens the area light while the train is highlighted or selected, and dims it
                // back otherwise.
                if (Train.IsHighlighted || Train.IsSelected)
                {
                    lightHighlight.PlayForward();
                }
                else
                {
                    lightHighlight.PlayBackwards();
                }
            }

            if (TrackOverlay.Position.HasValue)
            {
                // Runs only when the overlay has a position; otherwise the previous position
                // stays. Off board goes to the parking spot, an on-board train whose overlay is
                // off board goes to its head's label position, and otherwise the overlay position
                // is used at z -5.
                transform.localPosition = !Train.OnBoard
                    ? nonVisibleTrainPosition
                    : !TrackOverlay.OnBoard
                        ? Train.Head?.TrainLabelPosition(Train) ?? nonVisibleTrainPosition
                        : new Vector3(TrackOverlay.Position.Value.x, TrackOverlay.Position.Value.y, -5);
            }

            // Shortcut once a full redraw has happened: with an unchanged shape and known old and
            // new positions, only the bounds move. Example: an old position of (2,3) and a new one
            // of (5,3) shift the bounds centre by (3,0), and the vehicles are not redrawn.
            if (!shapeChanged && !forceRedraw && firstPass && oldTrackOverlayPosition.HasValue && TrackOverlay.Position.HasValue)
            {
                boardVehiclesBounds = new Bounds(boardVehiclesBounds.center + TrackOverlay.Position.Value - oldTrackOverlayPosition.Value, boardVehiclesBounds.extents);
                return;
            }

            firstPass = true;
            forceRedraw = false;
            // Redraw returns null only when the overlay has no vehicles, because the first vehicle
            // always contributes bounds.
            var boundsRedraw = Redraw();

            if (boundsRedraw != null && Train.HeadIsVisible)
            {
                // Sets the ambient event's tunnel parameter to 0.
                TrainSounds.InDiscontinuity = false;

                TrainLabel.gameObject.SetActiveWithCheck(true);
                TrainLabel.UpdatePosition(TrackOverlay);
                TrainLabel.ShowShortVersion = false;

                if (TrackOverlay.OnBoard)
                {
                    var heading = TrackOverlay.Heading;

                    // Turns the light holder so that its left axis points along the overlay
                    // heading.
                    var q = Quaternion.FromToRotation(Vector3.left, heading);
                    LightHolder.transform.rotation = q;
                }
            }
            else
            {
                // Sets the tunnel parameter to 1 and falls back to a short label at the head
                // node's label position.
                TrainSounds.InDiscontinuity = true;

                var position = Vector3.zero;
                if (Train.Head != null)
                {
                    position = Train.Head.TrainLabelPosition(Train);
                }

                // A zero position means there is no label position, so the label is hidden.
                if (position.Equals(Vector3.zero))
                {
                    TrainLabel.gameObject.SetActiveWithCheck(false);
                    return;
                }

                TrainLabel.gameObject.SetActiveWithCheck(true);
                TrainLabel.UpdatePosition(position, false);
                TrainLabel.ShowShortVersion = true;
            }
        }

        private Bounds? Redraw()
        {
            // Remove surplus vehicles
            while (TrackOverlay.Count < boardVehicles.Count)
            {
                var i = boardVehicles.Count - 1;
                boardVehicles[i].Clear();
                boardVehicles.RemoveAt(i);
            }

            // Add missing vehicles
            for (var i = boardVehicles.Count; TrackOverlay.Count > i; i++)
            {
                // The pooled instance is parented to this transform and named after its index, for
                // example "Car:2".
                var boardVehicle = BoardVehiclePrefab.GetPooledInstance<BoardVehicle>(transform);
                boardVehicle.ParentTrain = this;
                boardVehicle.name = $"Car:{i}";
                boardVehicles.Add(boardVehicle);
            }

            Bounds? result = null;
            // Becomes true at the first gap between vehicles. From then on no later vehicle adds
            // to the bounds: if cars 0 and 1 touch and car 2 starts elsewhere, the result covers
            // only cars 0 and 1.
            var shapeChanged = false;

            Vector3? previousEnd = null;
            
            // Draw vehicles
            for (var i = 0; i < TrackOverlay.Count; i++)
            {
                var boardVehicle = boardVehicles[i];

                boardVehicle.Prototype = TrackOverlay.Prototypes[i];
                boardVehicle.Highlight = train.IsHighlighted || train.IsSelected;
                boardVehicle.TrainOperationMode = Train.OperationMode;
                // The centre is the midpoint of the vehicle's overlay start and end.
                boardVehicle.Center = (TrackOverlay.VehicleOverlayStart(i) + TrackOverlay.VehicleOverlayEnd(i)) / 2;
                boardVehicle.Head = TrackOverlay.VehicleOverlayStart(i);
                boardVehicle.RedrawIfNeeded();
                
                // Uses exact Vector3 equality, so any offset between the previous end and this
                // start counts as a gap.
                if (previousEnd != null && !previousEnd.Value.Equals(TrackOverlay.VehicleOverlayStart(i)))
                {
                    shapeChanged = true;
                }

                if (!shapeChanged)
                {
                    var localBounds = boardVehicle.GetBounds();

                    if (result is null)
                    {
                        result = localBounds;
                    }
                    else
                    {
                        var bounds = result.Value;
                        bounds.Encapsulate(localBounds);
                        result = bounds;
                    }
                }

                previousEnd = TrackOverlay.VehicleOverlayEnd(i);
            }

            if (result is null)
            {
                return null;
            }
            
            // The cache is updated only when at least one vehicle was drawn.
            boardVehiclesBounds = result.Value;
            
            return result;
        }

        /// <summary>
        /// Returns each vehicle to its own Clear and then destroys this object; the list itself is
        /// not emptied.
        /// </summary>
        public void Clear()
        {
            foreach (var boardVehicle in boardVehicles)
            {
                boardVehicle.Clear();
            }

            Destroy(gameObject);
        }

        public void TrainStoppedAtStation(StationVisit stationVisit)
        {
            // Non-stop visits skip the sound and the animation, but the vehicles are still
            // redrawn.
            if (!stationVisit.NonStop)
            {
                ArrivalSound.Play();
                StartCoroutine(ArriveAnimation());
            }

            RedrawVehicles();
        }

        public void RedrawVehicles()
        {
            foreach (var vehicle in boardVehicles)
            {
                vehicle.ForceRedraw();
            }
        }

        /// <summary>
        /// Reversible intensity tween created in Awake; it is null once killed.
        /// </summary>
        private Tweener lightHighlight;

        /// <summary>
        /// False until Refresh has done its first full redraw. While false, the bounds-shift
        /// shortcut cannot be taken.
        /// </summary>
        private bool firstPass;

        private float nextLabelUpdate;

        /// <summary>
        /// Light intensity captured in Awake; the highlight tween runs between this value and twice
        /// it.
        /// </summary>
        private float orginalLightIntensity;

        private IEnumerator ArriveAnimation(float waitTime = 0.05f)
        {
            // Works on a copy so changes to boardVehicles during the waits do not break the loop.
            // Entries rejected by ObjectUtils.NotNull are skipped.
            var boardVehiclesCopy = new List<BoardVehicle>(boardVehicles);
            foreach (var boardVehicle in boardVehiclesCopy.Where(ObjectUtils.NotNull))
            {
                boardVehicle.Arrive();
                // Staggers the vehicles: with the default 0.05 s, the fourth car starts 0.15 s
                // after the first.
                yield return new WaitForSeconds(waitTime);
            }
        }
        
        /// <summary>
        /// When the head is hidden inside a node that has a board node, that node's bounds are
        /// used, or for a Tunnel head the bounds of the node the train heads towards. Otherwise the
        /// sprite bounds of all vehicles are combined, which needs at least one vehicle.
        /// </summary>
        public Bounds GetBounds()
        {
            if (Train.Head != null && !Train.HeadIsVisible && Train.Head.BoardNode != null)
            {
                if (Train.Head is Tunnel)
                {
                    return Train.HeadsTowards.BoardNode.GetBounds();
                }

                return Train.Head.BoardNode.GetBounds();
                
            }
            var result = boardVehicles[0].SpriteRenderer.bounds;
            
            foreach (var vehicle in boardVehicles)
            {
                result.Encapsulate(vehicle.SpriteRenderer.bounds);
            }

            return result;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            train.IsHighlighted = true;
            HoverSound.Play();

            TrainAlerts.StopAlertAnimation();

            // Hints are registered only outside focus views and for real pointer events, where
            // eventData is not null.
            if (!Ctx.Deps.FocusViewController.IsFocusViewActive() && eventData != null)
            {
                Ctx.Deps.ContextActionController.RegisterContextAction(selectContextAction);
                Ctx.Deps.ContextActionController.RegisterContextAction(reverseContextAction);

                if (HasConfiguration)
                {
                    Ctx.Deps.ContextActionController.RegisterContextAction(configureContextAction);
                    if (Ctx.Deps.InputController.CurrentControlScheme == "Keyboard")
                    {
                        Ctx.Deps.ContextActionController.RegisterContextAction(configureContextActionAlt);
                    }
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            train.IsHighlighted = false;
            ClearContextHints();
        }

        private void ClearContextHints()
        {
            Ctx.Deps.ContextActionController.UnregisterContextAction(selectContextAction);
            Ctx.Deps.ContextActionController.UnregisterContextAction(reverseContextAction);
            Ctx.Deps.ContextActionController.UnregisterContextAction(configureContextAction);
            // The alternative action is unregistered only if the scheme is still Keyboard,
            // matching how it was registered.
            if (Ctx.Deps.InputController.CurrentControlScheme == "Keyboard")
            {
                Ctx.Deps.ContextActionController.UnregisterContextAction(configureContextActionAlt);
            }
        }

        public string Name => Train.ReportingNumber;

        /// <summary>
        /// Ignored in construction mode. Both paths return false.
        /// </summary>
        public bool OnPrimaryAction()
        {
            if (Ctx.Deps.ConstructionController.InConstructionMode)
            {
                return false;
            }

            Train.OnPrimaryAction();
            TrainAlerts.StopAlertAnimation();

            return false;
        }

        public bool OnSecondaryAction()
        {
            // Ignored in Buying mode. Otherwise it flips the reverse-once-stopped flag and plays
            // the click sound.
            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                return false;
            }

            Train.ToggleReverse(!Train.ReverseOnceStopped);
            PlayClickSound();


            return false;
        }

        /// <summary>
        /// Repeats the HasConfiguration checks, then selects the train and opens its contract focus
        /// view. Only this path returns true.
        /// </summary>
        public bool OnConfigureAction()
        {
            if (Ctx.Deps.LevelController.CurrentLevel == null) return false;
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy) return false;
            if (Train?.ContractLeg?.Contract == null) return false;
            
            Train.IsSelected = true;
            Ctx.Deps.FocusViewController.ShowView(new ActiveContractFocusView(Train.ContractLeg), Train.ContractLeg.Contract);

            return true;
        }

        public void PlayClickSound()
        {
            RuntimeManager.PlayOneShot(ClickSound, transform.position);
        }

        public void AnimateReverse()
        {
            // Reuses the staggered arrival effect as visual feedback for a reverse.
            StartCoroutine(ArriveAnimation());
            RuntimeManager.PlayOneShot(ReverseSound, transform.position);
        }
    }
}
