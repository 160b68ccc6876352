// Stand-in for Mirror (Mirror): a growing byte buffer that values are written into, the Writer<T> registry and the writer pool. Own code; see README.
using System;
using System.Collections.Generic;

namespace Mirror
{
    public class NetworkWriter
    {
        internal byte[] buffer = new byte[1500];

        public int Position;

        public void Reset()
        {
            Position = 0;
        }

        void EnsureCapacity(int size)
        {
            if (buffer.Length < size)
            {
                Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
            }
        }

        public void WriteByte(byte value)
        {
            EnsureCapacity(Position + 1);
            buffer[Position++] = value;
        }

        public void WriteBytes(byte[] array, int offset, int count)
        {
            EnsureCapacity(Position + count);
            Buffer.BlockCopy(array, offset, buffer, Position, count);
            Position += count;
        }

        public void Write<T>(T value)
        {
            Action<NetworkWriter, T> write = Writer<T>.write;
            if (write == null)
            {
                NetworkInit.Ensure();
                // A type with no registered writer throws here after one more lookup, unlike
                // Mirror, which logs an error and writes nothing.
                write = Writer<T>.write ?? throw new InvalidOperationException("No writer registered for " + typeof(T));
            }
            write(this, value);
        }

        public byte[] ToArray()
        {
            byte[] data = new byte[Position];
            Buffer.BlockCopy(buffer, 0, data, 0, Position);
            return data;
        }

        public ArraySegment<byte> ToArraySegment()
        {
            return new ArraySegment<byte>(buffer, 0, Position);
        }
    }

    public class NetworkWriterPooled : NetworkWriter, IDisposable
    {
        public void Dispose()
        {
            NetworkWriterPool.Return(this);
        }
    }

    public static class NetworkWriterPool
    {
        static readonly Stack<NetworkWriterPooled> pool = new Stack<NetworkWriterPooled>();

        public static NetworkWriterPooled Get()
        {
            lock (pool)
            {
                NetworkWriterPooled writer = pool.Count > 0 ? pool.Pop() : new NetworkWriterPooled();
                writer.Reset();
                return writer;
            }
        }

        public static void Return(NetworkWriterPooled writer)
        {
            lock (pool)
            {
                pool.Push(writer);
            }
        }
    }

    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
    }
}
