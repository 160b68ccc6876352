/*
 * Drives a pure client's lockstep simulation. Commands arriving by RPC are queued, and each
 * FixedUpdate drains the queue: before a save is loaded only initialization commands run, and
 * afterwards ordinary commands run and ticks advance at a paced rate. On connect the client
 * requests a save, whose fragments GameStateFragmentReceived reassembles and a coroutine loads
 * before normal draining resumes. The host skips the queue and starts with the simulation running.
 * The client also periodically sends a game-state validation and reports menu and build-mode
 * changes as player context commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Controller;
using Multiplayer.Commands;
using Multiplayer.Commands.Game.Debug;
using Multiplayer.Commands.Game.Time;
using Multiplayer.Commands.Init;
using NetLogging;
using Mirror;
using Utils.Extensions;
using UnityEngine;
using Context = Game.Context;

namespace Multiplayer.Controllers
{
    public class NetworkClientController : AbstractNetworkController, INetworkClientController
    {
        /// <summary>
        /// Set in Awake to the first instance; any later instance destroys its own GameObject, so
        /// this points at the surviving one.
        /// </summary>
        public static NetworkClientController Instance;

        /// <summary>
        /// Advanced only by IncreaseSimulationTick and set to the save's tick in
        /// SyncGameStateInternal; FixedUpdate tracks its own progress in lastFinishedTick.
        /// </summary>
        public long SimulationTick => simulationTick;
        // sync network cycles with unity cycles only maximum number of times
        private const int MaximumTicksInUpdate = 10;
        // pause execution of unity update cycles for this amount of unity cycles to await for commands from server
        private const int DefaultTickBuffer = 15;

        private long simulationTick;
        /// <summary>
        /// Backlog threshold for FixedUpdate: a second or later tick in one frame runs only while
        /// more than this many tick commands are queued.
        /// </summary>
        private int desiredTickBuffer = DefaultTickBuffer;
        /// <summary>
        /// Filled only by the two RPC receivers and drained in arrival order by FixedUpdate;
        /// cleared whenever the simulation is stopped or restarted.
        /// </summary>
        private Queue<CommandEnvelope> commandQueue = new Queue<CommandEnvelope>();

        /// <summary>
        /// False until a received save has finished loading (set at once on the host); while false
        /// FixedUpdate runs only initialization commands and IncreaseSimulationTick does nothing.
        /// </summary>
        private bool simulationRunning;
        /// <summary>
        /// Set only on a pure client after it has requested the save; the RPC receivers drop
        /// envelopes while it is false.
        /// </summary>
        private bool acceptingCommands;
        /// <summary>
        /// Tick of the last TickCommand FixedUpdate ran; it prefixes log lines in the next frame.
        /// </summary>
        private long lastFinishedTick;
        /// <summary>
        /// True from the moment a full save is assembled until its scene has loaded; FixedUpdate
        /// returns early meanwhile, so queued commands wait.
        /// </summary>
        private bool loading;

        /// <summary>
        /// Partially received saves keyed by transfer id; each slot holds one fragment and stays
        /// null until that fragment arrives.
        /// </summary>
        private readonly Dictionary<string, byte[][]> transfers = new Dictionary<string, byte[][]>();
        /// <summary>
        /// Minute value at which validation was last sent, so DetectDesync sends at most once per
        /// qualifying minute.
        /// </summary>
        private int lastGameStateValidation;

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        public bool IsMultiplayer()
        {
            // True on a dedicated server, on a host and on a connected client.
            return isServer || isClient;
        }

        void FixedUpdate()
        {
            // Only a pure client that is accepting commands drains the queue; the host returns
            // here.
            if (!isClient || !acceptingCommands || isServer)
            {
                return;
            }

            if (loading)
            {
                return;
            }
            
            // Local copy so log lines in this frame carry the tick reached so far; written back to
            // lastFinishedTick after the loop.
            long finishTick = lastFinishedTick;


            float start = Time.realtimeSinceStartup;
            NetLogger.LogVerbose($"Client CommandQueue.Count = {commandQueue.Count}");

            int processedCommands = 0;
            int processedTicks = 0;

            while (commandQueue.Any())
            {
                var envelope = commandQueue.Peek();

                if (envelope.Command is TickCommand)
                {
                    var ticksTotal = commandQueue.Count(env => env.Command is TickCommand);
                    // The first tick of a frame always runs; further ticks run only while the
                    // queued tick count exceeds desiredTickBuffer. With 20 ticks queued and
                    // nothing else, the check lets ticks through while 19, 18, 17 and 16 remain,
                    // then sees 15 and stops, so five ticks run.
                    if (processedTicks > 0 && !(ticksTotal > desiredTickBuffer))
                    {
                        // do not consume commands and wait for more to come
                        break;
                    }
                }

                commandQueue.Dequeue();

                processedCommands++;

                envelope.DeserializeCommand();

                // Before a save is loaded each FixedUpdate consumes at most one envelope:
                // target-specific and map-change commands run, any other command is dequeued and
                // dropped, and the break below ends the loop.
                if (!simulationRunning)
                {
                    // simulation did not start, execute only initialization commands
                    switch (envelope.Command)
                    {
                        case ITargetCommand:
                        case MapChangedCommand:
                            Debug.Log($"MP[{finishTick}] Client: " + envelope.Command);
                            if (envelope.Validate())
                            {
                                envelope.Run();
                            }

                            break;
                    }

                    break;
                }

                // A revoked command is undone through Negative instead of run; it is not logged as
                // a command and, even if it is a tick, does not advance finishTick.
                if (envelope.Revoked)
                {
                    Debug.Log($"MP[{finishTick}] Command revoked: {envelope.Command}");
                    envelope.Command.Negative();
                }
                else
                {
                    if (envelope.Validate())
                    {
                        // Exceptions are logged and swallowed so one failing command does not stop
                        // the rest of the queue.
                        try
                        {
                            envelope.Run();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"MP[{finishTick}] RUN ERROR: {envelope.Command}\\n{e}");
                            Debug.LogException(e);
                        }
                    }
                    else
                    {
                        // A validation failure is only logged; the command is skipped, but if it
                        // is a tick the tick still advances below.
                        Debug.Log($"MP[{envelope.Tick}] THIS SHOULD NOT HAPPEN! Command failed validation ON CLIENT " +
                                  $"{envelope} from {envelope.Command.Commander?.PlayerName} {envelope.Command}");
                        NetLogger.LogError($"MP[{envelope.Tick}] THIS SHOULD NOT HAPPEN! Command failed validation ON CLIENT " +
                                           $"{envelope} from {envelope.Command.Commander?.PlayerName} {envelope.Command}");
                    }

                    if (envelope.Command is TickCommand)
                    {
                        // The envelope's tick becomes the log prefix and the value stored in
                        // lastFinishedTick.
                        finishTick = envelope.Tick;

                        ++processedTicks;

                        NetLogger.SetTick(finishTick, Context.Ctx.Deps.GameControllers.TimeController,
                            Context.Ctx.Deps.TrainRepository.Trains);

                        // Caps catch-up at MaximumTicksInUpdate ticks per FixedUpdate however
                        // large the backlog; the rest wait for the next call.
                        if (processedTicks >= MaximumTicksInUpdate)
                        {
                            NetLogger.LogInformation($"Already made {processedTicks} ticks in this frame, going to next one...");

                            break;
                        }
                    }
                    else
                    {
                        NetLogger.LogCommand(envelope);
                    }
                }
            }

            NetLogger.LogVerbose($"FixedUpdate: Processed commands count: {processedCommands}");
            NetLogger.LogVerbose($"FixedUpdate: Processed ticks count: {processedTicks}");

            NetLogger.LogTime(start, "FixedUpdate");

            lastFinishedTick = finishTick;

            DetectDesync();
        }

        /// <summary>
        /// Sends a ValidateGameStateCommand on odd whole minutes of play time, shifted back 0.2
        /// minutes for each player listed before the local one. With two such players and 5.5
        /// minutes played, floor(5.5 - 0.4) = 5 is odd and unrecorded, so the command is sent once
        /// and 5 is stored; at 5.3 minutes floor(4.9) = 4 is even and nothing is sent.
        /// </summary>
        private void DetectDesync()
        {
            // The host never sends validation.
            if (Context.Ctx.Deps.NetworkServerController.IsHost)
            {
                return;
            }

            var assumedLag =
                Context.Ctx.Deps.RailRouteNetworkManager.Players.TakeWhile(p => !p.isLocalPlayer).Count() * 0.2;

            var totalMinutesAhead =
                (int)Math.Floor(Context.Ctx.Deps.GameControllers.TimeController.RealPlayTime.TotalMinutes -
                                assumedLag);

            if (lastGameStateValidation == totalMinutesAhead)
            {
                return;
            }

            // Only odd minutes qualify; a negative odd value gives -1 and is skipped too.
            if (totalMinutesAhead % 2 != 1)
            {
                return;
            }

            if (!Game.PlayerSettings.HasValidateGameState())
            {
                return;
            }

            Context.Ctx.Deps.CommandController.SendCommand(new ValidateGameStateCommand());
            lastGameStateValidation = totalMinutesAhead;
        }

        /// <summary>
        /// Halts the simulation and resets both tick counters and the queue; acceptingCommands is
        /// left as it is.
        /// </summary>
        public void StopNetworkSimulation()
        {
            simulationRunning = false;
            simulationTick = 0;
            lastFinishedTick = 0;
            commandQueue.Clear();
        }

        /// <summary>
        /// Same resets as StopNetworkSimulation, but simulationRunning keeps its value.
        /// </summary>
        public void RestartServerSimulation()
        {
            simulationTick = 0;
            lastFinishedTick = 0;
            commandQueue.Clear();
        }

        /// <summary>
        /// Increments simulationTick, then runs the per-tick step of every found AbstractController
        /// that implements IMpEnabledController; does nothing until the simulation is running.
        /// </summary>
        public void IncreaseSimulationTick()
        {
            if (!simulationRunning)
            {
                return;
            }

            this.simulationTick = ++this.simulationTick;

            // FindObjectsOfType searches the loaded scenes on every call and skips inactive
            // objects.
            foreach (IMpEnabledController controller in FindObjectsOfType<AbstractController>().OfType<IMpEnabledController>())
            {
                controller.MpEnabledFixedUpdate();
            }
        }

        /// <summary>
        /// Resets state and hooks the UI events that become context commands, then either starts
        /// the host's simulation at once or, on a pure client, requests the save and begins
        /// accepting commands.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            StopNetworkSimulation();
            
            Context.Ctx.Deps.EventManager.MainMenuVisibilityChanged += MainMenuVisibilityChanged;
            Context.Ctx.Deps.EventManager.BuildModeOn += BuildModeOn;
            Context.Ctx.Deps.EventManager.BuildModeOff += BuildModeOff;

            // The host runs immediately and never sets acceptingCommands, so its queue stays
            // unused.
            if (isServer)
            {
                simulationRunning = true;
                return;
            }

            if (Game.PlayerSettings.HasValidateGameState())
            {
                NetLogger.StartLogging("client");
            }

            // The save arrives later through GameStateFragmentReceived; until its load starts,
            // queued commands are consumed one per frame and only initialization ones run.
            Context.Ctx.Deps.CommandController.SendCommand(new RequestSaveCommand());
            
            this.acceptingCommands = true;
        }

        /// <summary>
        /// Reverses OnStartClient: unhooks the events, stops the simulation, clears partial
        /// transfers and hides the loader.
        /// </summary>
        public override void OnStopClient()
        {
            base.OnStopClient();
            
            Context.Ctx.Deps.EventManager.MainMenuVisibilityChanged -= MainMenuVisibilityChanged;
            Context.Ctx.Deps.EventManager.BuildModeOn -= BuildModeOn;
            Context.Ctx.Deps.EventManager.BuildModeOff -= BuildModeOff;

            StopNetworkSimulation();
            this.acceptingCommands = false;
            this.loading = false;

            NetLogger.StopLogging();
            this.transfers.Clear();

            SceneController.Instance.StartCoroutine(SceneController.Instance.HideLoader());
        }

        private void BuildModeOn()
        {
            Context.Ctx.Deps.CommandController.SendCommand(new PlayerContextChangedCommand{Context = PlayerContext.Construction});
        }

        private void BuildModeOff()
        {
            Context.Ctx.Deps.CommandController.SendCommand(new PlayerContextChangedCommand{Context = PlayerContext.Game});
        }

        private void MainMenuVisibilityChanged(bool shown)
        {
            // Showing the menu reports Menu; hiding it reports Game, as does leaving build mode.
            Context.Ctx.Deps.CommandController.SendCommand(new PlayerContextChangedCommand{Context = shown ? PlayerContext.Menu : PlayerContext.Game});
        }

        /// <summary>
        /// Stores one fragment of a save transfer and, once every slot is filled, joins them in
        /// index order, deserializes the save and starts loading it. For a three-fragment transfer
        /// arriving as indexes 2, 0, 1, the first two calls only store and the third concatenates
        /// fragments 0, 1, 2.
        /// </summary>
        public void GameStateFragmentReceived(byte[] saveDataFragment, Dictionary<RailRoutePlayer, String> editedContracts, 
            Dictionary<RailRoutePlayer, String> instantiatedBlueprints,
            string transferId, int fragmentIdx, int fragmentsCount, long tickNumber)
        {
            NetLogger.LogInformation(
                $"Received save game fragment {fragmentIdx + 1}/{fragmentsCount} of transfer {transferId} for {tickNumber}");
            
            // Rejects a null id or data, a non-positive count and an index outside 0 to
            // fragmentsCount - 1 before touching any state.
            if (transferId == null || saveDataFragment == null || fragmentsCount <= 0 ||
                fragmentIdx < 0 || fragmentIdx >= fragmentsCount)
            {
                NetLogger.LogError(
                    $"Ignoring save game fragment {fragmentIdx + 1}/{fragmentsCount} of transfer {transferId}");
                return;
            }

            if (!transfers.ContainsKey(transferId))
            {
                // The first fragment of a transfer fixes its fragment count.
                transfers[transferId] = new byte[fragmentsCount][];
            }

            var fragments = transfers[transferId];
            // A later fragment that disagrees with that count is dropped; a repeated index simply
            // overwrites the earlier fragment.
            if (fragments.Length != fragmentsCount)
            {
                NetLogger.LogError(
                    $"Ignoring save game fragment {fragmentIdx + 1}/{fragmentsCount} of transfer {transferId}, expected {fragments.Length} fragments");
                return;
            }

            fragments[fragmentIdx] = saveDataFragment;

            if (fragments.Any(b => b == null))
            {
                return;
            }
            
            NetLogger.LogInformation($"Received full save game for {tickNumber}");

            // received all fragments
            var savedGameData = fragments.SelectMany(b => b).ToArray();
            var savedGame = Context.Ctx.Deps.StorageController.DeserializeSave(savedGameData);

            transfers.Remove(transferId);

            // Setting loading blocks FixedUpdate, and clearing simulationRunning keeps
            // IncreaseSimulationTick idle until the coroutine finishes.
            loading = true;
            simulationRunning = false;

            StartCoroutine(SyncGameStateInternal(savedGame, editedContracts, instantiatedBlueprints, tickNumber));
        }
            
        /// <summary>
        /// Waits for the scene load, then resumes the simulation at the save's tick and restores
        /// each player's edited contract and instantiated blueprint from their UUIDs.
        /// </summary>
        private System.Collections.IEnumerator SyncGameStateInternal(Game.SavedGame savedGame, 
            Dictionary<RailRoutePlayer, String> editedContracts, 
            Dictionary<RailRoutePlayer, String> instantiatedBlueprints,
            long tickNumber)
        {
            yield return Context.Ctx.Deps.SceneController.LoadSavedGameInMultiplayer(savedGame);

            loading = false;
            simulationRunning = true;
            // Both counters resume from the save's tick.
            simulationTick = lastFinishedTick = tickNumber;
            
            foreach (var (player,editedContractUuid) in editedContracts)
            {
                // SingleOrDefault yields null when no contract has the UUID and throws if more
                // than one does.
                player.EditedContract = editedContractUuid != null 
                    ? Context.Ctx.Deps.ContractController.Contracts.SingleOrDefault(c => c.Uuid == editedContractUuid) 
                    : null;
                
                // The indexer throws if a player from editedContracts is missing here, so every
                // key of editedContracts must also be in instantiatedBlueprints.
                var instantiatedBlueprintUuid = instantiatedBlueprints[player];
                player.InstantiatedBlueprint = instantiatedBlueprintUuid != null 
                    ? Context.Ctx.Deps.ContractController.Contracts.SingleOrDefault(c => c.Uuid == instantiatedBlueprintUuid) 
                    : null;
            }

            NetLogger.LogInformation("Loaded save game, simulation is running at tick {SimulationTick}", simulationTick);
        }

        // ReSharper disable once InconsistentNaming
        [TargetRpc]
        public void RecvSendCommandTargetClientRpc(NetworkConnection target, CommandEnvelope envelope)
        {
            // Sent by Mirror to this one connection; the host, and a client not yet accepting
            // commands, drop it.
            if (isServer || !acceptingCommands)
                return;

            commandQueue.Enqueue(envelope);
        }

        // ReSharper disable once InconsistentNaming
        [ClientRpc]
        public void RecvSendCommandClientRpc(CommandEnvelope envelope)
        {
            // Same queuing as the targeted variant, for commands broadcast to every client.
            if (isServer || !acceptingCommands)
                return;

            commandQueue.Enqueue(envelope);
        }
    }
}
