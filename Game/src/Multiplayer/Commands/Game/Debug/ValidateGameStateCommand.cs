/*
 * Desync check between peers. In Validate, the sender captures its whole game as a MessagePack
 * SavedGame, plus three string digests for incidents, start settings and interlocking default
 * paths. If the payload is too large for the active transport, it drops everything. The bytes
 * travel as a length-prefixed blob followed by the three strings. Run builds the local saved forms
 * of trains, nodes and contracts, pairs them with the received ones by position and compares each
 * pair. It also compares the digests ordinally and shows a desync notice if anything differs.
 */
using System;
using Game;
using Game.Context;
using Game.Level;
using Game.Maintenance;
using static Game.NodeRepository;
using static Game.TrainRepository;
using Mirror;
using MessagePack;

namespace Multiplayer.Commands.Game.Debug
{
    [CommandName("validateGameState")]
    public partial class ValidateGameStateCommand : AbstractCommand
    {
        /// <summary>
        /// MessagePack bytes of the sender's SavedGame. Null means no snapshot, which goes on the
        /// wire as length zero.
        /// </summary>
        public byte[] SaveBytes;
        /// <summary>
        /// The three digests are filled in Validate and compared ordinally in Run, where null
        /// counts as an empty string.
        /// </summary>
        public string IncidentDigest;
        public string SettingsDigest;
        public string InterlockingDigest;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            // Zero tells the reader there is nothing to read. An empty array is also written as
            // zero, so it comes back as null.
            if (SaveBytes == null)
            {
                writer.WriteInt(0);
            }
            else
            {
                UnityEngine.Debug.Log($"Data for {nameof(ValidateGameStateCommand)} {SaveBytes.Length} B");
                writer.WriteInt(SaveBytes.Length);
                writer.WriteBytes(SaveBytes, 0, SaveBytes.Length);
            }
            writer.WriteString(IncidentDigest);
            writer.WriteString(SettingsDigest);
            writer.WriteString(InterlockingDigest);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            var count = reader.ReadInt();
            // Reads exactly the prefixed number of bytes; a zero or negative count leaves
            // SaveBytes null.
            if (count > 0)
            {
                SaveBytes = reader.ReadBytes(count);
            }
            else
            {
                SaveBytes = null;
            }
            IncidentDigest = reader.ReadString();
            SettingsDigest = reader.ReadString();
            InterlockingDigest = reader.ReadString();
        }

        /// <summary>
        /// Every section sets valid to false on a mismatch but carries on, so all differences are
        /// logged before the single notice at the end.
        /// </summary>
        public override void Run()
        {   
            // Uses the same MessagePack options as Validate, so the bytes decode back into the
            // sender's SavedGame.
            var savedGame = MessagePackSerializer.Deserialize<SavedGame>(SaveBytes, StorageController.MessagePackOptions);

            var savedTrainRepository = savedGame.savedTrainRepository;
            // The local side is also put into saved form, so both sides are compared as saved data
            // rather than as live objects.
            var localTrainRepo = new SavedTrainRepository(Ctx.Deps.TrainRepository);
            var i = 0;
            var valid = true;
            UnityEngine.Debug.Log($"Comparing Train Repository (expectedCount={localTrainRepo.SavedTrains.Count}, receivedCount={savedTrainRepository.SavedTrains.Count}) for desync.");
            // A count mismatch fails the check, but the loop still compares pairs up to the
            // shorter length. For example, 5 received and 3 local compares the first 3 pairs and
            // then breaks.
            if (localTrainRepo.SavedTrains.Count != savedTrainRepository.SavedTrains.Count)
            {
                valid = false;
                UnityEngine.Debug.LogWarning("Train count mismatch!");
            }
            foreach (var train in savedTrainRepository.SavedTrains)
            {
                if (i >= localTrainRepo.SavedTrains.Count) break;
                // Pairs are matched by position, so the same trains in a different order also
                // count as a mismatch. On bools, &= does not short-circuit, so every pair is still
                // compared after the first failure.
                valid &= CompareObjects(train, localTrainRepo.SavedTrains[i], train.reportingNumber);
                i++;
            }

            // Nodes and contracts follow the same pattern as trains: count check, then positional
            // comparison.
            var savedNodeRepository = savedGame.savedNodeRepository;
            i = 0;
            var localNodeRepo = new SavedNodeRepository(Ctx.Deps.NodeRepository as NodeRepository);
            UnityEngine.Debug.Log($"Comparing Node Repository (expectedCount={localNodeRepo.Nodes.Count}, receivedCount={savedNodeRepository.Nodes.Count}) for desync.");
            if (localNodeRepo.Nodes.Count != savedNodeRepository.Nodes.Count)
            {
                valid = false;
                UnityEngine.Debug.LogWarning("Node count mismatch!");
            }
            foreach (var node in savedNodeRepository.Nodes)
            {
                if (i >= localNodeRepo.Nodes.Count) break;
                valid &= CompareObjects(node, localNodeRepo.Nodes[i], node.Name);
                i++;
            }

            var savedContractController = savedGame.savedContractController;
            var localContractController = new global::Game.Contract.ContractController.SavedContractController(Ctx.Deps.ContractController as global::Game.Contract.ContractController);
            i = 0;
            UnityEngine.Debug.Log($"Comparing Contract Repository (expectedCount={localContractController.Contracts.Count}, receivedCount={savedContractController.Contracts.Count}) for desync.");
            if (localContractController.Contracts.Count != savedContractController.Contracts.Count)
            {
                valid = false;
                UnityEngine.Debug.LogWarning("Contracts count mismatch!");
            }
            foreach (var contract in savedContractController.Contracts)
            {
                if (i >= localContractController.Contracts.Count) break;
                valid &= CompareObjects(contract, localContractController.Contracts[i], contract.contractNumberAsString);
                i++;
            }

            // A missing remote digest is treated as empty. It therefore matches a peer whose local
            // digest is also empty, for example one with no DisruptionsController, and fails
            // against any other peer.
            var incidentDigest = IncidentDigest ?? string.Empty;
            var localDigest = LocalIncidentDigest();
            UnityEngine.Debug.Log("Comparing Incident State for desync.");
            if (!string.Equals(incidentDigest, localDigest, StringComparison.Ordinal))
            {
                valid = false;
                UnityEngine.Debug.LogWarning($"- FAIL: incidents[digest]; {incidentDigest}; != {localDigest}");
            }

            var settingsDigest = SettingsDigest ?? string.Empty;
            var localSettingsDigest = LocalSettingsDigest();
            UnityEngine.Debug.Log("Comparing Expect Delays Settings for desync.");
            if (!string.Equals(settingsDigest, localSettingsDigest, System.StringComparison.Ordinal))
            {
                valid = false;
                UnityEngine.Debug.LogWarning($"- FAIL: settings[digest]; {settingsDigest}; != {localSettingsDigest}");
            }

            var remoteInterlockingDigest = InterlockingDigest ?? string.Empty;
            var localInterlockingDigest = LocalInterlockingDigest();
            UnityEngine.Debug.Log("Comparing Interlocking Default Paths for desync.");
            if (!string.Equals(remoteInterlockingDigest, localInterlockingDigest, StringComparison.Ordinal))
            {
                valid = false;
                UnityEngine.Debug.LogWarning($"- FAIL: interlocking[defaultPaths]; {remoteInterlockingDigest}; != {localInterlockingDigest}");
            }

            // Only a notification is shown; the command changes no game state.
            if (!valid)
            {
                Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel("Multiplayer Desync!", "All participants are kindly asked to exit the game completely & share their logs with devs.", null);
            }
        }

