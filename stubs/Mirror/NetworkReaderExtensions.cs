// Stand-in for Mirror (Mirror): the Read* extension methods, each the exact inverse of its Write* pair. Own code; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class NetworkReaderExtensions
    {
        static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        static T? ReadNullable<T>(NetworkReader reader, Func<NetworkReader, T> read) where T : struct
        {
            return reader.ReadByte() != 0 ? read(reader) : default(T?);
        }

        public static byte ReadByte(this NetworkReader reader) => reader.ReadByte();
        public static byte? ReadByteNullable(this NetworkReader reader) => ReadNullable(reader, ReadByte);
        public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)reader.ReadByte();
        public static sbyte? ReadSByteNullable(this NetworkReader reader) => ReadNullable(reader, ReadSByte);
        public static char ReadChar(this NetworkReader reader) => (char)reader.ReadUShort();
        public static char? ReadCharNullable(this NetworkReader reader) => ReadNullable(reader, ReadChar);
        public static bool ReadBool(this NetworkReader reader) => reader.ReadByte() != 0;
        public static bool? ReadBoolNullable(this NetworkReader reader) => ReadNullable(reader, ReadBool);
        public static short ReadShort(this NetworkReader reader) => (short)reader.ReadUShort();
        public static short? ReadShortNullable(this NetworkReader reader) => ReadNullable(reader, ReadShort);

        public static ushort ReadUShort(this NetworkReader reader)
        {
            int low = reader.ReadByte();
            return (ushort)(low | (reader.ReadByte() << 8));
        }

        public static ushort? ReadUShortNullable(this NetworkReader reader) => ReadNullable(reader, ReadUShort);
        public static int ReadInt(this NetworkReader reader) => (int)reader.ReadUInt();
        /// <summary>
        /// The nullable int, uint, long and ulong readers here read a flag byte and then a varint,
        /// unlike Mirror, which follows the flag with the fixed-width value, so these bytes match
        /// only the writers in this stub.
        /// </summary>
        public static int? ReadIntNullable(this NetworkReader reader) => ReadNullable(reader, ReadVarInt);

        public static uint ReadUInt(this NetworkReader reader)
        {
            uint low = reader.ReadUShort();
            return low | ((uint)reader.ReadUShort() << 16);
        }

        public static uint? ReadUIntNullable(this NetworkReader reader) => ReadNullable(reader, ReadVarUInt);
        public static long ReadLong(this NetworkReader reader) => (long)reader.ReadULong();
        public static long? ReadLongNullable(this NetworkReader reader) => ReadNullable(reader, ReadVarLong);

        public static ulong ReadULong(this NetworkReader reader)
        {
            ulong low = reader.ReadUInt();
            return low | ((ulong)reader.ReadUInt() << 32);
        }

        public static ulong? ReadULongNullable(this NetworkReader reader) => ReadNullable(reader, ReadVarULong);

        /// <summary>
        /// This reads 7-bit groups, lowest first, while the top bit is set, and throws after 10
        /// bytes; Mirror's own compressed integers use a different byte layout, so neither side can
        /// read the other's varints.
        /// </summary>
        public static ulong ReadVarULong(this NetworkReader reader)
        {
            ulong value = 0;
            for (int shift = 0; shift < 70; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
            throw new InvalidDataException("NetworkReader: varint longer than 10 bytes");
        }

        public static uint ReadVarUInt(this NetworkReader reader) => checked((uint)reader.ReadVarULong());

        public static long ReadVarLong(this NetworkReader reader)
        {
            ulong raw = reader.ReadVarULong();
            return (long)(raw >> 1) ^ -(long)(raw & 1);
        }

        public static int ReadVarInt(this NetworkReader reader) => checked((int)reader.ReadVarLong());
        public static float ReadFloat(this NetworkReader reader) => BitConverter.Int32BitsToSingle(reader.ReadInt());
        public static float? ReadFloatNullable(this NetworkReader reader) => ReadNullable(reader, ReadFloat);
        public static double ReadDouble(this NetworkReader reader) => BitConverter.Int64BitsToDouble(reader.ReadLong());
        public static double? ReadDoubleNullable(this NetworkReader reader) => ReadNullable(reader, ReadDouble);

        public static decimal ReadDecimal(this NetworkReader reader)
        {
            int[] parts = new int[4];
            for (int i = 0; i < 4; i++)
            {
                parts[i] = reader.ReadInt();
            }
            return new decimal(parts);
        }

        public static decimal? ReadDecimalNullable(this NetworkReader reader) => ReadNullable(reader, ReadDecimal);

        public static string ReadString(this NetworkReader reader)
        {
            uint size = reader.ReadVarUInt();
            if (size == 0)
            {
                return null;
            }
            ArraySegment<byte> data = reader.ReadBytesSegment((int)size - 1);
            return encoding.GetString(data.Array, data.Offset, data.Count);
        }

        public static byte[] ReadBytes(this NetworkReader reader, int count)
        {
            return reader.ReadBytesSegment(count).ToArray();
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            uint size = reader.ReadVarUInt();
            return size == 0 ? null : reader.ReadBytes((int)size - 1);
        }

        public static ArraySegment<byte> ReadArraySegmentAndSize(this NetworkReader reader)
        {
            uint size = reader.ReadVarUInt();
            return size == 0 ? default : reader.ReadBytesSegment((int)size - 1);
        }

        public static Type ReadType(this NetworkReader reader)
        {
            string name = reader.ReadString();
            return name == null ? null : Type.GetType(name, true);
        }

        public static Uri ReadUri(this NetworkReader reader)
        {
            string text = reader.ReadString();
            return text == null ? null : new Uri(text);
        }

        public static Guid ReadGuid(this NetworkReader reader) => new Guid(reader.ReadBytesSegment(16).AsSpan());
        public static Guid? ReadGuidNullable(this NetworkReader reader) => ReadNullable(reader, ReadGuid);
        public static DateTime ReadDateTime(this NetworkReader reader) => DateTime.FromBinary(reader.ReadLong());
        public static DateTime? ReadDateTimeNullable(this NetworkReader reader) => ReadNullable(reader, ReadDateTime);
        public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(reader.ReadFloat(), reader.ReadFloat());
        public static Vector2? ReadVector2Nullable(this NetworkReader reader) => ReadNullable(reader, ReadVector2);
        public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Vector3? ReadVector3Nullable(this NetworkReader reader) => ReadNullable(reader, ReadVector3);
        public static Vector4 ReadVector4(this NetworkReader reader) => new Vector4(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Vector4? ReadVector4Nullable(this NetworkReader reader) => ReadNullable(reader, ReadVector4);
        public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(reader.ReadInt(), reader.ReadInt());
        public static Vector2Int? ReadVector2IntNullable(this NetworkReader reader) => ReadNullable(reader, ReadVector2Int);
        public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(reader.ReadInt(), reader.ReadInt(), reader.ReadInt());
        public static Vector3Int? ReadVector3IntNullable(this NetworkReader reader) => ReadNullable(reader, ReadVector3Int);
        public static Color ReadColor(this NetworkReader reader) => new Color(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Color? ReadColorNullable(this NetworkReader reader) => ReadNullable(reader, ReadColor);
        public static Color32 ReadColor32(this NetworkReader reader) => new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        public static Color32? ReadColor32Nullable(this NetworkReader reader) => ReadNullable(reader, ReadColor32);
        public static Quaternion ReadQuaternion(this NetworkReader reader) => new Quaternion(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Quaternion? ReadQuaternionNullable(this NetworkReader reader) => ReadNullable(reader, ReadQuaternion);
        public static Rect ReadRect(this NetworkReader reader) => new Rect(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        public static Rect? ReadRectNullable(this NetworkReader reader) => ReadNullable(reader, ReadRect);
        public static Plane ReadPlane(this NetworkReader reader) => new Plane { normal = reader.ReadVector3(), distance = reader.ReadFloat() };
        public static Plane? ReadPlaneNullable(this NetworkReader reader) => ReadNullable(reader, ReadPlane);
        public static Ray ReadRay(this NetworkReader reader) => new Ray { origin = reader.ReadVector3(), direction = reader.ReadVector3() };
        public static Ray? ReadRayNullable(this NetworkReader reader) => ReadNullable(reader, ReadRay);

        public static LayerMask ReadLayerMask(this NetworkReader reader)
        {
            LayerMask mask = new LayerMask();
            mask.value = reader.ReadVarInt();
            return mask;
        }

        public static LayerMask? ReadLayerMaskNullable(this NetworkReader reader) => ReadNullable(reader, ReadLayerMask);

        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
        {
            return new Matrix4x4
            {
                m00 = reader.ReadFloat(), m10 = reader.ReadFloat(), m20 = reader.ReadFloat(), m30 = reader.ReadFloat(),
                m01 = reader.ReadFloat(), m11 = reader.ReadFloat(), m21 = reader.ReadFloat(), m31 = reader.ReadFloat(),
                m02 = reader.ReadFloat(), m12 = reader.ReadFloat(), m22 = reader.ReadFloat(), m32 = reader.ReadFloat(),
                m03 = reader.ReadFloat(), m13 = reader.ReadFloat(), m23 = reader.ReadFloat(), m33 = reader.ReadFloat()
            };
        }

        public static Matrix4x4? ReadMatrix4x4Nullable(this NetworkReader reader) => ReadNullable(reader, ReadMatrix4x4);

        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
        {
            uint netId = reader.ReadVarUInt();
            return netId == 0 ? null : NetworkIdentity.Find(netId);
        }

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            uint netId = reader.ReadVarUInt();
            if (netId == 0)
            {
                return null;
            }
            byte index = reader.ReadByte();
            NetworkIdentity identity = NetworkIdentity.Find(netId);
            return identity != null && index < identity.NetworkBehaviours.Length ? identity.NetworkBehaviours[index] : null;
        }

        public static NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = reader.ReadVarUInt();
            byte index = netId != 0 ? reader.ReadByte() : (byte)0;
            return new NetworkBehaviourSyncVar(netId, index);
        }

        public static Transform ReadTransform(this NetworkReader reader)
        {
            NetworkIdentity identity = reader.ReadNetworkIdentity();
            return identity != null ? identity.transform : null;
        }

        public static GameObject ReadGameObject(this NetworkReader reader)
        {
            NetworkIdentity identity = reader.ReadNetworkIdentity();
            return identity != null ? identity.gameObject : null;
        }

        public static Texture2D ReadTexture2D(this NetworkReader reader)
        {
            byte[] png = reader.ReadBytesAndSize();
            if (png == null)
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(png);
            return texture;
        }

        public static Sprite ReadSprite(this NetworkReader reader)
        {
            Texture2D texture = reader.ReadTexture2D();
            if (texture == null)
            {
                return null;
            }
            Rect rect = reader.ReadRect();
            Vector2 pivot = reader.ReadVector2();
            // the sprite keeps its pivot in pixels; Create takes it relative to the rect
            return Sprite.Create(texture, rect, new Vector2(rect.width == 0 ? 0 : pivot.x / rect.width, rect.height == 0 ? 0 : pivot.y / rect.height));
        }

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int count = reader.ReadVarInt();
            if (count < 0)
            {
                return null;
            }
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(reader.Read<T>());
            }
            return list;
        }

        public static T[] ReadArray<T>(this NetworkReader reader)
        {
            int count = reader.ReadVarInt();
            if (count < 0)
            {
                return null;
            }
            T[] array = new T[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = reader.Read<T>();
            }
            return array;
        }
    }
}
