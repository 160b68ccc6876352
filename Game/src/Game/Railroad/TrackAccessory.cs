/*
 * Base for accessories placed on a track at a grid point and held by a TrackAccessoryContainer,
 * which supplies their connection limit and possible directions. Each accessory keeps a validity
 * flag that CheckConfiguration refreshes. The constructor subscribes to level start; on level
 * start the accessory subscribes to interlocking changes and checks once, and Destroy removes both
 * subscriptions. Subclasses supply the configuration update, the validity test and the execution
 * order their container sorts by.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Building;
using Game.Building.Placeable;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Railroad {
    public abstract class TrackAccessory : Point, IGrabbableModelObject, IConfigTransferable, IConfigClearable, IFocusViewModel {
        public enum AccessoryType {
            RelaySensor,
            RoutingSensor,
            ArrivalSensor,
            DepartureSensor,
            StablingSensor,
            ShuntingSensor,
            ShuntingTrack,
            Platform,
            Waypoint
        };

        [System.Serializable]
        public abstract class SavedRailNetworkData<TTrackAccessory> : Point.SavedRailNetworkData<TTrackAccessory> where TTrackAccessory : TrackAccessory {
            /// <summary>
            /// The container is saved by name and restored in LinkPass1, so BelongsTo is unset
            /// between creation and linking.
            /// </summary>
            protected readonly SavedNodeReference belongsTo;

            protected SavedRailNetworkData() {}

            protected SavedRailNetworkData(TTrackAccessory trackAccessory) : base(trackAccessory) {
                belongsTo = new SavedNodeNameReference(trackAccessory.BelongsTo);
            }

            public override void LinkPass1(TTrackAccessory trackAccessory) {
                base.LinkPass1(trackAccessory);
                trackAccessory.BelongsTo = (TrackAccessoryContainer) belongsTo.GetNode();
            }
        }

        /// <seealso cref="AssignToConnection"/>
        public abstract int ExecutionOrder { get; }

        /// <summary>
        /// Needs BelongsTo to be set before it is read.
        /// </summary>
        public override EMaxConnectionsCount MaxConnectionsCount => BelongsTo.MaxConnectionsCount;
        public TrackAccessoryContainer BelongsTo { get; set; }

        private bool validConfiguration;
        /// <summary>
        /// The setter refreshes the board node only when the value actually changes.
        /// </summary>
        public bool ConfigurationIsValid {
            get => validConfiguration;
            private set {
                if (value == validConfiguration) return;
                validConfiguration = value;
                BoardNode?.Refresh();
            }
        }

        public Vector3 Position => BoardNode.Position;

        public TrackAccessory(Vector2 gridPoint) : base(gridPoint) {
          Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, ListenToChanges);
        }

        public abstract void ClearConfiguration();
        protected abstract void UpdateConfiguration();
        public abstract bool IsConfigurationValid();

        public virtual void AssignToConnection(Connection connection) { }

        /// <seealso cref="ExecutionOrder"/>
        public virtual bool IsTrainEligible(Train.Train train) => ! train.AutomationDisabled;

        /// <summary>
        /// While the game controller reports it is not loaded, validity is forced to true without
        /// running the subclass checks. A missing controller makes the comparison false, so the
        /// checks run.
        /// </summary>
        public void CheckConfiguration() {
          if(Ctx.Deps.GameController?.Loaded == false) {
            ConfigurationIsValid = true;
            return;
          }

          UpdateConfiguration();
          ConfigurationIsValid = IsConfigurationValid();
        }

        public void ListenToChanges(object[] args = null) {
          Ctx.Deps.EventManager.InterlockingChanged += CheckConfiguration;
          CheckConfiguration();
        }

        public virtual void PasteConfig(ISavedNodeState savedState) {}

        protected void OnConfigurationPasted() {
          Ctx.Deps.PlaceableController.GetPlaceablesOfType<TrackAccessoryConfigurationPlaceable>()
            .SingleOrDefault(placeable => placeable.TrackAccessory == this)?
            .OnConfigurationPasted();
        }

        /// <seealso cref="SavedNodeState.buildingType"/>
        public virtual bool IsConfigTransferable(ISavedNodeState savedState) => false;

        public virtual IEnumerable<IConfigTransferable> NeighboursForConfigPaste() => null;

        public override void Destroy() {
            base.Destroy();
            Ctx.Deps.EventManager.InterlockingChanged -= CheckConfiguration;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, ListenToChanges);
        }

        /// <summary>
        /// Trains reach accessories through their container's automation triggers rather than by
        /// entering them.
        /// </summary>
        public override void AfterTrainEntered(Train.Train train) {
            throw new System.NotImplementedException("Should be never entered");
        }

        public override IEnumerable<GridDirection> PossibleTrackDirections() {
          // Directions come entirely from the holding container.
          foreach (var possibleTrackDirection in BelongsTo.PossibleTrackDirections()) {
            yield return possibleTrackDirection;
          }
        }
    }
}
