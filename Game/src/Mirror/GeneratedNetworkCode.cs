/*
 * Converts a fixed set of network message structs, two enums and many built-in, Unity and game
 * types to and from bytes, then registers those converters so that code asking for a `Writer<T>`
 * or `Reader<T>` finds one. Each message type has a read function and a write function that walk
 * its fields in the same order. Fixed-size values go as raw values, integers and ids mostly as
 * variable-length numbers, enums as one byte, and byte payloads with a length prefix.
 * `InitReadWriters` ties it all together by storing each function in the static delegate field of
 * the generic `Writer<T>` or `Reader<T>` class for its type. Because that field exists once per
 * closed generic type, a lookup only hits when the requested type matches the registered one
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Static holder for paired read and write functions, one pair per message type. Each pair must
    /// stay in step: the read function has to take fields in the same order and with the same
    /// encodings as the write function, or every value after the first mismatch is read from the
    /// wrong bytes.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class GeneratedNetworkCode
    {
        // Automatic type serializers for 'TimeSnapshotMessage'
        public static TimeSnapshotMessage _Read_Mirror_TimeSnapshotMessage(NetworkReader reader)
        {
            // The message has no fields on the wire, so reading takes no bytes. The reader's
            // position does not move, and the next value in the buffer is read straight after. The
            // result is a new instance with every field at its default.
            TimeSnapshotMessage value = new TimeSnapshotMessage{};
            return value;
        }
        /// <summary>
        /// Writes zero bytes. Its read function must also take zero bytes; if either side starts
        /// carrying a field, the other must change with it.
        /// </summary>
        public static void _Write_Mirror_TimeSnapshotMessage(NetworkWriter writer, TimeSnapshotMessage value)
        {
         }


        // Automatic type serializers for 'ReadyMessage'
        public static ReadyMessage _Read_Mirror_ReadyMessage(NetworkReader reader)
        {
            // Same empty-body pattern as the message above: no bytes are read, and a default
            // instance is returned.
            ReadyMessage value = new ReadyMessage{};
            return value;
        }
        public static void _Write_Mirror_ReadyMessage(NetworkWriter writer, ReadyMessage value)
        {
         }


        // Automatic type serializers for 'NotReadyMessage'
        public static NotReadyMessage _Read_Mirror_NotReadyMessage(NetworkReader reader)
        {
            // Empty body again; the reader position is left unchanged.
            NotReadyMessage value = new NotReadyMessage{};
            return value;
        }
        public static void _Write_Mirror_NotReadyMessage(NetworkWriter writer, NotReadyMessage value)
        {
         }


        // Automatic type serializers for 'AddPlayerMessage'
        public static AddPlayerMessage _Read_Mirror_AddPlayerMessage(NetworkReader reader)
        {
            // Empty body; any field added to this message later needs matching lines in both this
            // function and its writer.
            AddPlayerMessage value = new AddPlayerMessage{};
            return value;
        }
        public static void _Write_Mirror_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage value)
        {
         }


        // Automatic type serializers for 'SceneMessage'
        public static SceneMessage _Read_Mirror_SceneMessage(NetworkReader reader)
        {
            SceneMessage value = new SceneMessage{};
            // Fields come back in the writer's order: the scene name string, then one operation
            // byte, then the flag. Swapping any two of these on only one side shifts every later
            // read.
            value.sceneName = NetworkReaderExtensions.ReadString(reader);
            // Delegates to the enum reader below, which takes exactly one byte.
            value.sceneOperation = _Read_Mirror_SceneOperation(reader);
            // The flag is read last, so it comes after the variable-length string and the one-byte
            // operation.
            value.customHandling = NetworkReaderExtensions.ReadBool(reader);
            return value;
        }
        public static void _Write_Mirror_SceneMessage(NetworkWriter writer, SceneMessage value)
        {
            // The string goes first; its own encoding sets how many bytes the reader skips before
            // reaching the operation byte.
            NetworkWriterExtensions.WriteString(writer, value.sceneName);
            _Write_Mirror_SceneOperation(writer, value.sceneOperation);
            NetworkWriterExtensions.WriteBool(writer, value.customHandling);
        }


        // Automatic type serializers for 'SceneOperation'
        public static SceneOperation _Read_Mirror_SceneOperation(NetworkReader reader)
        {
            // Any byte value is cast to the enum with no range check. A byte that matches no
            // declared member still yields an enum value holding that number.
            return (SceneOperation) reader.ReadByte();
        }

        public static void _Write_Mirror_SceneOperation(NetworkWriter writer, SceneOperation value)
        {
            // Only the low eight bits survive the byte cast. A member with value 2 travels as the
            // single byte 0x02, and values outside 0–255 cannot round-trip.
            writer.WriteByte((byte)value);
        }


        // Automatic type serializers for 'CommandMessage'
        public static CommandMessage _Read_Mirror_CommandMessage(NetworkReader reader)
        {
            CommandMessage value = new CommandMessage{};
            // The net id is read as a variable-length unsigned number, so small ids take fewer
            // bytes than large ones.
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            // The component index is one byte, so values from 0 to 255 can be sent.
            value.componentIndex = NetworkReaderExtensions.ReadByte(reader);
            // The function hash is a fixed two-byte unsigned value covering 0 to 65535.
            value.functionHash = NetworkReaderExtensions.ReadUShort(reader);
            // The payload comes last and carries its own length prefix, so the reader knows how
            // many bytes belong to it.
            value.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return value;
        }
        /// <summary>
        /// Writes net id, component index, function hash and payload in the order the reader
        /// expects. The field layout is the same as the RpcMessage pair below, so the bytes alone
        /// do not show which of the two was sent.
        /// </summary>
        public static void _Write_Mirror_CommandMessage(NetworkWriter writer, CommandMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteByte(writer, value.componentIndex);
            NetworkWriterExtensions.WriteUShort(writer, value.functionHash);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }


        // Automatic type serializers for 'RpcMessage'
        public static RpcMessage _Read_Mirror_RpcMessage(NetworkReader reader)
        {
            // Same four-field layout as CommandMessage: variable-length net id, one-byte component
            // index, two-byte hash, then length-prefixed payload.
            RpcMessage value = new RpcMessage{};
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            value.componentIndex = NetworkReaderExtensions.ReadByte(reader);
            value.functionHash = NetworkReaderExtensions.ReadUShort(reader);
            value.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return value;
        }
        /// <summary>
        /// Must emit the four fields in exactly the order that `_Read_Mirror_RpcMessage` consumes
        /// them.
        /// </summary>
        public static void _Write_Mirror_RpcMessage(NetworkWriter writer, RpcMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteByte(writer, value.componentIndex);
            NetworkWriterExtensions.WriteUShort(writer, value.functionHash);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }


        // Automatic type serializers for 'SpawnMessage'
        public static SpawnMessage _Read_Mirror_SpawnMessage(NetworkReader reader)
        {
            SpawnMessage value = new SpawnMessage{};
            // The read order is net id, two flags, scene id, asset id, position, rotation, scale
            // and payload. The writer below uses the same order.
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            // The local-player flag comes before the owner flag here. ChangeOwnerMessage uses the
            // reverse order, so the two layouts must not be confused when editing either one.
            value.isLocalPlayer = NetworkReaderExtensions.ReadBool(reader);
            value.isOwner = NetworkReaderExtensions.ReadBool(reader);
            // The scene id is a 64-bit value read in variable-length form. The asset id that
            // follows is a 32-bit variable-length value.
            value.sceneId = NetworkReaderExtensions.ReadVarULong(reader);
            value.assetId = NetworkReaderExtensions.ReadVarUInt(reader);
            // Position, rotation and scale are Unity float structs of three, four and three
            // floats. The rotation sits between the two vectors in both reader and writer.
            value.position = NetworkReaderExtensions.ReadVector3(reader);
            value.rotation = NetworkReaderExtensions.ReadQuaternion(reader);
            value.scale = NetworkReaderExtensions.ReadVector3(reader);
            // The payload is last and length-prefixed, so whatever it holds cannot spill into the
            // fields before it.
            value.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return value;
        }
        public static void _Write_Mirror_SpawnMessage(NetworkWriter writer, SpawnMessage value)
        {
            // The write order is the mirror of `_Read_Mirror_SpawnMessage`. Any change to one list
            // needs the same change in the other.
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteBool(writer, value.isLocalPlayer);
            NetworkWriterExtensions.WriteBool(writer, value.isOwner);
            NetworkWriterExtensions.WriteVarULong(writer, value.sceneId);
            NetworkWriterExtensions.WriteVarUInt(writer, value.assetId);
            NetworkWriterExtensions.WriteVector3(writer, value.position);
            NetworkWriterExtensions.WriteQuaternion(writer, value.rotation);
            NetworkWriterExtensions.WriteVector3(writer, value.scale);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }


        // Automatic type serializers for 'ChangeOwnerMessage'
        public static ChangeOwnerMessage _Read_Mirror_ChangeOwnerMessage(NetworkReader reader)
        {
            ChangeOwnerMessage value = new ChangeOwnerMessage{};
            // The order is net id, owner flag, then local-player flag. This differs from
            // SpawnMessage, where the local-player flag comes first.
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            value.isOwner = NetworkReaderExtensions.ReadBool(reader);
            value.isLocalPlayer = NetworkReaderExtensions.ReadBool(reader);
            return value;
        }
        public static void _Write_Mirror_ChangeOwnerMessage(NetworkWriter writer, ChangeOwnerMessage value)
        {
            // Flags are written owner first, then local player, to match
            // `_Read_Mirror_ChangeOwnerMessage`.
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteBool(writer, value.isOwner);
            NetworkWriterExtensions.WriteBool(writer, value.isLocalPlayer);
        }


        // Automatic type serializers for 'ObjectSpawnStartedMessage'
        public static ObjectSpawnStartedMessage _Read_Mirror_ObjectSpawnStartedMessage(NetworkReader reader)
        {
            // Empty body: no bytes are consumed.
            ObjectSpawnStartedMessage value = new ObjectSpawnStartedMessage{};
            return value;
        }
        public static void _Write_Mirror_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value)
        {
         }


        // Automatic type serializers for 'ObjectSpawnFinishedMessage'
        public static ObjectSpawnFinishedMessage _Read_Mirror_ObjectSpawnFinishedMessage(NetworkReader reader)
        {
            // Empty body: no bytes are consumed, and a default instance is returned.
            ObjectSpawnFinishedMessage value = new ObjectSpawnFinishedMessage{};
            return value;
        }
        public static void _Write_Mirror_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value)
        {
         }


        // Automatic type serializers for 'ObjectDestroyMessage'
        public static ObjectDestroyMessage _Read_Mirror_ObjectDestroyMessage(NetworkReader reader)
        {
            ObjectDestroyMessage value = new ObjectDestroyMessage{};
            // The only field is the variable-length net id.
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            return value;
        }
        public static void _Write_Mirror_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
        }


        // Automatic type serializers for 'ObjectHideMessage'
        public static ObjectHideMessage _Read_Mirror_ObjectHideMessage(NetworkReader reader)
        {
            ObjectHideMessage value = new ObjectHideMessage{};
            // Same single-field layout as ObjectDestroyMessage, so the two are told apart only by
            // their type, not by their bytes.
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            return value;
        }
        public static void _Write_Mirror_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
        }


        // Automatic type serializers for 'EntityStateMessage'
        public static EntityStateMessage _Read_Mirror_EntityStateMessage(NetworkReader reader)
        {
            EntityStateMessage value = new EntityStateMessage{};
            // The net id comes first, then the length-prefixed payload. The reader needs the
            // prefix to know where the payload stops.
            value.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            value.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return value;
        }
        public static void _Write_Mirror_EntityStateMessage(NetworkWriter writer, EntityStateMessage value)
        {
            // The write order matches the reader: net id, then payload with its size.
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }


        // Automatic type serializers for 'NetworkPingMessage'
        public static NetworkPingMessage _Read_Mirror_NetworkPingMessage(NetworkReader reader)
        {
            NetworkPingMessage value = new NetworkPingMessage{};
            // Two doubles read in order, local time then adjusted predicted time. Swapping them on
            // one side would silently swap their meanings, because both have the same size.
            value.localTime = NetworkReaderExtensions.ReadDouble(reader);
            value.predictedTimeAdjusted = NetworkReaderExtensions.ReadDouble(reader);
            return value;
        }
        public static void _Write_Mirror_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage value)
        {
            // Each double is written in the same order the reader takes them.
            NetworkWriterExtensions.WriteDouble(writer, value.localTime);
            NetworkWriterExtensions.WriteDouble(writer, value.predictedTimeAdjusted);
        }


        // Automatic type serializers for 'NetworkPongMessage'
        public static NetworkPongMessage _Read_Mirror_NetworkPongMessage(NetworkReader reader)
        {
            NetworkPongMessage value = new NetworkPongMessage{};
            // Three doubles in a fixed order. Since they share one type, a reordering would not
            // fail; it would only mislabel the values.
            value.localTime = NetworkReaderExtensions.ReadDouble(reader);
            value.predictionErrorUnadjusted = NetworkReaderExtensions.ReadDouble(reader);
            value.predictionErrorAdjusted = NetworkReaderExtensions.ReadDouble(reader);
            return value;
        }
        public static void _Write_Mirror_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage value)
        {
            // The write order is local time, unadjusted error, then adjusted error, matching
            // `_Read_Mirror_NetworkPongMessage`.
            NetworkWriterExtensions.WriteDouble(writer, value.localTime);
            NetworkWriterExtensions.WriteDouble(writer, value.predictionErrorUnadjusted);
            NetworkWriterExtensions.WriteDouble(writer, value.predictionErrorAdjusted);
        }


        // Automatic type serializers for 'PlayerContext'
        public static void _Write_Multiplayer_PlayerContext(NetworkWriter writer, Multiplayer.PlayerContext value)
        {
            // The enum goes as one byte, so only its low eight bits are kept. A member with value
            // 1 is sent as 0x01.
            writer.WriteByte((byte)value);
         }
        public static Multiplayer.PlayerContext _Read_Multiplayer_PlayerContext(NetworkReader reader)
        {
            // Any byte becomes a PlayerContext with no check, including numbers that name no
            // declared member.
            return (Multiplayer.PlayerContext) reader.ReadByte();
        }


        // Initialize ReadWriter's for custom md and extension behaviours
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Unity calls this method before the first scene loads, so the delegates below are in
            // place before any scene object can send or receive. Each line stores a function in
            // the static field of `Writer<T>` or `Reader<T>` for one exact type. A second
            // assignment to the same field replaces the first.
            Writer<System.Byte>.write = NetworkWriterExtensions.WriteByte;
            Writer<System.Nullable<System.Byte>>.write = NetworkWriterExtensions.WriteByteNullable;
            Writer<System.SByte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<System.Nullable<System.SByte>>.write = NetworkWriterExtensions.WriteSByteNullable;
            Writer<System.Char>.write = NetworkWriterExtensions.WriteChar;
            Writer<System.Nullable<System.Char>>.write = NetworkWriterExtensions.WriteCharNullable;
            Writer<System.Boolean>.write = NetworkWriterExtensions.WriteBool;
            Writer<System.Nullable<System.Boolean>>.write = NetworkWriterExtensions.WriteBoolNullable;
            Writer<System.Int16>.write = NetworkWriterExtensions.WriteShort;
            Writer<System.Nullable<System.Int16>>.write = NetworkWriterExtensions.WriteShortNullable;
            Writer<System.UInt16>.write = NetworkWriterExtensions.WriteUShort;
            Writer<System.Nullable<System.UInt16>>.write = NetworkWriterExtensions.WriteUShortNullable;
            // Plain `int` is routed to the variable-length writer, so generic writes of `int` use
            // that encoding rather than a fixed four bytes.
            Writer<System.Int32>.write = NetworkWriterExtensions.WriteVarInt;
            // `Nullable<T>` is a different closed type from `T`, so each nullable form needs its
            // own entry. Without one, a lookup for `int?` finds nothing, even though `int` is
            // registered.
            Writer<System.Nullable<System.Int32>>.write = NetworkWriterExtensions.WriteIntNullable;
            Writer<System.UInt32>.write = NetworkWriterExtensions.WriteVarUInt;
            Writer<System.Nullable<System.UInt32>>.write = NetworkWriterExtensions.WriteUIntNullable;
            Writer<System.Int64>.write = NetworkWriterExtensions.WriteVarLong;
            Writer<System.Nullable<System.Int64>>.write = NetworkWriterExtensions.WriteLongNullable;
            Writer<System.UInt64>.write = NetworkWriterExtensions.WriteVarULong;
            Writer<System.Nullable<System.UInt64>>.write = NetworkWriterExtensions.WriteULongNullable;
            Writer<System.Single>.write = NetworkWriterExtensions.WriteFloat;
            Writer<System.Nullable<System.Single>>.write = NetworkWriterExtensions.WriteFloatNullable;
            Writer<System.Double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<System.Nullable<System.Double>>.write = NetworkWriterExtensions.WriteDoubleNullable;
            Writer<System.Decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<System.Nullable<System.Decimal>>.write = NetworkWriterExtensions.WriteDecimalNullable;
            // Strings use the same string writer that SceneMessage calls directly, so the two
            // paths produce identical bytes.
            Writer<System.String>.write = NetworkWriterExtensions.WriteString;
            // Byte arrays and byte segments are both written with a size prefix. The matching
            // readers must be the size-aware variants set further down.
            Writer<System.Byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            Writer<System.ArraySegment<System.Byte>>.write = NetworkWriterExtensions.WriteArraySegmentAndSize;
            Writer<System.Type>.write = NetworkWriterExtensions.WriteType;
            Writer<UnityEngine.Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<System.Nullable<UnityEngine.Vector2>>.write = NetworkWriterExtensions.WriteVector2Nullable;
            Writer<UnityEngine.Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<System.Nullable<UnityEngine.Vector3>>.write = NetworkWriterExtensions.WriteVector3Nullable;
            Writer<UnityEngine.Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<System.Nullable<UnityEngine.Vector4>>.write = NetworkWriterExtensions.WriteVector4Nullable;
            Writer<UnityEngine.Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<System.Nullable<UnityEngine.Vector2Int>>.write = NetworkWriterExtensions.WriteVector2IntNullable;
            Writer<UnityEngine.Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<System.Nullable<UnityEngine.Vector3Int>>.write = NetworkWriterExtensions.WriteVector3IntNullable;
            Writer<UnityEngine.Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<System.Nullable<UnityEngine.Color>>.write = NetworkWriterExtensions.WriteColorNullable;
            Writer<UnityEngine.Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<System.Nullable<UnityEngine.Color32>>.write = NetworkWriterExtensions.WriteColor32Nullable;
            Writer<UnityEngine.Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<System.Nullable<UnityEngine.Quaternion>>.write = NetworkWriterExtensions.WriteQuaternionNullable;
            Writer<UnityEngine.Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<System.Nullable<UnityEngine.Rect>>.write = NetworkWriterExtensions.WriteRectNullable;
            Writer<UnityEngine.Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<System.Nullable<UnityEngine.Plane>>.write = NetworkWriterExtensions.WritePlaneNullable;
            Writer<UnityEngine.Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<System.Nullable<UnityEngine.Ray>>.write = NetworkWriterExtensions.WriteRayNullable;
            Writer<UnityEngine.LayerMask>.write = NetworkWriterExtensions.WriteLayerMask;
            Writer<System.Nullable<UnityEngine.LayerMask>>.write = NetworkWriterExtensions.WriteLayerMaskNullable;
            Writer<UnityEngine.Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<System.Nullable<UnityEngine.Matrix4x4>>.write = NetworkWriterExtensions.WriteMatrix4x4Nullable;
            Writer<System.Guid>.write = NetworkWriterExtensions.WriteGuid;
            Writer<System.Nullable<System.Guid>>.write = NetworkWriterExtensions.WriteGuidNullable;
            // Unity scene objects and components are registered here so that fields of these types
            // can be written through the generic lookup.
            Writer<Mirror.NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<Mirror.NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<UnityEngine.Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<UnityEngine.GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            Writer<System.Uri>.write = NetworkWriterExtensions.WriteUri;
            Writer<UnityEngine.Texture2D>.write = NetworkWriterExtensions.WriteTexture2D;
            Writer<UnityEngine.Sprite>.write = NetworkWriterExtensions.WriteSprite;
            Writer<System.DateTime>.write = NetworkWriterExtensions.WriteDateTime;
            Writer<System.Nullable<System.DateTime>>.write = NetworkWriterExtensions.WriteDateTimeNullable;
            // Each message type is wired to its write function above. Message code can then reach
            // them through `Writer<T>` without naming the functions.
            Writer<TimeSnapshotMessage>.write = _Write_Mirror_TimeSnapshotMessage;
            Writer<ReadyMessage>.write = _Write_Mirror_ReadyMessage;
            Writer<NotReadyMessage>.write = _Write_Mirror_NotReadyMessage;
            Writer<AddPlayerMessage>.write = _Write_Mirror_AddPlayerMessage;
            Writer<SceneMessage>.write = _Write_Mirror_SceneMessage;
            Writer<SceneOperation>.write = _Write_Mirror_SceneOperation;
            Writer<CommandMessage>.write = _Write_Mirror_CommandMessage;
            Writer<RpcMessage>.write = _Write_Mirror_RpcMessage;
            Writer<SpawnMessage>.write = _Write_Mirror_SpawnMessage;
            Writer<ChangeOwnerMessage>.write = _Write_Mirror_ChangeOwnerMessage;
            Writer<ObjectSpawnStartedMessage>.write = _Write_Mirror_ObjectSpawnStartedMessage;
            Writer<ObjectSpawnFinishedMessage>.write = _Write_Mirror_ObjectSpawnFinishedMessage;
            Writer<ObjectDestroyMessage>.write = _Write_Mirror_ObjectDestroyMessage;
            Writer<ObjectHideMessage>.write = _Write_Mirror_ObjectHideMessage;
            Writer<EntityStateMessage>.write = _Write_Mirror_EntityStateMessage;
            Writer<NetworkPingMessage>.write = _Write_Mirror_NetworkPingMessage;
            Writer<NetworkPongMessage>.write = _Write_Mirror_NetworkPongMessage;
            // Game-specific types are routed to methods in the project's SerializationExtensions
            // class. Their byte layouts are defined there, and each writer here must pair with the
            // reader registered for the same type below.
            Writer<Multiplayer.Commands.CommandEnvelope>.write = Utils.Extensions.SerializationExtensions.WriteCommandEnvelope;
            Writer<Game.Building.IModelObject>.write = Utils.Extensions.SerializationExtensions.WriteModelObject;
            Writer<Game.Railroad.ISavedNodeState>.write = Utils.Extensions.SerializationExtensions.WriteSavedNodeState;
            Writer<Game.Train.Train>.write = Utils.Extensions.SerializationExtensions.WriteTrain;
            Writer<Game.Contract.Contract>.write = Utils.Extensions.SerializationExtensions.WriteContractReference;
            Writer<Game.Contract.ContractLeg>.write = Utils.Extensions.SerializationExtensions.WriteContractLegReference;
            // This entry is keyed on the exact type `List<SavedStationVisit>`. A value typed as an
            // array or another collection interface does not match it.
            Writer<List<Game.Schedule.StationVisit.SavedStationVisit>>.write = Utils.Extensions.SerializationExtensions.WriteSavedStationVisits;
            // Keyed on `List<Vehicle>` only; the same exact-type rule applies.
            Writer<List<Game.Train.Vehicle>>.write = Utils.Extensions.SerializationExtensions.WriteTrainComposition;
            Writer<Game.TrainRepository.SavedTrainFull>.write = Utils.Extensions.SerializationExtensions.WriteSavedTrain;
            Writer<Game.Shunting.IShuntingCommand>.write = Utils.Extensions.SerializationExtensions.WriteShuntingCommand;
            Writer<Game.TransportDemand.TransportDemand.SavedTransportDemand>.write = Utils.Extensions.SerializationExtensions.WriteTransportDemand;
            Writer<Game.Contract.Contract.SavedContract>.write = Utils.Extensions.SerializationExtensions.WriteSavedContract;
            Writer<Game.Maintenance.Routes.SavedServiceRoute>.write = Utils.Extensions.SerializationExtensions.WriteSavedServiceRoute;
            Writer<Game.Railroad.Station>.write = Utils.Extensions.SerializationExtensions.WriteStation;
            // The PlayerContext enum uses its one-byte writer defined above.
            Writer<Multiplayer.PlayerContext>.write = _Write_Multiplayer_PlayerContext;
            // The reader registrations follow. For every type, the reader must use the same
            // encoding as its writer; for example, a variable-length writer paired with a
            // fixed-width reader would misread every later value.
            Reader<System.Byte>.read = NetworkReaderExtensions.ReadByte;
            Reader<System.Nullable<System.Byte>>.read = NetworkReaderExtensions.ReadByteNullable;
            Reader<System.SByte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<System.Nullable<System.SByte>>.read = NetworkReaderExtensions.ReadSByteNullable;
            Reader<System.Char>.read = NetworkReaderExtensions.ReadChar;
            Reader<System.Nullable<System.Char>>.read = NetworkReaderExtensions.ReadCharNullable;
            Reader<System.Boolean>.read = NetworkReaderExtensions.ReadBool;
            Reader<System.Nullable<System.Boolean>>.read = NetworkReaderExtensions.ReadBoolNullable;
            Reader<System.Int16>.read = NetworkReaderExtensions.ReadShort;
            Reader<System.Nullable<System.Int16>>.read = NetworkReaderExtensions.ReadShortNullable;
            Reader<System.UInt16>.read = NetworkReaderExtensions.ReadUShort;
            Reader<System.Nullable<System.UInt16>>.read = NetworkReaderExtensions.ReadUShortNullable;
            // Matches the variable-length writer set for `int` above.
            Reader<System.Int32>.read = NetworkReaderExtensions.ReadVarInt;
            // Nullable readers are registered separately for the same exact-type reason as the
            // writers.
            Reader<System.Nullable<System.Int32>>.read = NetworkReaderExtensions.ReadIntNullable;
            Reader<System.UInt32>.read = NetworkReaderExtensions.ReadVarUInt;
            Reader<System.Nullable<System.UInt32>>.read = NetworkReaderExtensions.ReadUIntNullable;
            Reader<System.Int64>.read = NetworkReaderExtensions.ReadVarLong;
            Reader<System.Nullable<System.Int64>>.read = NetworkReaderExtensions.ReadLongNullable;
            Reader<System.UInt64>.read = NetworkReaderExtensions.ReadVarULong;
            Reader<System.Nullable<System.UInt64>>.read = NetworkReaderExtensions.ReadULongNullable;
            Reader<System.Single>.read = NetworkReaderExtensions.ReadFloat;
            Reader<System.Nullable<System.Single>>.read = NetworkReaderExtensions.ReadFloatNullable;
            Reader<System.Double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<System.Nullable<System.Double>>.read = NetworkReaderExtensions.ReadDoubleNullable;
            Reader<System.Decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<System.Nullable<System.Decimal>>.read = NetworkReaderExtensions.ReadDecimalNullable;
            // Pairs with the string writer, so strings written through either path read back the
            // same.
            Reader<System.String>.read = NetworkReaderExtensions.ReadString;
            // Size-aware readers pair with the size-prefixed byte writers above.
            Reader<System.Byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<System.ArraySegment<System.Byte>>.read = NetworkReaderExtensions.ReadArraySegmentAndSize;
            Reader<System.Type>.read = NetworkReaderExtensions.ReadType;
            Reader<UnityEngine.Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<System.Nullable<UnityEngine.Vector2>>.read = NetworkReaderExtensions.ReadVector2Nullable;
            Reader<UnityEngine.Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<System.Nullable<UnityEngine.Vector3>>.read = NetworkReaderExtensions.ReadVector3Nullable;
            Reader<UnityEngine.Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<System.Nullable<UnityEngine.Vector4>>.read = NetworkReaderExtensions.ReadVector4Nullable;
            Reader<UnityEngine.Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<System.Nullable<UnityEngine.Vector2Int>>.read = NetworkReaderExtensions.ReadVector2IntNullable;
            Reader<UnityEngine.Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<System.Nullable<UnityEngine.Vector3Int>>.read = NetworkReaderExtensions.ReadVector3IntNullable;
            Reader<UnityEngine.Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<System.Nullable<UnityEngine.Color>>.read = NetworkReaderExtensions.ReadColorNullable;
            Reader<UnityEngine.Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<System.Nullable<UnityEngine.Color32>>.read = NetworkReaderExtensions.ReadColor32Nullable;
            Reader<UnityEngine.Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<System.Nullable<UnityEngine.Quaternion>>.read = NetworkReaderExtensions.ReadQuaternionNullable;
            Reader<UnityEngine.Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<System.Nullable<UnityEngine.Rect>>.read = NetworkReaderExtensions.ReadRectNullable;
            Reader<UnityEngine.Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<System.Nullable<UnityEngine.Plane>>.read = NetworkReaderExtensions.ReadPlaneNullable;
            Reader<UnityEngine.Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<System.Nullable<UnityEngine.Ray>>.read = NetworkReaderExtensions.ReadRayNullable;
            Reader<UnityEngine.LayerMask>.read = NetworkReaderExtensions.ReadLayerMask;
            Reader<System.Nullable<UnityEngine.LayerMask>>.read = NetworkReaderExtensions.ReadLayerMaskNullable;
            Reader<UnityEngine.Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<System.Nullable<UnityEngine.Matrix4x4>>.read = NetworkReaderExtensions.ReadMatrix4x4Nullable;
            Reader<System.Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<System.Nullable<System.Guid>>.read = NetworkReaderExtensions.ReadGuidNullable;
            // Scene objects and components registered for reading, matching the writer entries
            // above.
            Reader<Mirror.NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<Mirror.NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<UnityEngine.Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<UnityEngine.GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            Reader<System.Uri>.read = NetworkReaderExtensions.ReadUri;
            Reader<UnityEngine.Texture2D>.read = NetworkReaderExtensions.ReadTexture2D;
            Reader<UnityEngine.Sprite>.read = NetworkReaderExtensions.ReadSprite;
            Reader<System.DateTime>.read = NetworkReaderExtensions.ReadDateTime;
            Reader<System.Nullable<System.DateTime>>.read = NetworkReaderExtensions.ReadDateTimeNullable;
            // Each message type is wired to its read function. These must stay paired with the
            // writer entries at the same positions in the list above.
            Reader<TimeSnapshotMessage>.read = _Read_Mirror_TimeSnapshotMessage;
            Reader<ReadyMessage>.read = _Read_Mirror_ReadyMessage;
            Reader<NotReadyMessage>.read = _Read_Mirror_NotReadyMessage;
            Reader<AddPlayerMessage>.read = _Read_Mirror_AddPlayerMessage;
            // SceneMessage reads the name, the operation byte and the flag, in that order.
            Reader<SceneMessage>.read = _Read_Mirror_SceneMessage;
            Reader<SceneOperation>.read = _Read_Mirror_SceneOperation;
            Reader<CommandMessage>.read = _Read_Mirror_CommandMessage;
            Reader<RpcMessage>.read = _Read_Mirror_RpcMessage;
            Reader<SpawnMessage>.read = _Read_Mirror_SpawnMessage;
            Reader<ChangeOwnerMessage>.read = _Read_Mirror_ChangeOwnerMessage;
            Reader<ObjectSpawnStartedMessage>.read = _Read_Mirror_ObjectSpawnStartedMessage;
            Reader<ObjectSpawnFinishedMessage>.read = _Read_Mirror_ObjectSpawnFinishedMessage;
            Reader<ObjectDestroyMessage>.read = _Read_Mirror_ObjectDestroyMessage;
            Reader<ObjectHideMessage>.read = _Read_Mirror_ObjectHideMessage;
            Reader<EntityStateMessage>.read = _Read_Mirror_EntityStateMessage;
            Reader<NetworkPingMessage>.read = _Read_Mirror_NetworkPingMessage;
            Reader<NetworkPongMessage>.read = _Read_Mirror_NetworkPongMessage;
            // Game types read through the SerializationExtensions methods, which pair with the
            // writers registered earlier.
            Reader<Multiplayer.Commands.CommandEnvelope>.read = Utils.Extensions.SerializationExtensions.ReadCommandEnvelope;
            Reader<Game.Building.IModelObject>.read = Utils.Extensions.SerializationExtensions.ReadModelObject;
            Reader<Game.Railroad.ISavedNodeState>.read = Utils.Extensions.SerializationExtensions.ReadSavedNodeState;
            Reader<Game.Train.Train>.read = Utils.Extensions.SerializationExtensions.ReadTrain;
            Reader<Game.Contract.Contract>.read = Utils.Extensions.SerializationExtensions.ReadContractReference;
            Reader<Game.Contract.ContractLeg>.read = Utils.Extensions.SerializationExtensions.ReadContractLegReference;
            // Keyed on the exact list type, matching the writer entry.
            Reader<List<Game.Schedule.StationVisit.SavedStationVisit>>.read = Utils.Extensions.SerializationExtensions.ReadSavedStationVisits;
            Reader<List<Game.Train.Vehicle>>.read = Utils.Extensions.SerializationExtensions.ReadTrainComposition;
            Reader<Game.TrainRepository.SavedTrainFull>.read = Utils.Extensions.SerializationExtensions.ReadSavedTrain;
            Reader<Game.Shunting.IShuntingCommand>.read = Utils.Extensions.SerializationExtensions.ReadShuntingCommand;
            Reader<Game.TransportDemand.TransportDemand.SavedTransportDemand>.read = Utils.Extensions.SerializationExtensions.ReadTransportDemand;
            Reader<Game.Contract.Contract.SavedContract>.read = Utils.Extensions.SerializationExtensions.ReadSavedContract;
            Reader<Game.Maintenance.Routes.SavedServiceRoute>.read = Utils.Extensions.SerializationExtensions.ReadSavedServiceRoute;
            Reader<Game.Railroad.Station>.read = Utils.Extensions.SerializationExtensions.ReadStation;
            // The last entry pairs the one-byte PlayerContext reader with its writer, so the enum
            // round-trips for values from 0 to 255.
            Reader<Multiplayer.PlayerContext>.read = _Read_Multiplayer_PlayerContext;
        }
    }
}
