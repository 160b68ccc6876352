// Stand-in for Mirror (Mirror): the Write* extension methods that turn values into bytes (little-endian, 7-bit varints, length-prefixed strings and arrays). Own code; see README.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class NetworkWriterExtensions
    {
        static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        static void WriteNullable<T>(NetworkWriter writer, T? value, Action<NetworkWriter, T> write) where T : struct
        {
            writer.WriteByte((byte)(value.HasValue ? 1 : 0));
            if (value.HasValue)
            {
                write(writer, value.Value);
            }
        }

        public static void WriteByte(this NetworkWriter writer, byte value) => writer.WriteByte(value);
        public static void WriteByteNullable(this NetworkWriter writer, byte? value) => WriteNullable(writer, value, WriteByte);
        public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.WriteByte((byte)value);
        public static void WriteSByteNullable(this NetworkWriter writer, sbyte? value) => WriteNullable(writer, value, WriteSByte);
        public static void WriteChar(this NetworkWriter writer, char value) => writer.WriteUShort(value);
        public static void WriteCharNullable(this NetworkWriter writer, char? value) => WriteNullable(writer, value, WriteChar);
        public static void WriteBool(this NetworkWriter writer, bool value) => writer.WriteByte((byte)(value ? 1 : 0));
        public static void WriteBoolNullable(this NetworkWriter writer, bool? value) => WriteNullable(writer, value, WriteBool);
        public static void WriteShort(this NetworkWriter writer, short value) => writer.WriteUShort((ushort)value);
        public static void WriteShortNullable(this NetworkWriter writer, short? value) => WriteNullable(writer, value, WriteShort);

        public static void WriteUShort(this NetworkWriter writer, ushort value)
        {
            writer.WriteByte((byte)value);
            writer.WriteByte((byte)(value >> 8));
        }

        public static void WriteUShortNullable(this NetworkWriter writer, ushort? value) => WriteNullable(writer, value, WriteUShort);
        public static void WriteInt(this NetworkWriter writer, int value) => writer.WriteUInt((uint)value);
        /// <summary>
        /// The nullable int, uint, long and ulong writers here write a flag byte and then a varint,
        /// unlike Mirror, which writes the fixed-width value after the flag.
        /// </summary>
        public static void WriteIntNullable(this NetworkWriter writer, int? value) => WriteNullable(writer, value, WriteVarInt);

        public static void WriteUInt(this NetworkWriter writer, uint value)
        {
            writer.WriteUShort((ushort)value);
            writer.WriteUShort((ushort)(value >> 16));
        }

        public static void WriteUIntNullable(this NetworkWriter writer, uint? value) => WriteNullable(writer, value, WriteVarUInt);
        public static void WriteLong(this NetworkWriter writer, long value) => writer.WriteULong((ulong)value);
        public static void WriteLongNullable(this NetworkWriter writer, long? value) => WriteNullable(writer, value, WriteVarLong);

        public static void WriteULong(this NetworkWriter writer, ulong value)
        {
            writer.WriteUInt((uint)value);
            writer.WriteUInt((uint)(value >> 32));
        }

        public static void WriteULongNullable(this NetworkWriter writer, ulong? value) => WriteNullable(writer, value, WriteVarULong);

        /// <summary>
        /// This emits 7-bit groups, lowest first, with the top bit set on all but the last, so 300
        /// becomes 0xAC 0x02. Mirror's compressed integers use a different layout, so its readers
        /// cannot decode these bytes.
        /// </summary>
        public static void WriteVarULong(this NetworkWriter writer, ulong value)
        {
            while (value >= 0x80)
            {
                writer.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            writer.WriteByte((byte)value);
        }

        public static void WriteVarUInt(this NetworkWriter writer, uint value) => writer.WriteVarULong(value);
        public static void WriteVarLong(this NetworkWriter writer, long value) => writer.WriteVarULong((ulong)((value << 1) ^ (value >> 63)));
        public static void WriteVarInt(this NetworkWriter writer, int value) => writer.WriteVarLong(value);
        public static void WriteFloat(this NetworkWriter writer, float value) => writer.WriteInt(BitConverter.SingleToInt32Bits(value));
        public static void WriteFloatNullable(this NetworkWriter writer, float? value) => WriteNullable(writer, value, WriteFloat);
        public static void WriteDouble(this NetworkWriter writer, double value) => writer.WriteLong(BitConverter.DoubleToInt64Bits(value));
        public static void WriteDoubleNullable(this NetworkWriter writer, double? value) => WriteNullable(writer, value, WriteDouble);

        public static void WriteDecimal(this NetworkWriter writer, decimal value)
        {
            foreach (int part in decimal.GetBits(value))
            {
                writer.WriteInt(part);
            }
        }

        public static void WriteDecimalNullable(this NetworkWriter writer, decimal? value) => WriteNullable(writer, value, WriteDecimal);

        // null is sent as size 0, any other string as its UTF-8 byte count + 1 and the bytes
        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null)
            {
                writer.WriteVarUInt(0);
                return;
            }
            byte[] bytes = encoding.GetBytes(value);
            writer.WriteVarUInt((uint)bytes.Length + 1);
            writer.WriteBytes(bytes, 0, bytes.Length);
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                writer.WriteVarUInt(0);
                return;
            }
            writer.WriteVarUInt((uint)count + 1);
            writer.WriteBytes(buffer, offset, count);
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer) => writer.WriteBytesAndSize(buffer, 0, buffer?.Length ?? 0);
        public static void WriteArraySegmentAndSize(this NetworkWriter writer, ArraySegment<byte> segment) => writer.WriteBytesAndSize(segment.Array, segment.Offset, segment.Count);
        public static void WriteType(this NetworkWriter writer, Type value) => writer.WriteString(value?.AssemblyQualifiedName);
        public static void WriteUri(this NetworkWriter writer, Uri uri) => writer.WriteString(uri?.ToString());
        public static void WriteGuid(this NetworkWriter writer, Guid value) => writer.WriteBytes(value.ToByteArray(), 0, 16);
        public static void WriteGuidNullable(this NetworkWriter writer, Guid? value) => WriteNullable(writer, value, WriteGuid);
        public static void WriteDateTime(this NetworkWriter writer, DateTime value) => writer.WriteLong(value.ToBinary());
        public static void WriteDateTimeNullable(this NetworkWriter writer, DateTime? value) => WriteNullable(writer, value, WriteDateTime);

        public static void WriteVector2(this NetworkWriter writer, Vector2 value)
        {
            writer.WriteFloat(value.x);
            writer.WriteFloat(value.y);
        }

        public static void WriteVector2Nullable(this NetworkWriter writer, Vector2? value) => WriteNullable(writer, value, WriteVector2);

        public static void WriteVector3(this NetworkWriter writer, Vector3 value)
        {
            writer.WriteFloat(value.x);
            writer.WriteFloat(value.y);
            writer.WriteFloat(value.z);
        }

        public static void WriteVector3Nullable(this NetworkWriter writer, Vector3? value) => WriteNullable(writer, value, WriteVector3);

        public static void WriteVector4(this NetworkWriter writer, Vector4 value)
        {
            writer.WriteFloat(value.x);
            writer.WriteFloat(value.y);
            writer.WriteFloat(value.z);
            writer.WriteFloat(value.w);
        }

        public static void WriteVector4Nullable(this NetworkWriter writer, Vector4? value) => WriteNullable(writer, value, WriteVector4);

        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value)
        {
            writer.WriteInt(value.x);
            writer.WriteInt(value.y);
        }

        public static void WriteVector2IntNullable(this NetworkWriter writer, Vector2Int? value) => WriteNullable(writer, value, WriteVector2Int);

        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value)
        {
            writer.WriteInt(value.x);
            writer.WriteInt(value.y);
            writer.WriteInt(value.z);
        }

        public static void WriteVector3IntNullable(this NetworkWriter writer, Vector3Int? value) => WriteNullable(writer, value, WriteVector3Int);

        public static void WriteColor(this NetworkWriter writer, Color value)
        {
            writer.WriteFloat(value.r);
            writer.WriteFloat(value.g);
            writer.WriteFloat(value.b);
            writer.WriteFloat(value.a);
        }

        public static void WriteColorNullable(this NetworkWriter writer, Color? value) => WriteNullable(writer, value, WriteColor);

        public static void WriteColor32(this NetworkWriter writer, Color32 value)
        {
            writer.WriteByte(value.r);
            writer.WriteByte(value.g);
            writer.WriteByte(value.b);
            writer.WriteByte(value.a);
        }

        public static void WriteColor32Nullable(this NetworkWriter writer, Color32? value) => WriteNullable(writer, value, WriteColor32);

        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value)
        {
            writer.WriteFloat(value.x);
            writer.WriteFloat(value.y);
            writer.WriteFloat(value.z);
            writer.WriteFloat(value.w);
        }

        public static void WriteQuaternionNullable(this NetworkWriter writer, Quaternion? value) => WriteNullable(writer, value, WriteQuaternion);

        public static void WriteRect(this NetworkWriter writer, Rect value)
        {
            writer.WriteFloat(value.x);
            writer.WriteFloat(value.y);
            writer.WriteFloat(value.width);
            writer.WriteFloat(value.height);
        }

        public static void WriteRectNullable(this NetworkWriter writer, Rect? value) => WriteNullable(writer, value, WriteRect);

        public static void WritePlane(this NetworkWriter writer, Plane value)
        {
            writer.WriteVector3(value.normal);
            writer.WriteFloat(value.distance);
        }

        public static void WritePlaneNullable(this NetworkWriter writer, Plane? value) => WriteNullable(writer, value, WritePlane);

        public static void WriteRay(this NetworkWriter writer, Ray value)
        {
            writer.WriteVector3(value.origin);
            writer.WriteVector3(value.direction);
        }

        public static void WriteRayNullable(this NetworkWriter writer, Ray? value) => WriteNullable(writer, value, WriteRay);
        public static void WriteLayerMask(this NetworkWriter writer, LayerMask value) => writer.WriteVarInt(value.value);
        public static void WriteLayerMaskNullable(this NetworkWriter writer, LayerMask? value) => WriteNullable(writer, value, WriteLayerMask);

        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
        {
            foreach (float f in new[] { value.m00, value.m10, value.m20, value.m30, value.m01, value.m11, value.m21, value.m31,
                value.m02, value.m12, value.m22, value.m32, value.m03, value.m13, value.m23, value.m33 })
            {
                writer.WriteFloat(f);
            }
        }

        public static void WriteMatrix4x4Nullable(this NetworkWriter writer, Matrix4x4? value) => WriteNullable(writer, value, WriteMatrix4x4);

        // objects on the network are sent as their netId (0 = none)
        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value) => writer.WriteVarUInt(value == null ? 0 : value.netId);

        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            if (value == null)
            {
                writer.WriteVarUInt(0);
                return;
            }
            writer.WriteVarUInt(value.netId);
            writer.WriteByte(value.ComponentIndex);
        }

        public static void WriteTransform(this NetworkWriter writer, Transform value) => writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
        public static void WriteGameObject(this NetworkWriter writer, GameObject value) => writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());

        // a texture travels as its PNG bytes
        public static void WriteTexture2D(this NetworkWriter writer, Texture2D texture) => writer.WriteBytesAndSize(texture == null ? null : texture.EncodeToPNG());

        public static void WriteSprite(this NetworkWriter writer, Sprite sprite)
        {
            writer.WriteTexture2D(sprite == null ? null : sprite.texture);
            if (sprite != null)
            {
                writer.WriteRect(sprite.rect);
                writer.WriteVector2(sprite.pivot);
            }
        }

        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            if (list == null)
            {
                writer.WriteVarInt(-1);
                return;
            }
            writer.WriteVarInt(list.Count);
            foreach (T item in list)
            {
                writer.Write(item);
            }
        }

        public static void WriteArray<T>(this NetworkWriter writer, T[] array)
        {
            if (array == null)
            {
                writer.WriteVarInt(-1);
                return;
            }
            writer.WriteVarInt(array.Length);
            foreach (T item in array)
            {
                writer.Write(item);
            }
        }
    }
}
