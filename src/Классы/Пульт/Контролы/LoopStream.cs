/*
 * Wraps a NAudio WaveStream so that reading past its end rewinds to the start and carries on,
 * repeating the sound while EnableLooping is true; format, length and position pass straight
 * through to the source.
 */
using NAudio.Wave;

namespace MViewer.Классы.Пульт.Контролы
{
    public class LoopStream : WaveStream
    {
        private WaveStream sourceStream;

        public LoopStream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
            this.EnableLooping = true;
        }

        public bool EnableLooping { get; set; }

        public override WaveFormat WaveFormat
        {
            get { return sourceStream.WaveFormat; }
        }

        public override long Length
        {
            get { return sourceStream.Length; }
        }

        public override long Position
        {
            get
            {
                return sourceStream.Position;
            }

            set
            {
                sourceStream.Position = value;
            }
        }

        /// <summary>
        /// Fills up to count bytes, rewinding whenever the source returns 0. Example: count 4000
        /// with 1000 bytes left reads 1000, rewinds, then reads 3000 from the start.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int totalBytesRead = 0;

            while (totalBytesRead < count)
            {
                int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead, count - totalBytesRead);

                if (bytesRead == 0)
                {
                    // A zero read at position 0 means an empty source; stopping here avoids an
                    // endless loop.
                    if (sourceStream.Position == 0 || !EnableLooping)
                    {
                        // Нечего читать
                        break;
                    }

                    // Источник был исчерпан, вернуться к началу и повторить
                    sourceStream.Position = 0;
                }

                totalBytesRead += bytesRead;
            }

            return totalBytesRead;
        }
    }
}
