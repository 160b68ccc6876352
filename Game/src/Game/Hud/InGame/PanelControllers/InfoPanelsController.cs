/*
 * Places info panel models into three containers (Left, Right and Board) and routes show, remove,
 * move, reorder, highlight, elevation and scroll requests to the container for the given location.
 * No list of models is kept: InfoPanelModels is rebuilt from the containers' views on each access,
 * so it reflects the views present at that moment. The controller clears the containers when the
 * board is cleared and refilters them by ownership on each interaction mode change. The nested
 * Saved classes store user-owned panels and notification texts and rebuild them through
 * ShowInfoPanel on load.
 */
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.FocusViews.Placeables;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Game.Controller;

namespace Game.Hud.InGame.PanelControllers
{
    public class InfoPanelsController : AbstractController, IInfoPanelsController
    {
        /// <summary>
        /// Builds a fresh list on every access by walking all views of all containers, so each use
        /// costs a full scan.
        /// </summary>
        private List<InfoPanelModel> InfoPanelModels => infoPanelsContainers.Values.Select(container => container.GetInfoPanelsView()).SelectMany(list => list.Select(view=>view.Model)).ToList();
        private Dictionary<InfoPanelModel.PanelLocation, InfoPanelsContainer> infoPanelsContainers = new Dictionary<InfoPanelModel.PanelLocation, InfoPanelsContainer>();
        private readonly List<Type> additionalPanels = new List<Type>();

        [SerializeField] private InfoPanelsContainer infoPanelsContainerLeft;
        [SerializeField] private InfoPanelsContainer infoPanelsContainerRight;
        [SerializeField] private InfoPanelsContainer infoPanelsContainerBoard;

        /// <summary>
        /// Fills the location map from the serialized containers before base.Awake runs; a lookup
        /// with any other location, such as Preferred, throws KeyNotFoundException.
        /// </summary>
        protected override void Awake()
        {
            infoPanelsContainers = new Dictionary<InfoPanelModel.PanelLocation, InfoPanelsContainer>()
            {
                { InfoPanelModel.PanelLocation.Left, infoPanelsContainerLeft },
                { InfoPanelModel.PanelLocation.Right, infoPanelsContainerRight },
                { InfoPanelModel.PanelLocation.Board, infoPanelsContainerBoard }
            };
            base.Awake();
        }

        #region Event Functions

        /// <summary>
        /// Paired with OnDisable, so re-enabling the component does not register the handlers
        /// twice.
        /// </summary>
        private void OnEnable()
        {
            Deps.EventManager.BoardCleared += ClearAllPanels;
            Deps.EventManager.InteractionModeChanged += InteractionModeChanged;
        }

        private void OnDisable()
        {
            Deps.EventManager.BoardCleared -= ClearAllPanels;
            Deps.EventManager.InteractionModeChanged -= InteractionModeChanged;
        }
        #endregion


        public List<T> GetInfoPanelModels<T>() where T : InfoPanelModel
        {
            return InfoPanelModels.OfType<T>().ToList();
        }

        /// <summary>
        /// FocusView shows FocusView-owned panels, Building and Buying show Build-owned ones, and
        /// every other mode passes null to the containers.
        /// </summary>
        private void InteractionModeChanged()
        {
            if (Deps.GameController.CurrentGameMode == GameController.GameMode.FocusView)
                FilterPanelsByOwnership(InfoPanelModel.PanelOwnership.FocusView);
            else if (Deps.GameController.CurrentGameMode == GameController.GameMode.Building || Deps.GameController.CurrentGameMode == GameController.GameMode.Buying) 
                FilterPanelsByOwnership(InfoPanelModel.PanelOwnership.Build);
            else
                FilterPanelsByOwnership(null);
        }

        private void ClearAllPanels()
        {
            infoPanelsContainers.Values.ForEach(container => container.ClearPanels());
        }

        public void FilterPanelsByOwnership(InfoPanelModel.PanelOwnership? requiredOwnership)
        {
            infoPanelsContainers.Values.ForEach(container => container.FilterPanelsByOwnership(requiredOwnership));
        }

        public void RemovePanelsByOwnership(InfoPanelModel.PanelOwnership panelOwnership)
        {
            infoPanelsContainers.Values.ForEach(container => container.RemoveInfoPanelByOwnership(panelOwnership));
        }

