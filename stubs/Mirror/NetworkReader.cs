// Stand-in for Mirror (Mirror): reads values back from a byte segment, the Reader<T> registry and the reader pool. Own code; see README.
using System;
using System.Collections.Generic;
using System.IO;

namespace Mirror
{
    public class NetworkReader
    {
        ArraySegment<byte> segment;

        public int Position;

        public NetworkReader(ArraySegment<byte> segment)
        {
            this.segment = segment;
        }

        public int Remaining => segment.Count - Position;

        public void SetBuffer(ArraySegment<byte> segment)
        {
            this.segment = segment;
            Position = 0;
        }

        public byte ReadByte()
        {
            if (Position >= segment.Count)
            {
                throw new EndOfStreamException("NetworkReader: no byte left at " + Position);
            }
            return segment.Array[segment.Offset + Position++];
        }

        public ArraySegment<byte> ReadBytesSegment(int count)
        {
            if (count < 0 || Position + count > segment.Count)
            {
                throw new EndOfStreamException("NetworkReader: can't read " + count + " bytes at " + Position + " of " + segment.Count);
            }
            ArraySegment<byte> result = new ArraySegment<byte>(segment.Array, segment.Offset + Position, count);
            Position += count;
            return result;
        }

        public T Read<T>()
        {
            Func<NetworkReader, T> read = Reader<T>.read;
            if (read == null)
            {
                NetworkInit.Ensure();
                // With no reader registered this throws. Mirror logs an error and returns
                // default(T) instead.
                read = Reader<T>.read ?? throw new InvalidOperationException("No reader registered for " + typeof(T));
            }
            return read(this);
        }
    }

    public class NetworkReaderPooled : NetworkReader, IDisposable
    {
        public NetworkReaderPooled(ArraySegment<byte> segment) : base(segment)
        {
        }

        public void Dispose()
        {
            NetworkReaderPool.Return(this);
        }
    }

    public static class NetworkReaderPool
    {
        static readonly Stack<NetworkReaderPooled> pool = new Stack<NetworkReaderPooled>();

        public static NetworkReaderPooled Get(ArraySegment<byte> segment)
        {
            lock (pool)
            {
                if (pool.Count == 0)
                {
                    return new NetworkReaderPooled(segment);
                }
                NetworkReaderPooled reader = pool.Pop();
                reader.SetBuffer(segment);
                return reader;
            }
        }

        public static void Return(NetworkReaderPooled reader)
        {
            lock (pool)
            {
                pool.Push(reader);
            }
        }
    }

    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
    }

    // The serializers are registered by the game's GeneratedNetworkCode.InitReadWriters, which Unity runs before the
    // first scene; if nothing ran it yet, the first Write<T>/Read<T> without a serializer runs it once.
    static class NetworkInit
    {
        static bool done;

        public static void Ensure()
        {
            if (done)
            {
                return;
            }
            done = true;
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType("Mirror.GeneratedNetworkCode", false);
                type?.GetMethod("InitReadWriters")?.Invoke(null, null);
            }
        }
    }
}
