using System;
using System.IO;
using System.Linq;
using Game;
using Game.Building;
using Game.Contract;
using Game.Level;
using Game.Maintenance.Routes;
using Game.Railroad;
using static Game.Schedule.StationVisit;
using Game.Shunting;
using Game.Train;
using Game.TransportDemand;
using JetBrains.Annotations;
using Mirror;
using MessagePack;
using Multiplayer;
using Multiplayer.Commands;
using NetLogging;
using UnityEngine;

namespace Utils.Extensions
{
    [UsedImplicitly]
    public static class SerializationExtensions
    {
        /// <summary>
        /// Wire layout: envelope id, tick, command type id, nullable sender netId, revoked flag,
        /// then the command's own bytes as one length-prefixed block. ReadCommandEnvelope consumes
        /// them in the same order.
        /// </summary>
        [UsedImplicitly]
        public static void WriteCommandEnvelope(this NetworkWriter writer, CommandEnvelope envelope)
        {
            float start = Time.realtimeSinceStartup;
            writer.WriteString(envelope.Id);
            writer.WriteLong(envelope.Tick);
            writer.WriteString(CommandEnvelope.IdsByType[envelope.Command.GetType()]);
            // Commands without a sender write a null netId, which tells the reader to skip the
            // player lookup.
            writer.WriteLongNullable(envelope.Sender?.netId);
            writer.WriteBool(envelope.Revoked);
            // Serialize the command-specific data
            NetworkWriterPooled cmdWriter = NetworkWriterPool.Get();
            envelope.Command.NetworkSerialize(cmdWriter);
            ArraySegment<byte> cmdData = cmdWriter.ToArraySegment();
            writer.WriteBytesAndSize(cmdData.Array, cmdData.Offset, cmdData.Count);
            // Logs the time elapsed since the realtimeSinceStartup value taken on entry, labelled
            // with the command type.
            NetLogger.LogTime(start, envelope.Command.GetType().Name + ".Write");
        }

        /// <summary>
        /// Creates an empty command from its type id and attaches the sender, looked up by netId.
        /// The sender is null if that player is not in this peer's roster. The command's own fields
        /// are not parsed here; their bytes are kept as CommandSerializedData.
        /// </summary>
        [UsedImplicitly]
        public static CommandEnvelope ReadCommandEnvelope(this NetworkReader reader)
        {
            float start = Time.realtimeSinceStartup;
            string id = reader.ReadString();
            long tick = reader.ReadLong();
            string commandId = reader.ReadString();
            long? senderNetId = reader.ReadLongNullable();
            // Activator.CreateInstance needs a public parameterless constructor on every command
            // type registered in TypesById.
            ICommand command = (ICommand)Activator.CreateInstance(CommandEnvelope.TypesById[commandId]);
            if (senderNetId.HasValue)
            {
                command.Commander = Game.Context.Ctx.Deps.RailRouteNetworkManager.GetPlayer(senderNetId.Value);
            }
            bool revoked = reader.ReadBool();
            byte[] commandSerializedData = reader.ReadBytesAndSize();
            NetLogger.LogTime(start, command.GetType().Name + ".Read");
            return new CommandEnvelope
            {
                Id = id,
                Command = command,
                Revoked = revoked,
                Tick = tick,
                CommandSerializedData = commandSerializedData,
            };
        }

        /// <summary>
        /// Sends only a node flag and a name, and originalName takes precedence over the object's
        /// current Name. A null object with no originalName writes "", which ReadModelObjectRef
        /// turns back into default.
        /// </summary>
        [UsedImplicitly]
        public static void WriteModelObjectRef(this NetworkWriter writer, IModelObject modelObject, string originalName = null)
        {
            writer.WriteBool(modelObject is Node);
            writer.WriteString(originalName ?? modelObject?.Name ?? "");
        }

        /// <summary>
        /// Resolves by name on this peer. Nodes come from NodeRepository; everything else comes
        /// from a linear search of placed objects for the first matching Name. If nothing is found
        /// it logs and returns null; a found object that is not a T makes the cast throw
        /// InvalidCastException.
        /// </summary>
        [UsedImplicitly]
        public static T ReadModelObjectRef<T>(this NetworkReader reader) where T : IModelObject
        {
            bool isNode = reader.ReadBool();
            string name = reader.ReadString();
            if (name == "")
            {
                return default;
            }
            IModelObject modelObject;
            if (!isNode)
            {
                modelObject = Game.Context.Ctx.Deps.PlaceableController.GetModelObjectsOfType<IModelObject>().FirstOrDefault(placed => placed.Name == name);
            }
            else
            {
                Node node = Game.Context.Ctx.Deps.NodeRepository.GetNodeByName(name);
                modelObject = node;
            }
            if (modelObject == null)
            {
                Debug.Log("ModelObject " + name + " not found.");
            }

            return (T)modelObject;
        }

