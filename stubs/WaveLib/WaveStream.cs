// Stand-in for the WaveLib waveOut library: a read-only stream over the data chunk of a RIFF/WAVE
// file held in another stream. Data that is not a usable WAV gives Length 0 and a null Format.
using System;
using System.IO;
using System.Text;

namespace WaveLib
{
    public class WaveStream : Stream
    {
        private Stream stream;
        private long dataStart;
        private long dataLength;
        private WaveFormat format;

        public WaveStream(Stream stream)
        {
            this.stream = stream;
            // A header that is cut short, lacks the RIFF or WAVE tag, or has no usable fmt chunk
            // leaves an empty stream here. WaveLib throws on data that is not a valid WAV.
            try
            {
                ReadHeader();
            }
            catch (EndOfStreamException)
            {
                dataLength = 0;
            }
            if (format == null)
            {
                dataLength = 0;
            }
            if (dataLength > 0)
            {
                stream.Position = dataStart;
            }
        }

        public WaveFormat Format => format;

        private void ReadHeader()
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.ASCII);
            stream.Position = 0;
            if (ReadTag(reader) != "RIFF")
            {
                return;
            }
            reader.ReadInt32();
            if (ReadTag(reader) != "WAVE")
            {
                return;
            }
            // Chunks are found by tag and any others are skipped, so extra chunks may come before
            // fmt or data here. WaveLib expects fmt straight after the WAVE tag.
            while (stream.Length - stream.Position >= 8)
            {
                string tag = ReadTag(reader);
                long size = reader.ReadUInt32();
                long next = stream.Position + size + (size & 1);
                if (tag == "fmt " && size >= 16)
                {
                    format = new WaveFormat();
                    format.wFormatTag = reader.ReadInt16();
                    format.nChannels = reader.ReadInt16();
                    format.nSamplesPerSec = reader.ReadInt32();
                    format.nAvgBytesPerSec = reader.ReadInt32();
                    format.nBlockAlign = reader.ReadInt16();
                    format.wBitsPerSample = reader.ReadInt16();
                    format.cbSize = size >= 18 ? reader.ReadInt16() : (short)0;
                }
                else if (tag == "data")
                {
                    dataStart = stream.Position;
                    dataLength = Math.Min(size, stream.Length - dataStart);
                    return;
                }
                if (next > stream.Length)
                {
                    return;
                }
                stream.Position = next;
            }
        }

        private static string ReadTag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        public override bool CanRead => stream != null;

        public override bool CanSeek => stream != null;

        public override bool CanWrite => false;

        public override long Length => dataLength;

        public override long Position
        {
            get { return stream.Position - dataStart; }
            set { stream.Position = dataStart + Math.Max(0, Math.Min(value, dataLength)); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            long left = dataLength - Position;
            if (left <= 0)
            {
                return 0;
            }
            return stream.Read(buffer, offset, (int)Math.Min(count, left));
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Current)
            {
                offset += Position;
            }
            else if (origin == SeekOrigin.End)
            {
                offset += dataLength;
            }
            Position = offset;
            return Position;
        }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            base.Dispose(disposing);
        }
    }
}
