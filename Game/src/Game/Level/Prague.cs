/*
 * Prague level whose script, on a fresh start, activates the whole game board, spawns three free
 * locomotives at named station tracks and records their reporting numbers. Three event handlers
 * then react to the player. Showing a free locomotive's details, or turning a train back from one,
 * raises dialogUp, and leaving routing clears it. The first two handlers each act once and then
 * unsubscribe. Save and Load carry dialogUp and the numbers through a PragueState.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;

namespace Game.Level {
    public class Prague : Level {
        public Prague() {
            LevelScript = new PragueScript();
        }

        public class PragueScript : LevelScript {
            private bool dialogUp = false;

            /// <summary>
            /// Reporting numbers of the locomotives spawned in Start; trains are matched against
            /// them by number. The field is readonly, so Load refills this set instead of replacing
            /// it.
            /// </summary>
            private readonly HashSet<string> freeLocomotiveNumbers = new();

            protected override void Start() {
                // Start runs from Run but not from RunAfterLoad, so the spawning and event hookups
                // here happen only on a fresh start.
                Ctx.Deps.GameBoard.ActivateAll();

                //Spawn free locomotives
                freeLocomotiveNumbers.Clear();
                // Each spawn needs the named station to exist and to have a track at the index
                // used (4, 4 and 3). The returned train's reporting number is what the later
                // checks match on.
                freeLocomotiveNumbers.Add(Ctx.Deps.GameControllers.TrainSpawnController
                                             .SpawnFreeLocomotive(
                                                  Ctx.Deps.StationRepository.GetStationByName("Liben").Tracks[4],
                                                  RailroadDirection.West)
                                             .ReportingNumber);
                freeLocomotiveNumbers.Add(Ctx.Deps.GameControllers.TrainSpawnController
                                             .SpawnFreeLocomotive(
                                                  Ctx.Deps.StationRepository.GetStationByName("Wilson Station")
                                                     .Tracks[4],
                                                  RailroadDirection.East).ReportingNumber);
                freeLocomotiveNumbers.Add(Ctx.Deps.GameControllers.TrainSpawnController
                                             .SpawnFreeLocomotive(
                                                  Ctx.Deps.StationRepository.GetStationByName("Vrsovice").Tracks[3],
                                                  RailroadDirection.East).ReportingNumber);

                Ctx.Deps.EventManager.TrainDetailsShown += TrainInfoShown;
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.RoutingExited, RightClicked, true);
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDirectionChanged,
                                                     TrainDirectionChanged, true);
            }

            /// <summary>
            /// One-shot handler: the first time details are shown for a free locomotive, it raises
            /// dialogUp and unsubscribes itself. Null trains and other trains are ignored, and the
            /// handler stays subscribed.
            /// </summary>
            private void TrainInfoShown(Train.Train train) {
                if (train == null) {
                    return;
                }

                if (!freeLocomotiveNumbers.Contains(train.ReportingNumber)) {
                    return;
                }

                dialogUp = true;
                Ctx.Deps.EventManager.TrainDetailsShown -= TrainInfoShown;
            }

            /// <summary>
            /// Stays registered, so every RoutingExited event while the flag is up resets it.
            /// </summary>
            private void RightClicked(object[] attributes) {
                if (dialogUp) {
                    dialogUp = false;
                }
            }

            /// <summary>
            /// Runs for each direction change until one passes every check below. It then reverses
            /// that train and unregisters itself, so it acts at most once.
            /// </summary>
            private void TrainDirectionChanged(object[] attributes) {
                // Expects the changed Train as the first attribute and at least one vehicle, since
                // First throws on an empty sequence.
                Train.Train train = (Train.Train)attributes[0];
                if (train.Vehicles.First().HasControlPost) {
                    return;
                }

                if (train.Head is not Track head) {
                    return;
                }

                // Takes the endpoint ahead of the train: EndPoints[1] when heading East,
                // EndPoints[0] for any other direction. The handler continues only if that
                // endpoint is a Semaphore.
                if ((train.BoardTrain.Direction == RailroadDirection.East
                        ? head.EndPoints[1]
                        : head.EndPoints[0]) is not Semaphore semaphore) {
                    return;
                }

                // Looks among the Track destinations reachable from that semaphore for one holding
                // a train with a free-locomotive number. If a free locomotive sits on such a
                // track, that track is returned and the code goes on to reverse the train; null
                // ends the handler.
                if (Ctx.Deps.Interlocking.GetPossibleDestinations(semaphore, true, false).OfType<Track>()
                       .FirstOrDefault(
                            (Track track) => { return track.Trains.Any(tr => freeLocomotiveNumbers.Contains(tr.ReportingNumber)); }) == null) {
                    return;
                }

                dialogUp = true;
                train.ReverseAsap();
                Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDirectionChanged,
                                                    TrainDirectionChanged);
            }

            /// <summary>
            /// Saves a new set with the same numbers, so later changes to the live set do not alter
            /// the saved state.
            /// </summary>
            public override LevelState Save() {
                return new PragueState(dialogUp, new HashSet<string>(freeLocomotiveNumbers));
            }

            public override void Load(LevelState state) {
                // The state must be the PragueState produced by Save; any other type makes this
                // cast throw.
                PragueState pragueState = (PragueState)state;

                dialogUp = pragueState.dialogUp;

                // Cleared first, then refilled with each saved number, because the readonly field
                // keeps the same set instance.
                freeLocomotiveNumbers.Clear();
                pragueState.freeLocomotivesNumbers.ForEach(freeLocomotiveNumber => {
                    freeLocomotiveNumbers.Add(freeLocomotiveNumber);
                });
            }

            public class PragueState : LevelState {
                public readonly bool dialogUp;
                public readonly HashSet<string> freeLocomotivesNumbers;

                public PragueState(bool dialogUp, HashSet<string> freeLocomotivesNumbers) {
                    this.dialogUp = dialogUp;
                    this.freeLocomotivesNumbers = freeLocomotivesNumbers;
                }
            }
        }
    }
}