        /// <summary>
        /// Sends full state rather than a reference: a presence flag, then a SavedModelObject
        /// snapshot as MessagePack bytes.
        /// </summary>
        [UsedImplicitly]
        public static void WriteModelObject(this NetworkWriter writer, IModelObject modelObject)
        {
            writer.WriteBool(modelObject != null);
            if (modelObject == null)
            {
                return;
            }
            SavedModelObject savedModelObject = new(modelObject);
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, savedModelObject, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        /// <summary>
        /// Builds a new local object from the snapshot with Create; LoadState is applied only when
        /// the result is a Node.
        /// </summary>
        [UsedImplicitly]
        public static IModelObject ReadModelObject(this NetworkReader reader)
        {
            bool notNull = reader.ReadBool();
            if (!notNull)
            {
                return null;
            }
            // Use unified Create() + LoadState() approach
            byte[] data = reader.ReadBytesAndSize();
            SavedModelObject savedModelObject = MessagePackSerializer.Deserialize<SavedModelObject>(data, StorageController.MessagePackOptions);
            IModelObject modelObject = savedModelObject.Create();
            if (modelObject is Node node)
            {
                savedModelObject.LoadState(node);
            }
            return modelObject;
        }

        /// <summary>
        /// Same presence-flag plus MessagePack layout as WriteModelObject, and it is read back as
        /// the ISavedNodeState interface.
        /// </summary>
        [UsedImplicitly]
        public static void WriteSavedNodeState(this NetworkWriter writer, ISavedNodeState savedNodeState)
        {
            writer.WriteBool(savedNodeState != null);
            if (savedNodeState == null)
            {
                return;
            }
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, savedNodeState, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static ISavedNodeState ReadSavedNodeState(this NetworkReader reader)
        {
            bool notNull = reader.ReadBool();
            if (!notNull)
            {
                return null;
            }
            byte[] data = reader.ReadBytesAndSize();
            return MessagePackSerializer.Deserialize<ISavedNodeState>(data, StorageController.MessagePackOptions);
        }

        /// <summary>
        /// The train travels as its Uuid alone, so train must not be null here, unlike in the
        /// contract and station writers.
        /// </summary>
        [UsedImplicitly]
        public static void WriteTrain(this NetworkWriter writer, Train train)
        {
            writer.WriteString(train.Uuid);
        }

        [UsedImplicitly]
        public static Train ReadTrain(this NetworkReader reader)
        {
            string trainUuid = reader.ReadString();
            // Resolves against this peer's TrainRepository; an unknown uuid yields whatever
            // GetTrainByUuid returns for it.
            return Game.Context.Ctx.Deps.TrainRepository.GetTrainByUuid(trainUuid);
        }

        /// <summary>
        /// A null contract writes a null string, which Mirror's ReadString gives back as null.
        /// </summary>
        [UsedImplicitly]
        public static void WriteContractReference(this NetworkWriter writer, Contract contract)
        {
            writer.WriteString(contract?.Uuid);
        }

        [UsedImplicitly]
        public static Contract ReadContractReference(this NetworkReader reader)
        {
            string contractUuid = reader.ReadString();
            if (contractUuid == null)
            {
                return null;
            }
            // SingleOrDefault returns null when no contract has this uuid and throws if two share
            // it.
            return Game.Context.Ctx.Deps.ContractController.Contracts.SingleOrDefault(c => c.Uuid == contractUuid);
        }

        /// <summary>
        /// The parent contract reference goes first, then the leg uuid, so the reader searches only
        /// that contract's legs.
        /// </summary>
        [UsedImplicitly]
        public static void WriteContractLegReference(this NetworkWriter writer, ContractLeg contractLeg)
        {
            writer.WriteContractReference(contractLeg?.Contract);
            writer.WriteString(contractLeg?.Uuid);
        }

        [UsedImplicitly]
        public static ContractLeg ReadContractLegReference(this NetworkReader reader)
        {
            Contract contract = reader.ReadContractReference();
            // The leg uuid is consumed before the null check so the reader stays aligned even when
            // the contract is unknown locally.
            string legUuid = reader.ReadString();
            if (contract == null)
            {
                return null;
            }
            return contract.Legs.SingleOrDefault(c => c.Uuid == legUuid);
        }

        /// <summary>
        /// Unlike WriteModelObject there is no presence flag; a null list is written as MessagePack
        /// nil and reads back as null.
        /// </summary>
        [UsedImplicitly]
        public static void WriteSavedStationVisits(this NetworkWriter writer, System.Collections.Generic.List<SavedStationVisit> schedule)
        {
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, schedule, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static System.Collections.Generic.List<SavedStationVisit> ReadSavedStationVisits(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            return MessagePackSerializer.Deserialize<System.Collections.Generic.List<SavedStationVisit>>(data, StorageController.MessagePackOptions);
        }

        [UsedImplicitly]
        public static void WriteTrainComposition(this NetworkWriter writer, System.Collections.Generic.List<Vehicle> trainComposition)
        {
            using MemoryStream stream = new();
            // Each Vehicle is converted to SavedVehicle as MessagePack enumerates the lazy Select,
            // so trainComposition must not be null. The reader calls Load on each entry, building
            // new Vehicle objects rather than finding existing ones.
            MessagePackSerializer.Serialize(stream, trainComposition.Select(v => new Vehicle.SavedVehicle(v)), StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static System.Collections.Generic.List<Vehicle> ReadTrainComposition(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            return
                MessagePackSerializer.Deserialize<System.Collections.Generic.List<Vehicle.SavedVehicle>>(data, StorageController.MessagePackOptions)
                    .Select(v => v.Load()).ToList();
        }

        [UsedImplicitly]
        public static void WriteSavedTrain(this NetworkWriter writer, TrainRepository.SavedTrainFull savedTrain)
        {
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, savedTrain, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static TrainRepository.SavedTrainFull ReadSavedTrain(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            return MessagePackSerializer.Deserialize<TrainRepository.SavedTrainFull>(data, StorageController.MessagePackOptions);
        }

        [UsedImplicitly]
        public static void WriteShuntingCommand(this NetworkWriter writer, IShuntingCommand shuntingCommand)
        {
            using MemoryStream stream = new();
            // A null command is encoded as nil, and ReadShuntingCommand turns that back into null
            // through ?.Load().
            MessagePackSerializer.Serialize(stream, shuntingCommand?.GetSavedShuntingCommand(), StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static IShuntingCommand ReadShuntingCommand(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            IShuntingCommand.SavedShuntingCommand savedShuntingCommand = MessagePackSerializer.Deserialize<IShuntingCommand.SavedShuntingCommand>(data, StorageController.MessagePackOptions);
            return savedShuntingCommand?.Load();
        }

        /// <summary>
        /// Same length-prefixed MessagePack layout as the other Saved* writers; the reader returns
        /// the saved form, not a live TransportDemand.
        /// </summary>
        [UsedImplicitly]
        public static void WriteTransportDemand(this NetworkWriter writer, TransportDemand.SavedTransportDemand transportDemand)
        {
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, transportDemand, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static TransportDemand.SavedTransportDemand ReadTransportDemand(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            return MessagePackSerializer.Deserialize<TransportDemand.SavedTransportDemand>(data, StorageController.MessagePackOptions);
        }

        [UsedImplicitly]
        public static void WriteSavedContract(this NetworkWriter writer, Contract.SavedContract savedContract)
        {
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, savedContract, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static Contract.SavedContract ReadSavedContract(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            return MessagePackSerializer.Deserialize<Contract.SavedContract>(data, StorageController.MessagePackOptions);
        }

        [UsedImplicitly]
        public static void WriteSavedServiceRoute(this NetworkWriter writer, SavedServiceRoute savedServiceRoute)
        {
            using MemoryStream stream = new();
            MessagePackSerializer.Serialize(stream, savedServiceRoute, StorageController.MessagePackOptions);
            writer.WriteBytesAndSize(stream.ToArray());
        }

        [UsedImplicitly]
        public static SavedServiceRoute ReadSavedServiceRoute(this NetworkReader reader)
        {
            byte[] data = reader.ReadBytesAndSize();
            return MessagePackSerializer.Deserialize<SavedServiceRoute>(data, StorageController.MessagePackOptions);
        }

        [UsedImplicitly]
        public static void WriteStation(this NetworkWriter writer, Station station)
        {
            // A station travels as its LevelChar only; a null station writes a null char, which
            // ReadStation turns back into null.
            writer.WriteCharNullable(station?.LevelChar);
        }

        [UsedImplicitly]
        public static Station ReadStation(this NetworkReader reader)
        {
            char? stationLevelChar = reader.ReadCharNullable();
            if (!stationLevelChar.HasValue)
            {
                return null;
            }
            // The char is resolved through this peer's StationRepository, so sender and receiver
            // must share the same station references.
            return Game.Context.Ctx.Deps.StationRepository.GetStationByRef(stationLevelChar.Value);
        }
    }
}