        /// <summary>
        /// The model goes to the container at its CurrentPanelLocation, which must be Left, Right
        /// or Board by the time of the lookup.
        /// </summary>
        public void ShowInfoPanel(InfoPanelModel model)
        {
            // Compares exact runtime types across all containers, so a subclass of a shown
            // single-instance model still counts as a different type.
            if (model.SingleInstance && InfoPanelModels.Any(shown => shown.GetType() == model.GetType()))
                return;

            // Only for models placed by preference outside the Board: when the preferred side
            // container is overflowing, PanelMoved is called with Left if that side is Left and
            // Right otherwise, before the target container is picked.
            if (model.OriginalPanelLocation == InfoPanelModel.PanelLocation.Preferred &&
                model.PreferredInstantiateLocation != InfoPanelModel.PanelLocation.Board)
            {
                if (infoPanelsContainers[model.PreferredInstantiateLocation].IsContainerOverflowing())
                {
                    model.PanelMoved(model.PreferredInstantiateLocation ==
                                     InfoPanelModel.PanelLocation.Left
                                        ? InfoPanelModel.PanelLocation.Left
                                        : InfoPanelModel.PanelLocation.Right);
                }
            }

            infoPanelsContainers[model.CurrentPanelLocation].AddInfoPanel(model.ViewType, model);
        }

        /// <summary>
        /// Shows one model per frame, so three models appear over three frames. The terminator is
        /// checked before each one, and a true result stops the rest. The list is copied first, so
        /// later changes by the caller are ignored. As a coroutine on this component, it stops if
        /// the GameObject is deactivated or destroyed.
        /// </summary>
        public void ShowInfoPanelsPerFrame(List<InfoPanelModel> model, Func<bool> terminator)
        {
            IEnumerator ShowPerFramed()
            {
                foreach (var item in model.ToList())
                {
                    yield return new WaitForEndOfFrame();
                    if (terminator())
                        yield break;
                    ShowInfoPanel(item);
                }
            }

            StartCoroutine(ShowPerFramed());
        }

        /// <summary>
        /// Updates the model's location and then hands the already spawned view to the container at
        /// newLocation (the Board by default) instead of creating a new view.
        /// </summary>
        public void ConvertPlaceable(InfoPanelPlaceable placeable,
            InfoPanelModel.PanelLocation newLocation = InfoPanelModel.PanelLocation.Board)
        {
            placeable.Model.PanelMoved(newLocation);
            infoPanelsContainers[newLocation].AddSpawnedInfoPanel(placeable.GameObject.GetComponent<InfoPanelView>(),
                placeable.Model, newLocation);
        }

        #region Notification Info Panel

        /// <summary>
        /// Carries the text, click action, focus bounds and close time of a notification; the
        /// dynamic providers and hover actions have no constructor parameter and are set as fields.
        /// </summary>
        public class NotificationData
        {
            public string Title;
            public string Text;
            public Action OnClickCallback;
            public Bounds? FocusLocation;
            public float AutoCloseTime;
            // Incident notifications (Game/Maintenance/Incidents/IncidentNotifier): live text and
            // countdown providers, and hover handlers that highlight the affected nodes.
            public Func<string> DynamicText;
            public Func<string> DynamicCountdown;
            public Action OnHoverEnter;
            public Action OnHoverExit;

            public NotificationData()
            {
            }
            
            public NotificationData(string title, string text, Action onClickCallback = null, Bounds? focusLocation = null, float autoCloseTime = -1)
            {
                Title = title;
                Text = text;
                OnClickCallback = onClickCallback;
                FocusLocation = focusLocation;
                AutoCloseTime = autoCloseTime;
            }
            
            
            /// <summary>
            /// Keeps only title, text, focus bounds and close time, so a loaded notification has no
            /// click action, dynamic text, countdown or hover handlers.
            /// </summary>
            [Serializable]
            public class SavedNotificationData
            {
                private string title;
                private string text;
                private Bounds? focusLocation;
                private float autoCloseTime;

                private SavedNotificationData() { }
                
                
                public SavedNotificationData(NotificationData notificationData)
                {
                    title = notificationData.Title;
                    text = notificationData.Text;
                    focusLocation = notificationData.FocusLocation;
                    autoCloseTime = notificationData.AutoCloseTime;
                }

                public NotificationData Load()
                {
                    return new NotificationData(title, text, null, focusLocation, autoCloseTime);
                }
            }
        }

        /// <summary>
        /// Both overloads end in ShowInfoPanel, so single-instance and overflow rules apply to
        /// notifications as well; the location defaults to Preferred.
        /// </summary>
        public void ShowNotificationInfoPanel(string title, string text, Action onClickCallback = null, Bounds? focusLocation = null, float autoCloseTime = -1f, InfoPanelModel.PanelLocation panelLocation = InfoPanelModel.PanelLocation.Preferred)
        {
            var notiData = new NotificationData(title, text, onClickCallback, focusLocation, autoCloseTime);
            ShowNotificationInfoPanel(notiData, panelLocation);
        }
        
        public void ShowNotificationInfoPanel(NotificationData notificationData, InfoPanelModel.PanelLocation panelLocation = InfoPanelModel.PanelLocation.Preferred)
        {
            var model = new NotificationInfoPanelModel(panelLocation, notificationData);
            ShowInfoPanel(model);
        }

        #endregion

