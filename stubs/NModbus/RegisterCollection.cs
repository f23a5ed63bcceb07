// Stand-in for NModbus.Data.RegisterCollection (the NModbus package is not served here): holding
// register values built from big-endian register bytes, and those bytes back in network order.
using System.Collections.ObjectModel;

namespace NModbus.Data
{
    public class RegisterCollection : Collection<ushort>
    {
        public RegisterCollection(byte[] bytes)
        {
            // An odd trailing byte does not make a register.
            for (int i = 0; i + 1 < bytes.Length; i += 2)
                Add((ushort)((bytes[i] << 8) | bytes[i + 1]));
        }

        public byte[] NetworkBytes
        {
            get
            {
                var bytes = new byte[Count * 2];
                for (int i = 0; i < Count; i++)
                {
                    bytes[i * 2] = (byte)(this[i] >> 8);
                    bytes[i * 2 + 1] = (byte)this[i];
                }
                return bytes;
            }
        }
    }
}
