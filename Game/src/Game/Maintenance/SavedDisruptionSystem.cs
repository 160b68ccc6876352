/*
 * Converts the live disruption state of a DisruptionsController into serializable records, and
 * rebuilds that state from them on load. The capturing constructor takes the director state,
 * sensor outages, weather area incidents and delay holds. Each Capture method skips null or
 * unidentified entries and returns null instead of an empty list. Load clears the controller,
 * seeds the director from the current level, overwrites it with the saved director state, and then
 * restores outages, area incidents and holds in that order. Restored entries whose nodes or trains
 * no longer resolve are dropped with a log line. Entries that ran out while the game was closed
 * are registered and then ended or released through a command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud.InGame.InfoPanel;
using Game.Maintenance.Incidents;
using Game.Railroad;
using Game.Train;
using Multiplayer.Commands.Game;
using UnityEngine;

namespace Game.Maintenance
{
    /// <summary>
    /// Snapshot of the disruption state carried in a save file.
    /// Captures <see cref="DisruptionDirector.DirectorState"/> plus active sensor outages, weather area incidents
    /// and in-network delay holds.
    /// </summary>
    [Serializable]
    public class SavedDisruptionSystem
    {
        /// <summary>The disruption director's save state.</summary>
        public DisruptionDirector.DirectorState DirectorState;

        /// <summary>Active sensor outages, keyed and keeping each affected sensor's frozen value.</summary>
        public List<SavedSensorOutage> SensorOutages;

        /// <summary>Active weather area incidents, keeping their pinned epicenter and selection seed.</summary>
        public List<SavedAreaIncident> AreaIncidents;

        /// <summary>Active in-network delay holds, keyed by the held train's <c>uuid</c>.</summary>
        public List<SavedDelayHold> DelayHolds;

        /// <summary>
        /// Leaves the director state and every list null; each Restore method treats a null list as
        /// nothing to restore.
        /// </summary>
        private SavedDisruptionSystem()
        {
        }

        public SavedDisruptionSystem(IDisruptionSystem disruptionSystem)
        {
            // If the system is not a DisruptionsController, controller is null, so DirectorState
            // and all three lists end up null.
            var controller = disruptionSystem as DisruptionsController;
            DirectorState = controller?.GetDirectorState();
            SensorOutages = CaptureSensorOutages(controller);
            AreaIncidents = CaptureAreaIncidents(controller);
            DelayHolds = CaptureDelayHolds(controller);
        }

        private static List<SavedSensorOutage> CaptureSensorOutages(DisruptionsController controller)
        {
            var live = controller?.ActiveSensorOutages;
            // An empty live list is stored as null rather than as an empty list, and restore
            // treats both the same way.
            if (live == null || live.Count == 0)
            {
                return null;
            }

            var saved = new List<SavedSensorOutage>(live.Count);
            for (int i = 0; i < live.Count; i++)
            {
                var outage = live[i];
                // Outages with no Id are skipped here, and RestoreSensorOutages skips them too.
                if (outage == null || string.IsNullOrEmpty(outage.Id))
                {
                    continue;
                }
                
                // Node keys are turned into name references, so on load they can be resolved back
                // to nodes through GetNode; null keys are left out.
                var sensorValues = new Dictionary<SavedNodeNameReference, bool>();
                if (outage.SensorSnapshots != null)
                {
                    foreach (var pair in outage.SensorSnapshots)
                    {
                        if (pair.Key != null)
                        {
                            sensorValues[new SavedNodeNameReference(pair.Key)] = pair.Value;
                        }
                    }
                }
                saved.Add(new SavedSensorOutage
                {
                    Id = outage.Id,
                    ExpiresAt = outage.ExpiresAt,
                    SensorSnapshots = sensorValues
                });
            }

            // If every entry was skipped, null is returned, so a capture never writes an empty
            // list.
            return saved.Count > 0 ? saved : null;
        }
        
        private static List<SavedAreaIncident> CaptureAreaIncidents(DisruptionsController controller)
        {
            var live = controller?.ActiveAreaIncidents;
            if (live == null || live.Count == 0)
            {
                return null;
            }

            var saved = new List<SavedAreaIncident>(live.Count);
            for (int i = 0; i < live.Count; i++)
            {
                var incident = live[i];
                if (incident == null || string.IsNullOrEmpty(incident.Id))
                {
                    continue;
                }

                // HasEpicenter is always set true here. A record only reaches the seed-based
                // branch of RestoreAreaIncidents if its HasEpicenter is false.
                var record = new SavedAreaIncident
                {
                    Id = incident.Id,
                    Seed = incident.Seed,
                    Mode = incident.Mode,
                    SpeedFactor = incident.SpeedFactor,
                    BreakdownMultiplier = incident.BreakdownMultiplier,
                    ExpiresAt = incident.ExpiresAt,
                    HasEpicenter = true,
                    EpicenterWorldX = incident.EpicenterWorld.x,
                    EpicenterWorldY = incident.EpicenterWorld.y
                };

                // The panel is still on screen: keep where it sits.
                var panel = incident.ActivePanel;
                if (panel is { Destroyed: false })
                {
                    record.PanelLocation = panel.CurrentPanelLocation;
                    // PositionOnBoard is nullable, but the three floats cannot be.
                    // HasPanelBoardPosition records whether they hold a real position; otherwise
                    // they stay zero.
                    if (panel.PositionOnBoard is { } position)
                    {
                        record.HasPanelBoardPosition = true;
                        record.PanelBoardX = position.x;
                        record.PanelBoardY = position.y;
                        record.PanelBoardZ = position.z;
                    }
                }

                saved.Add(record);
            }

            return saved.Count > 0 ? saved : null;
        }

        private static List<SavedDelayHold> CaptureDelayHolds(DisruptionsController controller)
        {
            // If the controller has no InNetworkDelayModule, module is null and no holds are
            // saved.
            var module = controller?.GetIncidentModule<InNetworkDelayModule>();
            var live = module?.ActiveHolds;
            if (live == null || live.Count == 0)
            {
                return null;
            }

            var saved = new List<SavedDelayHold>(live.Count);
            for (int i = 0; i < live.Count; i++)
            {
                var hold = live[i];
                // Holds are keyed by Uuid and looked up again on load, so holds on null or
                // disposed trains are not saved.
                if (hold?.Train == null || hold.Train.Disposed)
                {
                    continue;
                }

                saved.Add(new SavedDelayHold
                {
                    TrainUuid = hold.Train.Uuid,
                    ReleaseAt = hold.ReleaseAt,
                    AppliedAtGameTime = hold.AppliedAtGameTime
                });
            }

            return saved.Count > 0 ? saved : null;
        }

        public void Load(DisruptionsController disruptionsController)
        {
            // Start from an empty system.
            disruptionsController.ClearAll();

            // Seed the director at the level's own difficulty and disruption frequency; skipped when no level is loaded.
            var levelController = Ctx.Deps.LevelController;
            var currentLevel = levelController?.CurrentLevel;
            if (currentLevel?.LevelDefinition != null)
            {
                // The null-forgiving operator holds here, because currentLevel can only be
                // non-null when levelController is non-null.
                var startSettings = levelController!.StartSettings;
                int mapDifficulty = currentLevel.LevelDefinition.Difficulty;
                disruptionsController.InitializeDirector(mapDifficulty, startSettings.DisruptionFrequency);
            }

            // Restored afterwards, so the saved state wins over the InitializeDirector seed.
            disruptionsController.RestoreDirectorState(DirectorState);

            // Each step reads the game time on its own. Expired entries are still registered
            // before their end or release command is sent.
            RestoreSensorOutages(disruptionsController);
            RestoreAreaIncidents(disruptionsController);
            RestoreDelayHolds(disruptionsController);
        }

        private void RestoreSensorOutages(DisruptionsController disruptionsController)
        {
            if (SensorOutages == null || SensorOutages.Count == 0)
            {
                return;
            }

            // With no time controller, time reads as zero. Only entries with ExpiresAt at or below
            // zero then count as ended; all others are restored as running.
            var currentTime = Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;

            for (int i = 0; i < SensorOutages.Count; i++)
            {
                var savedOutage = SensorOutages[i];
                if (savedOutage == null || string.IsNullOrEmpty(savedOutage.Id))
                {
                    continue;
                }

                var sensorValues = new Dictionary<Node, bool>();

                if (savedOutage.SensorSnapshots != null)
                {
                    foreach (var pair in savedOutage.SensorSnapshots)
                    {
                        // GetNode gives null when the saved name no longer matches a node, so that
                        // sensor is skipped.
                        var node = pair.Key?.GetNode();
                        if (node == null)
                        {
                            Debug.Log($"SavedDisruptionSystem: sensor '{pair.Key?.NameReference}' of outage '{savedOutage.Id}' no longer resolves, skipping it");
                            continue;
                        }
                        
                        // If two saved references resolve to the same node, the value read later
                        // overwrites the earlier one.
                        sensorValues[node] = pair.Value;
                    }
                }

                // An outage none of whose sensors still resolve is dropped.
                if (sensorValues.Count == 0)
                {
                    Debug.Log($"SavedDisruptionSystem: outage '{savedOutage.Id}' has no resolvable sensors, dropping it");
                    continue;
                }

                var active = new ActiveSensorOutage
                {
                    Id = savedOutage.Id,
                    SensorSnapshots = sensorValues,
                    ExpiresAt = savedOutage.ExpiresAt
                };

                // The outage is registered before the expiry check. The end command for an expired
                // outage is then sent for an Id the controller already holds.
                disruptionsController.RegisterSensorOutage(active);

                // Equal times count as ended. For example, ExpiresAt 02:00 with current time 02:00
                // sends the end command and shows no panel.
                if (savedOutage.ExpiresAt <= currentTime)
                {
                    // It ended while the game was closed:
                    Ctx.Deps.CommandController.SendCommand(new ElectricalOutageEndCommand { IncidentId = savedOutage.Id });
                    continue;
                }

                // The focus is the union of the board bounds of every resolved sensor. Sensors
                // with no BoardNode still join the affected list but add no bounds, and if none
                // has one the panel gets null.
                Bounds? epicenterBounds = null;
                var affectedList = new List<Node>(sensorValues.Count);

                foreach (var node in sensorValues.Keys)
                {
                    affectedList.Add(node);
                    var board = node.BoardNode;
                    if (board == null) continue;

                    var bounds = board.GetBounds();
                    if (!epicenterBounds.HasValue)
                    {
                        epicenterBounds = bounds;
                    }
                    else
                    {
                        // Bounds is a struct, so calling Encapsulate on epicenterBounds.Value
                        // would change a temporary copy. The value is copied out, merged, and
                        // written back.
                        var merged = epicenterBounds.Value;
                        merged.Encapsulate(bounds);
                        epicenterBounds = merged;
                    }
                }

                // No saved panel location or board position is passed here, because
                // SavedSensorOutage stores neither.
                active.ActivePanel = IncidentNotifier.ShowActive(
                    IncidentStrings.ElectricalTitle(),
                    IncidentStrings.ElectricalBody(),
                    active.ExpiresAt,
                    epicenterBounds,
                    affectedList);
            }
        }

        private void RestoreAreaIncidents(DisruptionsController disruptionsController)
        {
            if (AreaIncidents == null || AreaIncidents.Count == 0)
            {
                return;
            }

            var currentTime = Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;
            // Set for expired incidents too, since they are registered before their end command.
            bool registeredAny = false;

            for (int i = 0; i < AreaIncidents.Count; i++)
            {
                var saved = AreaIncidents[i];
                if (saved == null || string.IsNullOrEmpty(saved.Id))
                {
                    continue;
                }

                // The affected set is re-derived, never read off the save: from the pinned epicenter when there
                // is one, otherwise from the selection seed.
                Vector2 epicenterWorld;
                HashSet<Node> affectedSet;
                Node epicenterNode = null;

                if (saved.HasEpicenter)
                {
                    epicenterWorld = new Vector2(saved.EpicenterWorldX, saved.EpicenterWorldY);
                    // With a pinned epicenter, the affected set comes from the world position
                    // alone. An empty result means the network no longer has eligible nodes there.
                    affectedSet = WeatherIncidentModule.ResolveAffectedSet(epicenterWorld);
                    if (affectedSet.Count == 0)
                    {
                        Debug.Log($"SavedDisruptionSystem: area incident '{saved.Id}' has no eligible nodes near its pinned epicenter (network changed), dropping it");
                        continue;
                    }
                }
                else
                {
                    // No pinned epicenter: the seed selects the area again.
                    var selection = WeatherIncidentModule.SelectArea(saved.Seed);
                    // The same seed is run through SelectArea again. A null selection drops the
                    // incident.
                    if (selection == null)
                    {
                        Debug.Log($"SavedDisruptionSystem: area incident '{saved.Id}' no longer selects an area (network changed), dropping it");
                        continue;
                    }

                    // Only this branch sets epicenterNode. Pinned records leave it null, so their
                    // focus comes from FocusFromEpicenter.
                    epicenterWorld = AreaSelector.WorldPosition(selection.Epicenter);
                    affectedSet = WeatherIncidentModule.BuildAffectedSet(selection);
                    epicenterNode = selection.Epicenter;
                }

                var active = new ActiveAreaIncident
                {
                    Id = saved.Id,
                    Seed = saved.Seed,
                    Mode = saved.Mode,
                    EpicenterWorld = epicenterWorld,
                    AffectedSet = affectedSet,
                    SpeedFactor = saved.SpeedFactor,
                    BreakdownMultiplier = saved.BreakdownMultiplier,
                    ExpiresAt = saved.ExpiresAt
                };

                // Registered before the early-end branch below, so an incident that ended while the game was
                // closed is still known when its end command runs.
                disruptionsController.RegisterAreaIncident(active);
                registeredAny = true;
                
                // Area incidents end through IncidentEndCommand, whereas sensor outages use
                // ElectricalOutageEndCommand.
                if (saved.ExpiresAt <= currentTime)
                {
                    Ctx.Deps.CommandController.SendCommand(new IncidentEndCommand { IncidentId = saved.Id });
                    continue;
                }

                // The epicenter node's own bounds are preferred. Otherwise the focus is the
                // affected node nearest the epicenter, which may be null.
                Bounds? focusBounds = epicenterNode?.BoardNode != null
                    ? epicenterNode.BoardNode.GetBounds()
                    : FocusFromEpicenter(epicenterWorld, affectedSet);

                // Only WeatherMode.Critical picks the severe-weather strings; every other mode
                // gets the bad-weather strings.
                bool critical = saved.Mode == WeatherMode.Critical;

                // The panel reopens at its saved location and board position. If no panel was live
                // at save time, PanelLocation keeps its default value and the position is null.
                active.ActivePanel = IncidentNotifier.ShowActive(
                    critical ? IncidentStrings.SevereWeatherTitle() : IncidentStrings.BadWeatherTitle(),
                    critical ? IncidentStrings.SevereWeatherBody() : IncidentStrings.BadWeatherBody(),
                    active.ExpiresAt,
                    focusBounds,
                    active.AffectedSet,
                    saved.PanelLocation,
                    saved.HasPanelBoardPosition
                        ? new Vector3(saved.PanelBoardX, saved.PanelBoardY, saved.PanelBoardZ)
                        : (Vector3?)null);
            }

            // The overlay is refreshed once after the loop, and only if at least one incident was
            // registered.
            if (registeredAny)
            {
                Ctx.Deps.MaintenanceOverlayController?.RefreshOverlay();
            }
        }

        /// <summary>
        /// Focus when no epicenter node is known: the bounds of the affected node nearest the epicenter.
        /// </summary>
        private static Bounds? FocusFromEpicenter(Vector2 epicenterWorld, HashSet<Node> affectedSet)
        {
            Node focus = null;
            // Squared distance keeps the same ordering as distance without a square root. Because
            // the test is a strict less-than, the first node met at the smallest distance wins a
            // tie.
            float best = float.MaxValue;
            foreach (var node in affectedSet)
            {
                // Nodes with no BoardNode cannot supply bounds, so they are never chosen. If all
                // lack one, the method returns null.
                if (node?.BoardNode == null)
                {
                    continue;
                }

                float d = (AreaSelector.WorldPosition(node) - epicenterWorld).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    focus = node;
                }
            }
            
            return focus?.BoardNode != null ? focus.BoardNode.GetBounds() : (Bounds?)null;
        }

        private void RestoreDelayHolds(DisruptionsController disruptionsController)
        {
            if (DelayHolds == null || DelayHolds.Count == 0)
            {
                return;
            }

            var module = disruptionsController.GetIncidentModule<InNetworkDelayModule>();
            // Without the delay module, every saved hold is dropped without a log line.
            if (module == null)
            {
                return;
            }

            var currentTime = Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;

            for (int i = 0; i < DelayHolds.Count; i++)
            {
                var saved = DelayHolds[i];
                if (saved == null || string.IsNullOrEmpty(saved.TrainUuid))
                {
                    continue;
                }

                // The train is found again by the Uuid written in CaptureDelayHolds.
                var train = Ctx.Deps.TrainRepository.GetTrainByUuid(saved.TrainUuid);
                if (train == null || train.Disposed)
                {
                    Debug.Log($"SavedDisruptionSystem: delay-hold train '{saved.TrainUuid}' no longer resolves, dropping the hold");
                    continue;
                }

                // The copy is taken before the Add so the event receives the old set. If Incident
                // was already present, Add returns false and no event fires.
                var previousStopReasons = train.StopReasons.ToHashSet();
                if (train.StopReasons.Add(StopReason.Incident))
                {
                    Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(train, previousStopReasons, false);
                }

                // Hold state and panel are restored even for an expired hold, so the release
                // command below acts on a train that is held again.
                train.IncidentReleaseAt = saved.ReleaseAt;
                module.RestoreHold(train, saved.ReleaseAt, saved.AppliedAtGameTime);
                module.ShowDelayPanel(train, saved.ReleaseAt);

                // The hold ran out while the game was closed: release it now.
                if (saved.ReleaseAt <= currentTime)
                {
                    // The delay runs from when the hold was applied to now. For example, applied
                    // at 01:00 and now 01:30 gives 30 minutes.
                    var incidentGameDelay = currentTime - saved.AppliedAtGameTime;
                    // A negative delay, for example current time zero from the fallback with an
                    // applied time of 01:00, is clamped to zero.
                    if (incidentGameDelay < TimeSpan.Zero)
                    {
                        incidentGameDelay = TimeSpan.Zero;
                    }

                    Ctx.Deps.CommandController.SendCommand(new TrainDelayReleaseCommand
                    {
                        AffectedTrain = train,
                        IncidentGameDelay = incidentGameDelay
                    });
                }
            }
        }

        [Serializable]
        public class SavedSensorOutage
        {
            /// <summary>
            /// Entries whose Id is null or empty are skipped on both capture and restore.
            /// </summary>
            public string Id;
            /// <summary>
            /// Keyed by name reference rather than by Node, so each sensor is resolved by name on
            /// load.
            /// </summary>
            public Dictionary<SavedNodeNameReference, bool> SensorSnapshots;
            /// <summary>
            /// Compared against the game time at load; at or before it, the outage is ended at
            /// once.
            /// </summary>
            public TimeSpan ExpiresAt;
        }

        [Serializable]
        public class SavedAreaIncident
        {
            public string Id;
            /// <summary>
            /// Used on restore only when HasEpicenter is false, to select the area again.
            /// </summary>
            public int Seed;
            public WeatherMode Mode;
            public float SpeedFactor;
            public float BreakdownMultiplier;
            public TimeSpan ExpiresAt;
            /// <summary>
            /// When true, the affected set is rebuilt from EpicenterWorldX and EpicenterWorldY
            /// instead of from Seed.
            /// </summary>
            public bool HasEpicenter;
            public float EpicenterWorldX;
            public float EpicenterWorldY;
            /// <summary>
            /// Written only when the panel was still open at save time; otherwise it keeps its
            /// default value.
            /// </summary>
            public InfoPanelModel.PanelLocation PanelLocation;
            /// <summary>
            /// Marks whether PanelBoardX, PanelBoardY and PanelBoardZ hold a real position rather
            /// than default zeros.
            /// </summary>
            public bool HasPanelBoardPosition;
            public float PanelBoardX;
            public float PanelBoardY;
            public float PanelBoardZ;
        }

        [Serializable]
        public class SavedDelayHold
        {
            /// <summary>
            /// Matched against TrainRepository on load; holds with a null or empty value are
            /// skipped.
            /// </summary>
            public string TrainUuid;
            /// <summary>
            /// A ReleaseAt at or before the load time causes a release command right after the hold
            /// is restored.
            /// </summary>
            public TimeSpan ReleaseAt;
            /// <summary>
            /// Subtracted from the load time to give the delay reported in the release command.
            /// </summary>
            public TimeSpan AppliedAtGameTime;
        }
    } 
}
