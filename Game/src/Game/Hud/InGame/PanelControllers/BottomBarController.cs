/*
 * Keeps one bottom bar placeable active and picks its kind from the current game mode in response
 * to board, selection, menu and train events. ShowRelevantBottomBar maps the mode to a bar kind.
 * ShowBottomBar either binds the new model to an existing view object of the same kind, or
 * destroys the old bar and places a new one under viewsLocation. Research completed while no
 * building bar is active is collected and handed to the next building bar. A height change raises
 * an event, and other panels read BottomBarHeight for their layout.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Train;
using UnityEngine;

namespace Game.Hud.InGame.PanelControllers
{
    public class BottomBarController : Controller.AbstractController, IBottomBarController
    {
        public BottomBarPlaceable ActiveBottomBar { get; private set; }

        /// <summary>
        /// Reports 0 when no bar is active.
        /// </summary>
        public float BottomBarHeight => ActiveBottomBar == null ? 0f : ActiveBottomBar.BottomBarHeight;

        [SerializeField] private Transform viewsLocation;
        
        /// <summary>
        /// Research items completed while another bar was active. They are copied into the next
        /// building bar and then cleared, and they are also dropped on level start, on a game mode
        /// change and by Clear.
        /// </summary>
        private List<ResearchController.ResearchItem> recentlyUnlockedItems = new();
        
        private void OnEnable()
        {
            Deps.EventManager.BoardCleared += OnBoardCleared;
            Deps.EventManager.EmptyPrimaryAction += OnEmptyAction;
            Deps.EventManager.EmptySecondaryAction += OnEmptyAction;
            Deps.EventManager.InteractionModeChanged += OnInteractionModeChanged;
            // Train disposal is a generic event whose handler receives an object array;
            // OnTrainDisposed reads its first two entries.
            Deps.EventManager.StartListening(Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Deps.EventManager.GameMenuVisibilityChanged += OnGameMenuVisibilityChanged;
            Deps.EventManager.ResearchCompleted += OnResearchCompleted;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.GameModeChanged += OnGameModeChanged;
        }

        private void OnDisable()
        {
            Deps.EventManager.BoardCleared -= OnBoardCleared;
            Deps.EventManager.EmptyPrimaryAction -= OnEmptyAction;
            Deps.EventManager.EmptySecondaryAction -= OnEmptyAction;
            Deps.EventManager.InteractionModeChanged -= OnInteractionModeChanged;
            Deps.EventManager.StopListening(Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Deps.EventManager.GameMenuVisibilityChanged -= OnGameMenuVisibilityChanged;
            Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
            Deps.EventManager.GameModeChanged -= OnGameModeChanged;
        }

        private void OnBoardCleared()
        {
            ShowRelevantBottomBar();
        }

        private void OnInteractionModeChanged()
        {
            // Passing true lets a selected train keep its train bar after the interaction mode
            // changes.
            ShowRelevantBottomBar(true);
        }

        private void OnTrainDisposed(object[] args)
        {
            var activeTrainBottomBar = ActiveBottomBar as TrainBottomBarPlaceable;
            // Ignores the disposal unless the active train bar shows the disposed train, which is
            // args[0].
            if (activeTrainBottomBar == null || (Train.Train)args[0] != activeTrainBottomBar.Train)
            {
                return;
            }

            var selectedTrain = (Train.Train)args[1];
            // If args[1] is a train that is selected, the bar switches to that train instead of
            // falling back to the mode's default bar.
            if (selectedTrain != null && selectedTrain.IsSelected)
            {
                ShowBottomBar(new TrainBottomBarPlaceable(selectedTrain));
                return;
            }

            ShowRelevantBottomBar();
        }

        private void OnEmptyAction()
        {
            //while placing sub-graph and clicking with PA at unused board space, we should not switch to GeneralBottomBarPlaceable
            if (Deps.GameController.CurrentGameMode == GameController.GameMode.Building) return;
            
            ShowRelevantBottomBar();
        }

        private void OnGameMenuVisibilityChanged(bool shown)
        {
            if (!shown)
            {
                ShowRelevantBottomBar(true);
            }
        }
        
        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            //Research completion should not trigger while in editor
            if (Deps.CurrentMode == GameMode.Editor)
            {
                return;
            }
            
            //While in building mode we should only keep BottomBarPlaceable up-to-date
            if (ActiveBottomBar != null && ActiveBottomBar.GetType() == typeof(BuildingBottomBarPlaceable))
            {
                return;
            }

            recentlyUnlockedItems.Add(researchItem);
        }
        
        
        private void OnLevelStarted(object[] arg0)
        {
            recentlyUnlockedItems.Clear();
        }
        
        private void OnGameModeChanged()
        {
            recentlyUnlockedItems.Clear();
        }
        
        private void ShowRelevantBottomBar(bool keepSelectedTrain = false)
        {
            // Game modes not handled here leave the current bar unchanged.
            switch (Deps.GameController.CurrentGameMode)
            {
                case GameController.GameMode.Routing:
                {
                    // The train bar is kept only for a selected train whose contract is not
                    // rejected. A null leg or contract gives a null status, which also passes.
                    if (keepSelectedTrain
                        && Deps.SelectionController.SelectedTrain != null
                        && Deps.SelectionController.SelectedTrain.ContractLeg?.Contract?.Status != ContractStatus.REJECTED)
                    {
                        ShowBottomBar(new TrainBottomBarPlaceable(Deps.SelectionController.SelectedTrain));
                        return;
                    }

                    // A general bar is already up, so nothing is replaced or rebuilt.
                    if (ActiveBottomBar is GeneralBottomBarPlaceable)
                    {
                        break;
                    }

                    ShowBottomBar(new GeneralBottomBarPlaceable());
                    break;
                }
                // Buying and Building both use the building bar, which is created only if a
                // different kind is active.
                case GameController.GameMode.Buying:
                    if (ActiveBottomBar is BuildingBottomBarPlaceable)
                    {
                        break;
                    }
                    
                    ShowBottomBar(new BuildingBottomBarPlaceable());
                    break;
                case GameController.GameMode.Building:
                {
                    if (ActiveBottomBar is BuildingBottomBarPlaceable)
                    {
                        break;
                    }

                    ShowBottomBar(new BuildingBottomBarPlaceable());
                    break;
                }
            }
        }

        public void ShowBottomBar(BottomBarPlaceable model)
        {
            // Exact type check. The building bar gets a copy of the pending items, so clearing the
            // shared list afterwards does not empty the bar's list.
            if (model.GetType() == typeof(BuildingBottomBarPlaceable))
            {
                ((BuildingBottomBarPlaceable)model).RecentlyUnlockedItems = new List<ResearchController.ResearchItem>(recentlyUnlockedItems);
                recentlyUnlockedItems.Clear();
            }
            
            GameObject targetView = null;
            // Finds a view object to reuse. With several children it takes the first whose
            // BottomBarView placeable has the active bar's type; with a single child it takes that
            // child. Each child is expected to carry a BottomBarView.
            if (viewsLocation.childCount > 1 && ActiveBottomBar != null)
            {
                for (var i = 0; i < viewsLocation.childCount; i++)
                {
                    var child = viewsLocation.GetChild(i);
                    var placeable = child.GetComponent<BottomBarView>().Placeable;
                    if (placeable == null || placeable.GetType() != ActiveBottomBar.GetType()) continue;
                    
                    targetView = child.gameObject;
                    break;
                }
            }
            else if (viewsLocation.childCount == 1)
            {
                targetView = viewsLocation.GetChild(0)?.gameObject;
            }
            
            // The height is captured before the swap so that a change can be detected afterwards;
            // it is 0 when no bar was active.
            var bottomBarHeight = ActiveBottomBar?.BottomBarHeight ?? 0f;
            // Same kind, a live object and a found view, e.g. General replacing General: the new
            // model is bound to the existing board object, and nothing is destroyed or placed.
            if (ActiveBottomBar != null
                && ActiveBottomBar.GameObject != null
                && targetView != null
                && ActiveBottomBar.GetType() == model.GetType())
            {
                AbstractPlaceable.CreateFromBoard(model, targetView.GetComponent<BoardPlaceable>());
                ActiveBottomBar = model;
            }
            else
            {
                // Different kind, e.g. Train replacing General: the old bar is destroyed and the
                // new one is placed at the origin under viewsLocation.
                ActiveBottomBar?.Destroy();
                
                ActiveBottomBar = model;
                Deps.PlaceableController.PlaceCoroutine(model, Vector3.zero, viewsLocation.gameObject);
            }
            
            // Raised only on an actual change; ContextPanelController repositions itself on this
            // event.
            if (bottomBarHeight != ActiveBottomBar.BottomBarHeight)
            {
                Deps.EventManager.TriggerBottomBarHeightChanged();
            }
        }
        
        public void Clear()
        {
            // Drops the reference without destroying the bar's object, and forgets any pending
            // research items.
            ActiveBottomBar = null;
            recentlyUnlockedItems.Clear();
        }
    }
}
