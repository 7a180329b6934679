// Stand-in for Yeti's audio writers (Yeti.MMedia.AudioWriter, WaveWriterYeti): WaveWriterYeti
// writes PCM data as a WAV file through NAudio's WaveFileWriter.
using System;
using System.IO;
using NAudio.Wave;

namespace Yeti.MMedia
{
    public abstract class AudioWriter : IDisposable
    {
        public abstract void Write(byte[] buffer, int index, int count);

        public abstract void Close();

        public void Dispose()
        {
            Close();
        }
    }

    public class WaveWriterYeti : AudioWriter
    {
        private readonly Stream output;
        private WaveFileWriter writer;

        public WaveWriterYeti(Stream output, WaveLib.WaveFormat format)
        {
            this.output = output;
            NAudio.Wave.WaveFormat f = NAudio.Wave.WaveFormat.CreateCustomFormat((WaveFormatEncoding)(ushort)format.wFormatTag,
                format.nSamplesPerSec, format.nChannels, format.nAvgBytesPerSec, format.nBlockAlign, format.wBitsPerSample);
            writer = new WaveFileWriter(output, f);
        }

        public override void Write(byte[] buffer, int index, int count)
        {
            writer.Write(buffer, index, count);
        }

        // Completes the RIFF header and closes the output stream.
        public override void Close()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
                output.Dispose();
            }
        }
    }
}
