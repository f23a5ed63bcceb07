// Stand-in for Windows.Storage.Streams of the Windows Runtime (package Microsoft.Windows.SDK.Contracts,
// not served here): byte buffers read and written by the Bluetooth code.
using System;
using System.Collections.Generic;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] bytes) => Bytes = bytes;

        public byte[] Bytes { get; }

        public uint Length => (uint)Bytes.Length;
    }

    /// <summary>Reads the bytes of a buffer in order.</summary>
    public sealed class DataReader
    {
        private readonly byte[] _bytes;
        private int _position;

        private DataReader(byte[] bytes) => _bytes = bytes;

        public static DataReader FromBuffer(IBuffer buffer) =>
            new DataReader(buffer is ByteBuffer bytes ? bytes.Bytes : new byte[buffer.Length]);

        /// <summary>Fills the array with the next bytes; fails when fewer are left.</summary>
        public void ReadBytes(byte[] value)
        {
            if (_bytes.Length - _position < value.Length)
                throw new InvalidOperationException("Not enough bytes left in the buffer.");
            Array.Copy(_bytes, _position, value, 0, value.Length);
            _position += value.Length;
        }
    }

    /// <summary>Collects bytes and hands them over as one buffer.</summary>
    public sealed class DataWriter
    {
        private readonly List<byte> _bytes = new List<byte>();

        public void WriteBytes(byte[] value) => _bytes.AddRange(value);

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(_bytes.ToArray());
            _bytes.Clear();
            return buffer;
        }
    }
}
