// Stand-in for Yeti's Windows Media Format reader (Yeti.WMFSdk.WmaStream): reads a WMA file as
// PCM, decoded by NAudio's Media Foundation reader.
using System;
using System.IO;
using NAudio.MediaFoundation;
using NAudio.Wave;

namespace Yeti.WMFSdk
{
    public class WmaStream : Stream
    {
        private MediaFoundationReader reader;
        private readonly WaveLib.WaveFormat format;

        public WmaStream(string fileName)
        {
            MediaFoundationApi.Startup();
            reader = new MediaFoundationReader(fileName);
            NAudio.Wave.WaveFormat f = reader.WaveFormat;
            format = new WaveLib.WaveFormat
            {
                wFormatTag = (short)f.Encoding,
                nChannels = (short)f.Channels,
                nSamplesPerSec = f.SampleRate,
                nAvgBytesPerSec = f.AverageBytesPerSecond,
                nBlockAlign = (short)f.BlockAlign,
                wBitsPerSample = (short)f.BitsPerSample
            };
        }

        public WaveLib.WaveFormat Format => format;

        // Bytes in one decoded block of about a tenth of a second, whole sample frames.
        public int SampleSize
        {
            get
            {
                int align = Math.Max((int)format.nBlockAlign, 1);
                return Math.Max(format.nAvgBytesPerSec / 10 / align, 1) * align;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return reader.Read(buffer, offset, count);
        }

        public override bool CanRead => reader != null;

        /// <summary>
        /// Seeking is not supported here, and setting Position throws, unlike Yeti's WmaStream,
        /// which can seek within the decoded audio.
        /// </summary>
        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => reader.Length;

        public override long Position
        {
            get { return reader.Position; }
            set { throw new NotSupportedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && reader != null)
            {
                reader.Dispose();
                reader = null;
            }
            base.Dispose(disposing);
        }
    }
}