        /// <summary>
        /// Empty when there is no interlocking dependency or when it returns no digest.
        /// </summary>
        private static string LocalInterlockingDigest()
        {
            return Ctx.Deps.Interlocking?.GetDefaultPathsDigest() ?? string.Empty;
        }

        /// <summary>
        /// Empty unless the disruption system is a DisruptionsController.
        /// </summary>
        private static string LocalIncidentDigest()
        {
            var disruptionsController = Ctx.Deps.DisruptionSystem as DisruptionsController;
            return disruptionsController?.GetIncidentStateDigest() ?? string.Empty;
        }

        private static string LocalSettingsDigest()
        {
            return BuildSettingsDigest(Ctx.Deps.LevelController?.StartSettings);
        }

        /// <summary>
        /// Public so the same format can be built from any IMapSettings; null settings give an
        /// empty digest.
        /// </summary>
        public static string BuildSettingsDigest(global::Game.Level.IMapSettings settings)
        {
            if (settings == null) return string.Empty;
            // Each setting becomes a tagged integer, joined with "|". For example, delays on,
            // frequency 2, degradation 1, starting 0, jitter 3, incidents 5 and construction off
            // give ED:1|F:2|D:1|S:0|J:3|I:5|C:0.
            return $"ED:{(settings.ExpectDelaysEnabled ? 1 : 0)}|F:{(int)settings.DisruptionFrequency}|D:{(int)settings.DegradationSpeed}|S:{(int)settings.StartingDegradation}|J:{(int)settings.ArrivalJitterAmount}|I:{(int)settings.EnabledIncidents}|C:{(settings.ConstructionTimeEnabled ? 1 : 0)}";
        }

        /// <summary>
        /// Builds the payload on the sending side. A command whose SaveBytes is already set, as
        /// after NetworkDeserialize with a non-zero length, is accepted without recomputing
        /// anything.
        /// </summary>
        public override bool Validate()
        {
            if (SaveBytes != null)
            {
                return true;
            }

            // Capture local incident digest at send time.
            IncidentDigest = LocalIncidentDigest();
            SettingsDigest = LocalSettingsDigest();
            InterlockingDigest = LocalInterlockingDigest();

            // The snapshot is serialized with the same options that Run uses to read it back.
            var savedGame = new SavedGame(null);
            SaveBytes = MessagePackSerializer.Serialize(savedGame, StorageController.MessagePackOptions);

            // The size limit depends on the active transport: 295,000 bytes for KCP and 520,000
            // for FizzyFacepunch. Any other transport throws SwitchExpressionException.
            var size = UnityEngine.Object.FindObjectOfType<RailRouteNetworkManager>().transport switch
            {
                kcp2k.KcpTransport => 295_000,
                Mirror.FizzySteam.FizzyFacepunch => 520_000,
                var transport => throw new System.Runtime.CompilerServices.SwitchExpressionException(transport)
            };
            // The comparison is strict, so a payload of exactly 295,000 bytes over KCP is
            // rejected.
            if (SaveBytes.Length < size)
            {
                return true;
            }

            UnityEngine.Debug.LogWarning($"Data for {nameof(ValidateGameStateCommand)} {SaveBytes.Length} > {size} (transport threshold), not sending");
            // All fields are reset, so a rejected command carries nothing stale. A later Validate
            // call would rebuild the snapshot, because SaveBytes is null again.
            SaveBytes = null;
            IncidentDigest = null;
            SettingsDigest = null;
            InterlockingDigest = null;
            return false;
        }
    }
}
