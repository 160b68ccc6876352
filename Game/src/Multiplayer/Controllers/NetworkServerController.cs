/*
 * Runs the server side of a tick-based simulation over Mirror. Each server FixedUpdate builds a
 * tick command, runs it locally and broadcasts it through the client controller. It then drains
 * the queued player commands, and each one is run on the server only, sent to one target, run and
 * broadcast, or revoked back to its sender. Save data for a joining client or a new map is
 * serialized, cut into 4000-byte fragments and sent as commands that share a transmission id and
 * tick. TicksStopped and DoOneTickStep gate the loop: MapChangeStarted stops ticks and MapChanged
 * resumes them, unless it stops the host instead.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Controller;
using Game;
using Game.Context;
using Game.Level;
using Mirror;
using Multiplayer.Commands;
using Multiplayer.Commands.Game;
using Multiplayer.Commands.Game.Time;
using Multiplayer.Commands.Init;
using NetLogging;
using Serilog;
using UnityEngine;
using Utils.Extensions;
using ILogger = Serilog.ILogger;
using Context = Game.Context;

namespace Multiplayer.Controllers {
    public class NetworkServerController : AbstractNetworkController, INetworkServerController {
        /// <summary>
        /// Set by the first Awake; any later instance destroys its own game object.
        /// </summary>
        public static NetworkServerController Instance;
        
        /// <summary>
        /// Next number GetNextPlayerNumber hands out; reset to 1 whenever the server starts.
        /// </summary>
        [SyncVar]
        private int PlayerNumber;

        /// <summary>
        /// Gets a value indicating whether this server instance is a host.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is host; otherwise, <c>false</c>.
        /// </value>
        public bool IsHost => isServer;

        public bool TicksStopped { get; set; }
        public bool DoOneTickStep { get; set;  }
        
        /// <summary>
        /// Filled by AddCommand, both from the Mirror hook and from SendSave, and drained in
        /// arrival order by FixedUpdate.
        /// </summary>
        private Queue<CommandEnvelope> commands = new Queue<CommandEnvelope>();
        /// <summary>
        /// True after a SyncGameStateCommand fragment was forwarded. The next FixedUpdate then
        /// sends no tick and only drains commands. With three fragments queued alone, updates one
        /// to three each send one fragment and updates two to four send no tick.
        /// </summary>
        private bool syncingGameState = false;
        
        void Awake()
        {
            if (Instance == null) {
                Instance = this;
            }

            if (Instance != this) {
                Destroy(gameObject);
            }
        }
        
        /// <summary>
        /// Restarts player numbering at 1, unpauses ticks and flags the wallet as having played
        /// multiplayer.
        /// </summary>
        public override void OnStartServer() {
            base.OnStartServer();
            PlayerNumber = 1;
            TicksStopped = false;
            
            Context.Ctx.Deps.GameControllers.Wallet.HadMultiplayer = true;
            
            if (PlayerSettings.HasValidateGameState()) {
                NetLogger.StartLogging("server");
            }
        }

        /// <summary>
        /// Pending commands are dropped so none from this session run after a restart.
        /// </summary>
        public override void OnStopServer() {
            base.OnStopServer();
            
            TicksStopped = true;
            commands.Clear();

            NetLogger.StopLogging();
        }

        private void FixedUpdate() {
            if (!isServer || !Context.Ctx.Deps.GameController.Loaded) {
                return;
            }
            // While paused, nothing runs unless one step was requested; clearing the flag lets
            // exactly one FixedUpdate through, including its queued commands.
            if (TicksStopped && !DoOneTickStep) {
                return;
            }

            if (DoOneTickStep) {
                DoOneTickStep = false;
            }

            // Start time that the LogTime calls below measure from.
            var time = Time.realtimeSinceStartup;
            
            if (!syncingGameState) {
                // The tick is numbered one past the current simulation tick and is run on the
                // server before the same envelope goes to all clients.
                var commandEnvelope = new CommandEnvelope {
                    Sender = NetworkServer.localConnection.identity, Command = new TickCommand {
                        TimeDelta = Context.Ctx.Deps.GameControllers.TimeController.CalculateTimeDelta()
                    }, Tick = Context.Ctx.Deps.NetworkClientController.SimulationTick + 1
                };
                commandEnvelope.Run();
                NetLogger.SetTick(Context.Ctx.Deps.NetworkClientController.SimulationTick, Context.Ctx.Deps.GameControllers.TimeController, Context.Ctx.Deps.TrainRepository.Trains);
                Context.Ctx.Deps.NetworkClientController.RecvSendCommandClientRpc(commandEnvelope);
                NetLogger.LogTime(time, "FixedUpdate Tick Sent");
            }
            
            NetLogger.LogVerbose($"Server CommandQueue.Count = {commands.Count}");
            while (commands.TryDequeue(out var commandEnvelope)) {
                // Every queued command is stamped with the simulation tick read after this
                // update's tick ran, replacing any tick it arrived with.
                commandEnvelope.Tick = Context.Ctx.Deps.NetworkClientController.SimulationTick;
                // The command must be deserialized before Validate and the type switch can inspect
                // it.
                commandEnvelope.DeserializeCommand();
                
                if (commandEnvelope.Validate()) {
                    switch (commandEnvelope.Command) {
                        // Runs with the sender's connection and is never broadcast.
                        case IServerOnlyCommand serverOnlyCommand: {
                            serverOnlyCommand.RunOnServer(commandEnvelope.Sender.connectionToClient);
                            break;
                        }
                        // Goes only to the target connection, not to all clients.
                        case ITargetCommand cmd:
                            Context.Ctx.Deps.NetworkClientController.RecvSendCommandTargetClientRpc(cmd.Target, commandEnvelope);
                            if (commandEnvelope.Command is SyncGameStateCommand) {
                                // We do no continue with commands until SyncGameStateCommand is confirmed
                                syncingGameState = true;
                                return;
                            }
                            break;
                        // Runs on the server first, then goes to all clients.
                        default: {
                            commandEnvelope.Run();
                            
                            var timeBeforeRun = Time.realtimeSinceStartup;
                            
                            Context.Ctx.Deps.NetworkClientController.RecvSendCommandClientRpc(commandEnvelope);
                            
                            NetLogger.LogTime(time, commandEnvelope.Command.GetType().Name + ".Send");
                            break;
                        }
                    }
                    if (commandEnvelope.Command is not TickCommand) {
                        NetLogger.LogCommand(commandEnvelope);
                    }
                } else {
                    Debug.Log($"MP[{commandEnvelope.Tick}] Command validation failed {commandEnvelope} from {commandEnvelope.Command.Commander?.PlayerName} {commandEnvelope.Command}");
                    // A rejected command is flagged Revoked and returned only to the client that
                    // sent it.
                    commandEnvelope.Revoked = true;
                    Context.Ctx.Deps.NetworkClientController.RecvSendCommandTargetClientRpc(commandEnvelope.Sender.connectionToClient, commandEnvelope);
                    NetLogger.LogWarning($"Command validation failed {commandEnvelope} from {commandEnvelope.Command.Commander?.PlayerName} {commandEnvelope.Command}");
                }
            }

            // Reached only after the queue is empty, so the next update sends a tick again.
            syncingGameState = false;
            
            NetLogger.LogTime(time, "FixedUpdate");
        }

        /// <summary>
        /// Returns the current number, then advances it: the first call after server start gives 1,
        /// the next 2.
        /// </summary>
        public int GetNextPlayerNumber() {
            int playerNumber = this.PlayerNumber;
            PlayerNumber = playerNumber + 1;
            return playerNumber;
        }

        private void AddCommand(CommandEnvelope commandEnvelope, NetworkIdentity sender) {
            commandEnvelope.Sender = sender;
            commands.Enqueue(commandEnvelope);
        }

        #region Mirror Hooks

        /// <summary>
        /// Any client may call this without authority; for a call with no connection, the local
        /// connection's identity becomes the sender.
        /// </summary>
        [Command(requiresAuthority = false)]
        public void CmdSendCommandServerRpc(CommandEnvelope commandEnvelope, NetworkConnectionToClient sender = null) {
            // If the sender is null, assume server
            AddCommand(commandEnvelope, sender?.identity ?? NetworkServer.localConnection.identity);
        }

        #endregion

        public async Task MapChanged() {
            // A story level with an active chapter that is neither rush hour nor tutorial stops
            // the host instead of sending the new map.
            if (Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.RushHour
                && Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Storage != global::Game.Level.Storage.Tutorial
                && Context.Ctx.Deps.StoryController.ActiveChapter != null) {
                FindObjectOfType<RailRouteNetworkManager>().StopHost();
                return;
            }
            
            var gameData = await GetSaveData();
            
            var tick = Context.Ctx.Deps.NetworkClientController.SimulationTick;
            // A fresh id per transmission lets receivers group fragments belonging to the same
            // save.
            var transmissionId = Guid.NewGuid().ToString();
            List<byte[]> dataFragments = SplitData(gameData);
            for (var fragmentIdx = 0; fragmentIdx < dataFragments.Count; fragmentIdx++) {
                var saveDataFragment = dataFragments[fragmentIdx];
                var command = new MapChangedCommand {
                    SaveDataFragment = saveDataFragment, FragmentIdx = fragmentIdx,
                    FragmentsCount = dataFragments.Count, TransmissionId = transmissionId, Tick = tick
                };
                // Fragments skip the queue and validation and go to all clients at once within
                // this loop.
                SendCommandDirectly(command);
                NetLogger.LogInformation($"Sent fragment {fragmentIdx + 1}/{dataFragments.Count} at {tick} of {transmissionId}");
            }

            // Resumes ticks paused by MapChangeStarted.
            TicksStopped = false;
            
            NetLogger.LogInformation("Serializing game data at {CurrentTick}", tick);
        }
        
        private static async Task<byte[]> GetSaveData() {
            var savedGame = new SavedGame(null);
            
            var gameData = await Context.Ctx.Deps.StorageController.SerializeSave(savedGame);
            return gameData;
        }

        /// <summary>
        /// Ticks are stopped before clients are told to initialize, so no tick is sent mid-change
        /// until MapChanged resumes them.
        /// </summary>
        public void MapChangeStarted() {
            TicksStopped = true;
            SendCommandDirectly(new MapChangeInitializeCommand());
            Context.Ctx.Deps.NetworkClientController.RestartServerSimulation();
        }

        /// <summary>
        /// The envelope has no tick set and is broadcast without being run on the server.
        /// </summary>
        private void SendCommandDirectly(ICommand command) {
            var commandEnvelope = new CommandEnvelope {
                Command = command,
                Sender = NetworkServer.localConnection.identity
            };
            Debug.Log($"Sending direct command {command}");
            NetLogger.LogInformation("Sending command {Command}", command);
            Context.Ctx.Deps.NetworkClientController.RecvSendCommandClientRpc(commandEnvelope);
        }

        /// <summary>
        /// The tick is read before the save is awaited, so every fragment carries the tick taken at
        /// the start.
        /// </summary>
        public async Task SendSave(NetworkConnectionToClient clientId) {
            var currentTick = Context.Ctx.Deps.NetworkClientController.SimulationTick;
            
            var gameData = await GetSaveData();
            var transmissionId = Guid.NewGuid().ToString();
            
            List<byte[]> dataFragments = SplitData(gameData);

            // Built once and shared by all fragments; a player with no edited contract or
            // blueprint maps to null.
            var editedContracts = new Dictionary<RailRoutePlayer, string>();
            var instantiatedBlueprints = new Dictionary<RailRoutePlayer, string>();
            foreach (var item in Context.Ctx.Deps.RailRouteNetworkManager.Players) {
                editedContracts[item] = item.EditedContract?.Uuid;
                instantiatedBlueprints[item] = item.InstantiatedBlueprint?.Uuid;
            }
            
            for (var fragmentIdx = 0; fragmentIdx < dataFragments.Count; fragmentIdx++) {
                var saveDataFragment = dataFragments[fragmentIdx];
                var command = new CommandEnvelope {
                    Command = new SyncGameStateCommand {
                        SaveDataFragment = saveDataFragment,
                        EditedContracts = editedContracts,
                        InstantiatedBlueprints = instantiatedBlueprints,
                        FragmentIdx = fragmentIdx,
                        FragmentsCount = dataFragments.Count,
                        TransmissionId = transmissionId,
                        Tick = currentTick,
                        ClientId = clientId
                    }
                };
                // Fragments go through the command queue, so FixedUpdate validates and routes them
                // one per update.
                AddCommand(command, NetworkServer.localConnection.identity);
                NetLogger.LogInformation($"Sent fragment {fragmentIdx + 1}/{dataFragments.Count} at {currentTick} of {transmissionId}");
            }
            
            NetLogger.LogInformation("Serializing game data at {CurrentTick}", currentTick);
        }

        // Must keep it below 4000 bytes, which is MTU - overhead
        // https://mirror-networking.gitbook.io/docs/guides/transport/fizzy-facepunch
        private static List<byte[]> SplitData(byte[] data) {
            // Example: 9500 bytes gives ceil(2.375) = 3 fragments of 4000, 4000 and 1500 bytes;
            // empty data gives no fragments, so callers send nothing.
            var byteLimit = 4000;
            var splitCount = (int) Math.Ceiling((double)data.Length / byteLimit);
            var dataFragments = new List<byte[]>();
            for (int i = 0; i < splitCount; i++) {
                int start = i * byteLimit;
                int length = Math.Min(byteLimit, data.Length - start);
                byte[] fragment = new byte[length];
                Array.Copy(data, start, fragment, 0, length);
                dataFragments.Add(fragment);
            }
            
            return dataFragments;
        }
    }
}
