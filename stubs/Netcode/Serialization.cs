// Stand-in for the networking package's serialization types (Unity.Netcode): INetworkSerializable,
// BufferSerializer and FastBufferWriter/FastBufferReader over a shared in-memory buffer, so values
// written are read back in the same order.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Unity.Netcode
{
    /// <summary>A type that writes and reads its own fields through a BufferSerializer.</summary>
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    /// <summary>Tags a BufferSerializer as writing or reading.</summary>
    public interface IReaderWriter
    {
    }

    /// <summary>The tag of a writing BufferSerializer.</summary>
    internal struct BufferSerializerWriter : IReaderWriter
    {
    }

    /// <summary>The tag of a reading BufferSerializer.</summary>
    internal struct BufferSerializerReader : IReaderWriter
    {
    }

    /// <summary>
    /// Hands out the writer or the reader of one shared buffer; every writer or reader it gives
    /// continues where the last one stopped.
    /// </summary>
    public struct BufferSerializer<T> where T : IReaderWriter
    {
        private readonly NetworkBuffer m_Buffer;
        private readonly bool m_IsWriter;

        internal BufferSerializer(NetworkBuffer buffer, bool isWriter)
        {
            m_Buffer = buffer;
            m_IsWriter = isWriter;
        }

        public bool IsWriter => m_IsWriter;

        public FastBufferWriter GetFastBufferWriter()
        {
            return new FastBufferWriter(m_Buffer);
        }

        public FastBufferReader GetFastBufferReader()
        {
            return new FastBufferReader(m_Buffer);
        }
    }

    /// <summary>
    /// The bytes written so far and how far they have been read.
    /// </summary>
    internal sealed class NetworkBuffer
    {
        internal readonly List<byte> Bytes = new List<byte>();

        internal int ReadPosition;

        internal NetworkBuffer()
        {
        }

        internal NetworkBuffer(byte[] bytes)
        {
            Bytes.AddRange(bytes);
        }

        internal ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || ReadPosition + count > Bytes.Count)
            {
                throw new IndexOutOfRangeException("Reading past the end of the buffer.");
            }
            byte[] taken = Bytes.GetRange(ReadPosition, count).ToArray();
            ReadPosition += count;
            return taken;
        }
    }

    /// <summary>Appends values to a shared buffer.</summary>
    public struct FastBufferWriter
    {
        private readonly NetworkBuffer m_Buffer;

        internal FastBufferWriter(NetworkBuffer buffer)
        {
            m_Buffer = buffer;
        }

        /// <summary>The bytes written so far.</summary>
        internal byte[] ToArray()
        {
            return m_Buffer.Bytes.ToArray();
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            T copy = value;
            m_Buffer.Bytes.AddRange(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref copy, 1)).ToArray());
        }

        /// <summary>Writes the length (-1 for null) and then the UTF-8 bytes.</summary>
        public void WriteValueSafe(string s)
        {
            if (s == null)
            {
                WriteValueSafe(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            WriteValueSafe(bytes.Length);
            m_Buffer.Bytes.AddRange(bytes);
        }
    }

    /// <summary>Reads values from a shared buffer in the order they were written.</summary>
    public struct FastBufferReader
    {
        private readonly NetworkBuffer m_Buffer;

        internal FastBufferReader(NetworkBuffer buffer)
        {
            m_Buffer = buffer;
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = MemoryMarshal.Read<T>(m_Buffer.Take(Unsafe.SizeOf<T>()));
        }

        public void ReadValueSafe(out string s)
        {
            ReadValueSafe(out int length);
            s = length < 0 ? null : Encoding.UTF8.GetString(m_Buffer.Take(length));
        }
    }

    /// <summary>
    /// Round-trips INetworkSerializable values through a buffer, as sending them would.
    /// </summary>
    internal static class NetworkSerialization
    {
        /// <summary>Writes value into a new buffer and returns its bytes.</summary>
        internal static byte[] Write<T>(T value) where T : INetworkSerializable
        {
            NetworkBuffer buffer = new NetworkBuffer();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(buffer, true));
            return buffer.Bytes.ToArray();
        }

        /// <summary>Reads a value from bytes that Write made.</summary>
        internal static T Read<T>(byte[] bytes) where T : INetworkSerializable, new()
        {
            T value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new NetworkBuffer(bytes), false));
            return value;
        }

        /// <summary>A copy of value made by writing and reading it.</summary>
        internal static T RoundTrip<T>(T value) where T : INetworkSerializable, new()
        {
            return Read<T>(Write(value));
        }
    }
}
