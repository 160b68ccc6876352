/*
 * A zero-length track accessory that links a sensor to the automatic semaphores it works with. The
 * semaphore array is set in two ways. Explicitly configured sensors get it through the Semaphore
 * setter, config paste or saved data. Subclasses reporting AreSignalsImplicit derive it in
 * AssignSignals from the semaphores at either end of the owning connection. Every real change to
 * the array runs CheckConfiguration. UpdateConfiguration derives TowardsPoint, the point a train
 * must head towards to be eligible. Signal checks, path creation and destination lookup consider
 * only semaphores of Auto type, and the nested saved data keeps semaphores as name references that
 * LinkPass1 turns back into nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Sensor;
using Game.Context;
using Game.Train;
using UnityEngine;
using Utils;
using Object = System.Object;

namespace Game.Railroad.Sensor {
    public abstract class AutoSignalSensor : TrackAccessory {
        Semaphore[] semaphores;

        /// <summary>
        /// Single-semaphore view of the array: null for a null or empty array, the only element for
        /// a length of 1, and an InvalidOperationException for more. The setter always stores a
        /// one-element array, so assigning null stores [null], then refreshes the board node if one
        /// exists.
        /// </summary>
        public Semaphore Semaphore {
            get {
                switch(semaphores?.Length) {
                    case null: return null;
                    case 0: return null;
                    case 1: return semaphores[0];
                    default: throw new InvalidOperationException($"more than 1 semaphore set {semaphores.Length}");
                }
            }
            set {
                Semaphores = new[] {value};
                BoardAutoSignalSensor?.Refresh();
            }
        }

        public Semaphore[] Semaphores {
            get { return semaphores; }
            set {
                // SequenceEqual compares element by element in order. An equal array returns early
                // without running CheckConfiguration, and a null current array always falls
                // through.
                if(semaphores?.SequenceEqual(value) == true) {
                    return;
                }

                semaphores = value;
                SemaphoresChanged();
            }
        }

        void SemaphoresChanged() { CheckConfiguration(); }

        public Point TowardsPoint { get; protected set; }

        public BoardAutoSignalSensor BoardAutoSignalSensor => (BoardAutoSignalSensor)BoardNode;

        public override float Length => 0f;

        protected AutoSignalSensor(Vector2 gridPoint) : base(gridPoint) {}

        protected override void UpdateConfiguration() {
            // With no semaphores, or no owning connection, TowardsPoint keeps its previous value.
            if(Semaphores == null) {
                return;
            }

            if(BelongsTo?.Connection == null) {
                return;
            }

            // Only a single semaphore gives a direction. The walk from endpoint 0 is tried first;
            // if it finds nothing, the walk from endpoint 1 is tried. If neither finds the
            // semaphore, TowardsPoint becomes null.
            TowardsPoint = Semaphores?.Length != 1 ? null :
                               TowardsPointOnDeterministicPath(BelongsTo.Connection,
                                                               BelongsTo.Connection.EndPoints[0]) ??
                               TowardsPointOnDeterministicPath(BelongsTo.Connection, BelongsTo.Connection.EndPoints[1]);
        }

        /// <summary>
        /// Walks outward from initialEndpoint through points that have exactly two connections
        /// until it reaches the semaphore, and returns initialEndpoint if the semaphore acts from
        /// the connection it was reached along. Example: connection C has ends A and B, A joins C
        /// and D, and D's far end is semaphore S acting from D. The call (C, A) moves on to (D, A,
        /// S), finds S and returns A. It returns null at a junction or dead end, when a point has
        /// no opposite point, or when the walk arrives back at initialEndpoint around a loop.
        /// </summary>
        Point TowardsPointOnDeterministicPath(
            Connection connection, Point initialEndpoint, Point iterationEndPoint = null) {
            if(initialEndpoint == iterationEndPoint) {
                return null;
            }

            if(iterationEndPoint == null) {
                iterationEndPoint = initialEndpoint;
            }

            if(iterationEndPoint == Semaphore) {
                if(Semaphore.ActingFrom != connection) {
                    return null;
                }

                return initialEndpoint;
            }

            if(iterationEndPoint.Connections.Count != 2) {
                return null;
            }

            Connection nextConnection =
                iterationEndPoint.Connections[0] == connection ? iterationEndPoint.Connections[1] :
                    iterationEndPoint.Connections[0];

            Point nextEndPoint = nextConnection?.OppositePoint(iterationEndPoint);
            if(nextEndPoint == null) {
                return null;
            }

            return TowardsPointOnDeterministicPath(nextConnection, initialEndpoint, nextEndPoint);
        }

        public abstract bool AreSignalsImplicit { get; }

        public bool AreSignalsOk() {
            if(Semaphores == null) {
                return false;
            }

            // Destroyed semaphores are nulled in place in the stored array, not through the
            // setter, so no reconfiguration runs. Only the first two slots are checked and tested
            // for Auto type.
            if(Semaphores.Length > 0 && Semaphores[0] != null && Semaphores[0].Destroyed) {
                Semaphores[0] = null;
            }

            if(Semaphores.Length > 1 && Semaphores[1] != null && Semaphores[1].Destroyed) {
                Semaphores[1] = null;
            }

            if(Semaphores.Length > 0) {
                if(Semaphores[0]?.Type == Semaphore.SemaphoreType.Auto) {
                    return true;
                }
            }

            if(Semaphores.Length > 1) {
                if(Semaphores[1]?.Type == Semaphore.SemaphoreType.Auto) {
                    return true;
                }
            }

            return false;
        }

        public override void AssignToConnection(Connection connection) {
            base.AssignToConnection(connection);
            AssignSignals();
        }

        /// <summary>
        /// Collects zero, one or two semaphores at the ends of the owning connection that act from
        /// it. CheckConfiguration is called again because the setter returns early when the array
        /// is unchanged.
        /// </summary>
        public void AssignSignals() {
            if(!AreSignalsImplicit) {
                return;
            }

            var connection = BelongsTo.Connection;
            var signals = new List<Semaphore>();
            if(connection.EndPoints[0] is Semaphore sem1 && sem1.ActingFrom == connection) {
                signals.Add(sem1);
            }

            if(connection.EndPoints[1] is Semaphore sem2 && sem2.ActingFrom == connection) {
                signals.Add(sem2);
            }

            Semaphores = signals.ToArray();
            CheckConfiguration();
        }

        public override bool IsTrainEligible(Train.Train train) {
            // A null TowardsPoint means there is no single semaphore or no deterministic path, and
            // then trains heading either way pass this check.
            return base.IsTrainEligible(train) && (TowardsPoint == null || train.HeadsTowards == TowardsPoint);
        }

        /// <summary>
        /// Paste only applies to explicitly configured sensors that are not on an AutoBlock. A
        /// saved state of another type, or an unresolved reference, sets Semaphore to null, which
        /// stores [null].
        /// </summary>
        public override void PasteConfig(ISavedNodeState savedState) {
            if(AreSignalsImplicit) {
                return;
            }

            if(BelongsTo?.Connection is AutoBlock) {
                return;
            }

            Semaphore = (savedState as SavedAutoSignalSensorState)?.Semaphore?.GetNode() as Semaphore;
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState) {
            return savedState is SavedAutoSignalSensorState;
        }

        public override IEnumerable<IConfigTransferable> NeighboursForConfigPaste() { return null; }

        /// <summary>
        /// Returns the first Auto semaphore from which the routing controller can build a path to
        /// pathTo, or null if none can. Unlike GetPossibleDestinations, it expects Semaphores to be
        /// non-null.
        /// </summary>
        protected Semaphore CreatePathFromOneOfSemaphores(Connection pathTo) {
            foreach(Semaphore semaphore in Semaphores) {
                if(semaphore?.Type == Semaphore.SemaphoreType.Auto &&
                   Ctx.Deps.RoutingController.CreatePath(semaphore, pathTo, false, false) != null) {
                    return semaphore;
                }
            }

            return null;
        }

        /// <summary>
        /// Destinations from all Auto semaphores are concatenated; duplicates between semaphores
        /// are kept.
        /// </summary>
        public List<Connection> GetPossibleDestinations() {
            List<Connection> destinations = new List<Connection>();
            foreach(var semaphore in Semaphores ?? Array.Empty<Semaphore>()) {
                if(semaphore?.Type == Semaphore.SemaphoreType.Auto) {
                    destinations.AddRange(Ctx.Deps.Interlocking.GetPossibleDestinations(semaphore, false, true, true));
                }
            }
            return destinations;
        }

        [System.Serializable]
        public abstract class SavedRailNetworkData<TTrackAccessory> : TrackAccessory.SavedRailNetworkData<TTrackAccessory>
            where TTrackAccessory : AutoSignalSensor {
            protected readonly SavedNodeNameReference[] semaphores;

            protected SavedRailNetworkData() { }

            protected SavedRailNetworkData(TTrackAccessory autoSignalSensor) : base(autoSignalSensor) {
                // A null semaphore array is saved as null, and LinkPass1 then restores null.
                semaphores = autoSignalSensor.semaphores?.Select(s => new SavedNodeNameReference(s)).ToArray();
            }

            public override void LinkPass1(TTrackAccessory autoSignalSensor) {
                base.LinkPass1(autoSignalSensor);

                var asAutoSignalSensor = (AutoSignalSensor)autoSignalSensor;
                // Assigning through the Semaphores property runs the equality check and
                // CheckConfiguration, just like a live change.
                asAutoSignalSensor.Semaphores = semaphores?.Select(r => (Semaphore)r.GetNode()).ToArray();
            }
        }
    }
}