        /// <summary>
        /// Searches only the container at the model's current location. No matching view makes this
        /// a no-op, while two views sharing the model make SingleOrDefault throw.
        /// </summary>
        public void RemoveInfoPanel(InfoPanelModel model)
        {
            var view = infoPanelsContainers[model.CurrentPanelLocation].GetInfoPanelsView().SingleOrDefault(view => view.Model == model);
            if (view == null)
                return;
            infoPanelsContainers[model.CurrentPanelLocation].RemoveInfoPanel(view);
        }

        /// <summary>
        /// Single throws unless exactly one view of type T in that container holds this model.
        /// </summary>
        public T GetInfoPanel<T>(InfoPanelModel model) where T : InfoPanelView
        {
            return infoPanelsContainers[model.CurrentPanelLocation].GetInfoPanelsView().OfType<T>().Single(view => view.Model == model);
        }

        public void ElevateInfoPanel(InfoPanelModel.PanelLocation location)
        {
            infoPanelsContainers[location].ElevateContainer();
        }

        public void CancelInfoPanelElevation(InfoPanelModel.PanelLocation location)
        {
            infoPanelsContainers[location].CancelContainerElevation();
        }

        /// <summary>
        /// Highlights the container at highlightedLocation and clears all others, so at most one is
        /// highlighted; a location not in the map clears them all.
        /// </summary>
        public void HighlightPotentialDropLocation(InfoPanelModel.PanelLocation highlightedLocation)
        {
            infoPanelsContainers.ForEach(container =>
            {
                if (container.Key == highlightedLocation)
                    container.Value.HighlightDropLocation();
                else
                    container.Value.ClearDropLocationHighlight();
            });
        }

        public void ClearDropLocationHighlights()
        {
            infoPanelsContainers.Values.ForEach(container => container.ClearDropLocationHighlight());
        }

        /// <summary>
        /// Takes the view out of the source container before inserting it into the target at the
        /// given screen height.
        /// </summary>
        public void MoveInfoPanel(InfoPanelModel.PanelLocation fromLocation, InfoPanelModel.PanelLocation toLocation,
            InfoPanelView panelToMove, float screenPositionY)
        {
            infoPanelsContainers[fromLocation].MoveInfoPanelOutOfContainer(panelToMove);
            infoPanelsContainers[toLocation].MoveInfoPanelToContainer(panelToMove, screenPositionY);
        }

        public void ChangePanelOrder(InfoPanelModel.PanelLocation panelLocation, InfoPanelView panelToMove,
            float screenPositionY)
        {
            infoPanelsContainers[panelLocation].ChangePanelOrder(panelToMove, screenPositionY);
        }

        public void Clear()
        {
            ClearAllPanels();
            InfoPanelModels.Clear();
        }

        [Serializable]
        public class SavedInfoPanelsController
        {
            private List<InfoPanelModel.SavedInfoPanelModel> infoPanelModels;

            private SavedInfoPanelsController()
            {
            }

            /// <summary>
            /// Saves only panels owned by the user; models whose GetSavedState returns null are
            /// dropped.
            /// </summary>
            public SavedInfoPanelsController(InfoPanelsController infoPanelsController)
            {
                infoPanelModels = infoPanelsController.InfoPanelModels
                    .Where(infoPanelModel => infoPanelModel.Ownership == InfoPanelModel.PanelOwnership.User)
                    .Select(infoPanelModel => infoPanelModel.GetSavedState()).Where(ObjectUtils.NotNull).ToList();
            }

            public void Load(InfoPanelsController infoPanelsController)
            {
                // A task panel holds no task of its own: each comes back with the next shown task, in the order the
                // tasks were shown (the tasks are loaded before the panels).
                var shownTasks = new Queue<Tasks.Task>(Game.Context.Ctx.Deps.GameControllers.TasksController.DisplayedTasks.Where(task => task.Active));
                foreach (var model in infoPanelModels)
                {
                    // Each task panel takes the next active shown task and is dropped once none
                    // are left, so three saved task panels with two active tasks restore two
                    // panels. Other saved models load themselves, and null entries yield nothing.
                    var loadedModel = model is TasksInfoPanelModel.SavedTasksInfoPanelModel tasksPanel ? (shownTasks.Count > 0 ? tasksPanel.Load(shownTasks.Dequeue()) : null) : model?.Load();
                    // Restored models pass through ShowInfoPanel, so the single-instance and
                    // overflow rules are applied again.
                    if (loadedModel != null)
                        infoPanelsController.ShowInfoPanel(loadedModel);
                }
            }
        }

        #region Scroll View

        /// <summary>
        /// Forwards the pointer scroll data to the container at that location only.
        /// </summary>
        public void Scroll(InfoPanelModel.PanelLocation infoPanelLocation, PointerEventData data)
        {
            infoPanelsContainers[infoPanelLocation].Scroll(data);
        }

        #endregion
    }
}
