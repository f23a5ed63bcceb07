/*
 * Thread-safe byte queue: Enqueue appends arrays and wakes every waiting reader, and Read blocks
 * until at least one byte is queued or the timeout passes. All access goes through one lock, and
 * Clear drops pending bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MViewer.Bluetooth.Services
{
    internal sealed class BleReceiveBuffer
    {
        private readonly object _syncRoot = new object();
        private readonly Queue<byte> _bytes = new Queue<byte>();

        public void Enqueue(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            lock (_syncRoot)
            {
                foreach (var item in data)
                    _bytes.Enqueue(item);

                // Wakes all readers; each rechecks the count, so an empty array wakes them only to
                // wait again.
                Monitor.PulseAll(_syncRoot);
            }
        }

        public int Read(byte[] buffer, int offset, int count, int timeoutMilliseconds)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentOutOfRangeException(nameof(count));
            if (count == 0)
                return 0;

            var timer = Stopwatch.StartNew();

            lock (_syncRoot)
            {
                while (_bytes.Count == 0)
                {
                    // -1 makes Monitor.Wait block with no limit when the caller passes a negative
                    // timeout.
                    var waitMilliseconds = -1;

                    if (timeoutMilliseconds >= 0)
                    {
                        // Remaining time is recomputed on each wakeup, e.g. a 500 ms timeout after
                        // 200 ms elapsed waits 300 ms more.
                        waitMilliseconds = timeoutMilliseconds - (int)timer.ElapsedMilliseconds;
                        if (waitMilliseconds <= 0)
                            throw new TimeoutException("Нет данных для чтения.");
                    }

                    if (!Monitor.Wait(_syncRoot, waitMilliseconds))
                        throw new TimeoutException("Нет данных для чтения.");
                }

                // Returns whatever is queued up to count, so asking for 10 with 3 queued returns 3
                // without waiting further.
                var readBytes = Math.Min(count, _bytes.Count);
                for (var i = 0; i < readBytes; i++)
                    buffer[offset + i] = _bytes.Dequeue();

                return readBytes;
            }
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                _bytes.Clear();
            }
        }
    }
}
