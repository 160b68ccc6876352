/*
 * Runs the focus-view mode, one view at a time. While a view is open, time is paused and the
 * board's shared materials fade to a low alpha. The camera frames the view, and the view's
 * placeable group is placed once the camera is near its target zoom. ShowView records the game
 * mode, camera state and selected train; if a view is already open it is hidden silently and the
 * first camera state is kept, so the whole chain closes back to the original camera. HideView
 * undoes these steps. Placeable positions, keyed by string, persist across views and are saved
 * through the nested SavedFocusViewController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.FocusViews;
using Game.Hud.ContextActions;
using Game.Hud.InGame;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using Utils.Extensions;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

namespace Game
{
    public class FocusViewController : Controller.AbstractController, IFocusViewController
    {
        /// <summary>
        /// Screen-space amount handed to GrowLeftScreenSize when framing the view's camera bounding
        /// box.
        /// </summary>
        public const int LeftBoundsSizeInScreen = 400;
        [Header("Materials")]
        public Material SignalShineMaterial;
        public Material SignalMaterial;
        public Material TrackMaterial;
        public Material TrackShineMaterial;
        public Material CarMaterial;
        public Material CarHoverMaterial;
        public Material NodeMaterial;
        public Material WallsMaterial;
        public Material Lod2Material;
        public Material TrackLod2Material;
        public Material SpriteBoardMaterial;

        [Header("Font Text Materials")]
        public Material BoardTextMaterial;
        public Material BoardBoldTextMaterial;
        public Material BoardBoldOutlineTextMaterial;

        /// <summary>
        /// Alpha given to all listed board materials while a view is open; SetMaterialsAlpha(1)
        /// restores them.
        /// </summary>
        public static readonly float AlphaWhenFocus = 0.25f;
        public static readonly int FaceColorShaderProperty = Shader.PropertyToID("_FaceColor");

        /// <summary>
        /// Serializable snapshot of the placeable positions that stores each node as a name
        /// reference.
        /// </summary>
        [Serializable]
        public class SavedFocusViewController
        {
            public Dictionary<string, Vector3> savedPlaceablePositions;
            public Dictionary<string, SavedNodeReference> savedPlaceablePositionsIndex;

            private SavedFocusViewController()
            {
            }

            public SavedFocusViewController(FocusViewController focusViewController)
            {
                savedPlaceablePositions = new Dictionary<string, Vector3>();
                savedPlaceablePositionsIndex = new Dictionary<string, SavedNodeReference>();

                foreach (var keyValuePair in focusViewController.placeablePositions)
                {
                    // Keys missing from the node index, or whose node is no longer in the
                    // repository, are skipped, so such nodes are not saved.
                    if (focusViewController.placeablePositionsIndex.ContainsKey(keyValuePair.Key) == false) continue;
                    if (!Ctx.Deps.NodeRepository.Contains(focusViewController.placeablePositionsIndex[keyValuePair.Key]))
                        continue;
                    savedPlaceablePositions.Add(keyValuePair.Key, keyValuePair.Value);
                    savedPlaceablePositionsIndex.Add(keyValuePair.Key, new SavedNodeNameReference(focusViewController.placeablePositionsIndex[keyValuePair.Key]));
                
                }
            }

            /// <summary>
            /// Entries whose reference no longer resolves to a node are dropped. Dictionary.Add
            /// throws on a key already present, so load into empty dictionaries, as Clear leaves
            /// them.
            /// </summary>
            public void Load(FocusViewController focusViewController)
            {
                foreach (var keyValuePair in savedPlaceablePositionsIndex)
                {
                    var node = keyValuePair.Value.GetNode();

                    if (node != null)
                    {
                        focusViewController.placeablePositions.Add(keyValuePair.Key, savedPlaceablePositions[keyValuePair.Key]);
                        focusViewController.placeablePositionsIndex.Add(keyValuePair.Key, node);
                    }
                }
            }
        }

        private static readonly int AlphaShaderProperty = Shader.PropertyToID("_Alpha");

        /// <summary>
        /// Both dictionaries share keys: SavePlaceablePosition writes the position and its node
        /// under the same key.
        /// </summary>
        private Dictionary<string, Vector3> placeablePositions = new Dictionary<string, Vector3>();
        private Dictionary<string, Node> placeablePositionsIndex = new Dictionary<string, Node>();

        /// <summary>
        /// Camera state from before the first view of a chain; null while no view is open.
        /// </summary>
        private BoardCamera.SavedBoardCamera cameraState = null;
        private IFocusView currentFocusView;
        private Train.Train previouslySelectedTrain;
        
        private PlaceableGroup lastGroup;
        private ContextAction closeAction;
        /// <summary>
        /// Mode restored on close; recorded only when opening with no view active, so chained views
        /// keep the first one.
        /// </summary>
        private GameController.GameMode gameModeBeforeActivating;

        public bool TimeHiddenInFocusView => currentFocusView is {TimeHiddenForFocusView: true};

        protected override void Awake()
        {
            base.Awake();
            closeAction = new ContextAction(InputActionReference.Create(Deps.InputActions.GameControls.SecondaryAction),
                new CachedLocalizedString(Deps.LocalizationController.UiTableReference, "close"), true);
            Deps.InputActions.GameControls.PrimaryAction.performed += OnPrimaryAction;

            Deps.EventManager.EmptyPrimaryAction += OnEmptyAction;
            Deps.EventManager.EmptySecondaryAction += OnEmptyAction;
            Deps.EventManager.GameModeChanged += OnGameModeChanged;
            Deps.EventManager.GameMenuVisibilityChanged += OnGameMenuVisibilityChanged;
            // Starts opaque, since the shared materials may still hold the faded alpha set by an
            // earlier focus view.
            SetMaterialsAlpha(1);
        }

        private void OnDestroy()
        {
            Deps.InputActions.GameControls.PrimaryAction.performed -= OnPrimaryAction;
            Deps.EventManager.EmptyPrimaryAction -= OnEmptyAction;
            Deps.EventManager.EmptySecondaryAction -= OnEmptyAction;
            Deps.EventManager.GameModeChanged -= OnGameModeChanged;
            Deps.EventManager.GameMenuVisibilityChanged -= OnGameMenuVisibilityChanged;
        }

        /// <summary>
        /// An empty primary or secondary action inside a view deselects trains and puts back the
        /// view's default bottom bar.
        /// </summary>
        private void OnEmptyAction()
        {
            if (currentFocusView == null) return;

            Ctx.Deps.SelectionController.DeselectAllTrains();
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(currentFocusView.DefaultBottomBarModel);
        }

        /// <summary>
        /// Any reported game-mode change closes the focus view.
        /// </summary>
        private void OnGameModeChanged()
        {
            HideView();
        }

        private void OnGameMenuVisibilityChanged(bool shown)
        {
            // When the game menu closes over an active focus view, the view's bottom bar is shown
            // again.
            if (shown) return;
            if (currentFocusView == null) return;
            if (Deps.GameController.CurrentGameMode != GameController.GameMode.FocusView) return;
            
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(currentFocusView.DefaultBottomBarModel);
        }

        private void OnPrimaryAction(InputAction.CallbackContext obj)
        {
            IsFocusViewActive();
        }

        public void ShowView<T>(IFocusView<T> focusView, T model) where T : IFocusViewModel
        {
            // Remember the game mode that was active before the focus view opens
            if (currentFocusView == null)
                gameModeBeforeActivating = Deps.GameController.CurrentGameMode;

            if (currentFocusView != null)
            {
                // Hides without changing game mode or running the close callback; cameraState is
                // cleared there, so it is kept here to restore the camera from before the chain.
                var previousCameraState = cameraState;
                HideView(false, true); //hide the previous focus view silently
                cameraState = previousCameraState;
            }

            // Stored so HideView can select this train again when the view closes.
            previouslySelectedTrain = Deps.SelectionController.SelectedTrain;
            Deps.EventManager.TriggerCloseAllPanelsAction();
            Deps.UI.ConfigurationPanelController.HideConfigurationPanel();
            ClearPlaceableGroup();

            Deps.GameControllers.TimeController.PauseTime(true);
            Deps.MusicController.SetFocusView(true);
            focusView.SetModel(model);

            // Captured only when no state is held, so it describes the camera before any focus
            // view opened.
            if (cameraState == null)
                cameraState = new BoardCamera.SavedBoardCamera(Ctx.Deps.CameraController.BoardCamera);

            var newPlaceableGroup = focusView.CreateView();

            currentFocusView = focusView;
            SetMaterialsAlpha(AlphaWhenFocus);
            Deps.ActiveDetailPanel.HideUselessDetails();
            Deps.GameController.CurrentGameMode = GameController.GameMode.FocusView;
            Deps.ContextActionController.RegisterContextAction(closeAction);
            Ctx.Deps.EventManager.TriggerFocusViewStateChanged(currentFocusView, true);
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(focusView.DefaultBottomBarModel);
            // currentFocusView is assigned above because RefreshCurrentView reads its
            // ZoomToPlaceables and CameraBoundingBox.
            RefreshCurrentView(newPlaceableGroup);
        }

        public Vector3? GetPlaceablePosition(Node node, string key)
        {
            // Lookup is by key alone and the node argument is not used; unknown keys give null.
            if (!placeablePositions.ContainsKey(key)) return null;
            return placeablePositions[key];
        }

        public void SavePlaceablePosition(Node node, string key, Vector3 position)
        {
            placeablePositions[key] = position;
            placeablePositionsIndex[key] = node;
        }

        public void RefreshCurrentView(PlaceableGroup placeableGroup, bool focus = true)
        {
            // Stopping all coroutines cancels any placement still waiting, so only the latest
            // group is placed.
            StopAllCoroutines();
            Bounds boundingBox = default;

            // Without zooming, the bounding box stays the default zero-size box at the origin and
            // is passed to Place that way.
            if (currentFocusView.ZoomToPlaceables & focus)
            {
                boundingBox = RefocusCurrentView();
            }

            // Always wait a little, because prefab are loaded and the grid is expanding
            // This is to ensure that the camera is moving to the final bounding box
            StartCoroutine(PlaceIt(placeableGroup, boundingBox));
        }

        public Bounds RefocusCurrentView()
        {
            // Frames the view's bounding box grown to the left by LeftBoundsSizeInScreen, with a
            // non-instant, zooming, slow move.
            Bounds boundingBox = currentFocusView.CameraBoundingBox.GrowLeftScreenSize(LeftBoundsSizeInScreen);
            Ctx.Deps.CameraController.FocusToBounds(boundingBox, false, true, true);

            return boundingBox;
        }

        public T GetView<T>() where T : IFocusView
        {
            // Returns the default of T, null for reference types, when no view or a view of
            // another type is open.
            if (currentFocusView is T view)
                return view;
            return default(T);
        }
    
        public void PlaceGroup(PlaceableGroup group)
        {
            // Unlike RefreshCurrentView, placement starts without waiting for the camera; running
            // coroutines, including a pending PlaceIt, are stopped first.
            StopAllCoroutines();
            StartCoroutine(PlaceGroupInternal(group));
        }

        IEnumerator PlaceGroupInternal(PlaceableGroup group)
        {
            // Recorded before placing so ClearPlaceableGroup can remove the group even if
            // placement is cut short.
            lastGroup = group;
            yield return group.Place().AsIEnumerator();
        }
        private IEnumerator PlaceIt(PlaceableGroup placeableGroup, Bounds boundingBox)
        {
            // Waits on the camera's near-target-zoom check, bounded by the 5.1 timeout argument,
            // before placing.
            yield return new WaitUntilWithTimeout(() => Ctx.Deps.CameraController.BoardCamera.IsVeryCloseToTargetZoom(300), 5.1f);

            lastGroup = placeableGroup;
            yield return placeableGroup.Place(boundingBox).AsIEnumerator();
        }

        public bool IsFocusViewActive()
        {
            return currentFocusView != null;
        }

        public bool IsFocusViewStoppingTime()
        {
            return IsFocusViewActive() && currentFocusView.TimeStoppedForFocusView;
        }

        /// <summary>
        /// Returns false with no view open so the caller can handle the action; otherwise the view
        /// may consume it, and if it does not the view closes.
        /// </summary>
        public bool HandleSecondaryAction()
        {
            if (!IsFocusViewActive()) return false;

            if (currentFocusView.HandleSecondaryAction()) return true;
            HideView();
            return true;
        }

        public bool IsFocusViewActive<T>() where T : IFocusView
        {
            return currentFocusView is T;
        }

        /// <summary>
        /// Asks the view with BeforeHide(false) and returns false if it refuses; with no view open
        /// it hides right away and returns true.
        /// </summary>
        public bool AttemptHideView(bool changeGameMode = true, bool ignoreOnCloseCallback = false)
        {
            if (currentFocusView != null)
            {
                if (!currentFocusView.BeforeHide(false))
                    return false;
            }

            HideView(changeGameMode, ignoreOnCloseCallback);
            return true;
        }

        public void HideView(bool changeGameMode = true, bool ignoreOnCloseCallback = false)
        {
            // BeforeHide(true) is called and its result ignored, so this path cannot be refused.
            currentFocusView?.BeforeHide(true);
            StopAllCoroutines();
            ClearPlaceableGroup();


            Deps.MusicController?.SetFocusView(false);

            Deps.GameControllers?.TimeController.ResumeTime();
            Deps.UI.InfoPanelsController.RemovePanelsByOwnership(InfoPanelModel.PanelOwnership.FocusView);
            Deps.ContextActionController.UnregisterContextAction(closeAction);

            Deps.SelectionController.StopSelecting();

            // The camera animates back only for views that zoomed, when the game mode changes and
            // a state was captured; the silent hide used for chaining skips it.
            if ((currentFocusView?.ZoomToPlaceables ?? false) && changeGameMode && cameraState != null)
            {
                cameraState.AnimateState(Deps.CameraController.BoardCamera);
            }

            // Cleared in every case, ending the captured state of the chain.
            cameraState = null;

            if (!ignoreOnCloseCallback)
            {
                if (currentFocusView?.OnCloseCallback != null)
                {
                    currentFocusView.OnCloseCallback();
                }
            }

            currentFocusView?.Destroy();
            SetMaterialsAlpha(1);
            // Raised before currentFocusView is cleared, so listeners receive the view that is
            // closing.
            Deps.EventManager.TriggerFocusViewStateChanged(currentFocusView, false);

            currentFocusView = null;

            if (changeGameMode)
            {
                // A view opened from Building returns to Building; one opened from any other mode
                // returns to Routing.
                Deps.GameController.CurrentGameMode = gameModeBeforeActivating == GameController.GameMode.Building ?
                    GameController.GameMode.Building :
                    GameController.GameMode.Routing;
            }

            Deps.ActiveDetailPanel.DefaultDisplayOfUselessDetails();

            // Reselects the train that was selected when ShowView ran.
            if (previouslySelectedTrain != null)
            {
                previouslySelectedTrain.IsSelected = true;
                previouslySelectedTrain = null;
            }
        }

        /// <summary>
        /// Yields once so the train bottom bar is shown a frame later; callers must run it as a
        /// coroutine.
        /// </summary>
        public IEnumerator ShowTrainBottomBarLate(Train.Train selectedTrain)
        {
            yield return null;
            Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(selectedTrain));
        }

        /// <summary>
        /// Closes any view and forgets all stored placeable positions, leaving the dictionaries
        /// empty for SavedFocusViewController.Load.
        /// </summary>
        public void Clear()
        {
            HideView();
            placeablePositions.Clear();
            placeablePositionsIndex.Clear();
        }

        private void ClearPlaceableGroup()
        {
            if (lastGroup != null)
            {
                lastGroup.Clear();
                lastGroup = null;
            }
        }

        /// <summary>
        /// Shader-driven materials take the value through _Alpha, sprite materials through the
        /// alpha of material.color, and font materials through the alpha of _FaceColor, keeping
        /// their RGB. Because the materials are shared, every renderer using them changes together.
        /// </summary>
        public void SetMaterialsAlpha(float alpha)
        {
            SignalMaterial.SetFloat(AlphaShaderProperty, alpha);
            SignalShineMaterial.SetFloat(AlphaShaderProperty, alpha);
            CarMaterial.SetFloat(AlphaShaderProperty, alpha);
            CarHoverMaterial.SetFloat(AlphaShaderProperty, alpha);
            TrackMaterial.SetFloat(AlphaShaderProperty, alpha);
            TrackShineMaterial.SetFloat(AlphaShaderProperty, alpha);
            NodeMaterial.SetFloat(AlphaShaderProperty, alpha);
            SetSpriteMaterial(SpriteBoardMaterial, alpha);
            SetSpriteMaterial(Lod2Material, alpha);
            SetSpriteMaterial(WallsMaterial, alpha);
            SetSpriteMaterial(TrackLod2Material, alpha);

            SetFontMaterialAlpha(BoardTextMaterial, alpha);
            SetFontMaterialAlpha(BoardBoldTextMaterial, alpha);
            SetFontMaterialAlpha(BoardBoldOutlineTextMaterial, alpha);
        }

        private void SetFontMaterialAlpha(Material material, float alpha)
        {
            var color = material.GetColor(FaceColorShaderProperty);
            material.SetColor(FaceColorShaderProperty, new Color(color.r, color.g, color.b, alpha));
        }

        private void SetSpriteMaterial(Material material, float alpha)
        {
            var color = material.color;
            material.color = new Color(color.r, color.g, color.b, alpha);
        }
    }
}
