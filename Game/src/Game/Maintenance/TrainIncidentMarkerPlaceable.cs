using System;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Train;
using UnityEngine;

namespace Game.Maintenance
{
    public class TrainIncidentMarkerPlaceable : IncidentMarkerPlaceable
    {
        private readonly Train.Train train;

        /// <summary>
        /// The marker is removed once the train is disposed or no longer broken down.
        /// </summary>
        public override bool HasToBeDestroyed => train.Disposed || !train.IsBrokenDown;
        public override string Tooltip => "Train breakdown";

        public override bool ShiftBorderOffElement => true;

        /// <summary>
        /// The marker sits at the broken-down train's anchor, or at the origin when there is none.
        /// </summary>
        public override Vector3 PlacingPosition => Anchor ?? Vector3.zero;

        public override Vector3? Anchor
        {
            get
            {
                var boardTrain = train.BoardTrain;
                if (boardTrain != null)
                {
                    // Follow the engine — first vehicle of the board train.
                    if (boardTrain.boardVehicles.Count > 0 && boardTrain.boardVehicles[0] != null)
                    {
                        return boardTrain.boardVehicles[0].transform.position;
                    }

                    // Zero-vehicle window: fall back to the head-derived label anchor.
                    if (train.Head != null)
                    {
                        var labelPosition = train.Head.TrainLabelPosition(train);
                        // A zero label position is taken as having no label, and the code falls
                        // through to the head node.
                        if (!labelPosition.Equals(Vector3.zero))
                        {
                            return labelPosition;
                        }
                    }
                }

                // Null when the train has neither a board train position nor a head node on the
                // board; PlacingPosition then uses the origin.
                return train.Head?.BoardNode != null ? train.Head.BoardNode.Position : (Vector3?)null;
            }
        }

        /// <summary>The broken-down train this marker signals.</summary>
        public Train.Train Train => train;

        public TrainIncidentMarkerPlaceable(string uuid, Train.Train train) : base(uuid)
        {
            this.train = train;
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedTrainIncidentMarkerPlaceable(this);
        }

        /// <summary>
        /// Saved form of the train breakdown marker. Stores only the train reference — the marker position is
        /// derived from the train on load, so no node identity needs to be saved.
        /// </summary>
        [Serializable]
        public class SavedTrainIncidentMarkerPlaceable : AddressablePlaceable.SavedAddressablePlaceable
        {
            private Train.Train.SavedTrainReference train;

            private SavedTrainIncidentMarkerPlaceable()
            {
            }

            public SavedTrainIncidentMarkerPlaceable(TrainIncidentMarkerPlaceable trainIncidentMarkerPlaceable)
                : base(trainIncidentMarkerPlaceable)
            {
                train = new Train.Train.SavedTrainReference(trainIncidentMarkerPlaceable.Train);
            }

            public override IPlaceable Load()
            {
                // Returns null when the train cannot be loaded, is disposed, or is no longer
                // broken down, so no marker is restored for a breakdown that has already ended.
                var loadedTrain = train.Load();
                if (loadedTrain == null || loadedTrain.Disposed || !loadedTrain.IsBrokenDown)
                {
                    return null;
                }

                return new TrainIncidentMarkerPlaceable(uuid, loadedTrain);
            }
        }
    }
}
