// Stand-in for the NAudio package's Mp3FileReader (its .NET Framework build does not restore here):
// reads MP3 frames through NAudio.Core's Mp3FileReaderBase and decodes them with the Windows ACM MP3
// decoder of NAudio.WinMM.
using System.IO;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(string mp3FileName)
            : base(File.OpenRead(mp3FileName), CreateAcmFrameDecompressor, true)
        {
        }

        public Mp3FileReader(Stream inputStream)
            : base(inputStream, CreateAcmFrameDecompressor, false)
        {
        }

        public static IMp3FrameDecompressor CreateAcmFrameDecompressor(WaveFormat mp3Format) =>
            new AcmMp3FrameDecompressor(mp3Format);
    }
}
