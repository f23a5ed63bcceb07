// Stand-in for NModbus.IO.IStreamResource (the NModbus package is not served here): the byte
// stream a Modbus master talks through; MViewer's BleService and its transports implement it.
using System;

namespace NModbus.IO
{
    public interface IStreamResource : IDisposable
    {
        int InfiniteTimeout { get; }

        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        void DiscardInBuffer();

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }
}
