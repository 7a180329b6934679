// Stand-in for the WaveLib waveOut library: a waveOut player that asks the program's fill callback
// for each buffer and raises FinishedPlaying once the callback says finished and the queued audio
// has played. The output itself is NAudio's WaveOutEvent.
using System;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace WaveLib
{
    public delegate void BufferFillEventHandler(IntPtr data, int size, ref bool finished);

    public class FinishedEventArgs : EventArgs
    {
        public FinishedEventArgs(string message)
        {
            Message = message;
        }

        // Empty for a normal end; otherwise the error text.
        public string Message { get; }
    }

    public class WaveOutPlayer : IDisposable
    {
        private readonly int device;
        private readonly int bufferCount;
        private readonly int latencyMs;
        private readonly NAudio.Wave.WaveFormat format;
        private readonly BufferFillEventHandler fillProc;
        private readonly object sync = new object();
        private WaveOutEvent output;
        private FillProvider provider;
        private bool disposed;

        public event EventHandler<FinishedEventArgs> FinishedPlaying;

        // bufferSize is in bytes per buffer; device -1 is the wave mapper. The meaning of the fifth
        // argument is not known (the callers pass false), so it is kept and not used.
        public WaveOutPlayer(int device, WaveFormat format, int bufferSize, int bufferCount, bool unknownFlag, BufferFillEventHandler fillProc)
        {
            this.device = device;
            this.format = format.ToNAudio();
            this.bufferCount = Math.Max(2, bufferCount);
            this.fillProc = fillProc;
            int perBufferMs = (int)(1000L * Math.Max(bufferSize, 1) / Math.Max(this.format.AverageBytesPerSecond, 1));
            latencyMs = Math.Max(perBufferMs, 25) * this.bufferCount;
            Start();
        }

        // Plays again from wherever the callback's data now stands.
        public void Restart()
        {
            WaveOutEvent old;
            lock (sync)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(nameof(WaveOutPlayer));
                }
                old = DetachOutput();
                Start();
            }
            old?.Dispose();
        }

        private void Start()
        {
            provider = new FillProvider(format, fillProc);
            output = new WaveOutEvent();
            output.DeviceNumber = device;
            output.NumberOfBuffers = bufferCount;
            output.DesiredLatency = latencyMs;
            output.PlaybackStopped += OnPlaybackStopped;
            output.Init(provider);
            output.Play();
        }

        // The old output is disposed by the caller outside the lock, so a PlaybackStopped
        // raised on the playback thread meanwhile cannot wait on it.
        private WaveOutEvent DetachOutput()
        {
            WaveOutEvent old = output;
            output = null;
            if (old != null)
            {
                old.PlaybackStopped -= OnPlaybackStopped;
            }
            return old;
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            string message;
            lock (sync)
            {
                if (disposed || sender != output)
                {
                    return;
                }
                if (e.Exception != null)
                {
                    message = e.Exception.Message;
                }
                else if (provider.Error != null)
                {
                    message = provider.Error;
                }
                else if (provider.Finished)
                {
                    message = "";
                }
                else
                {
                    return;
                }
            }
            FinishedPlaying?.Invoke(this, new FinishedEventArgs(message));
        }

        public void Dispose()
        {
            WaveOutEvent old;
            lock (sync)
            {
                disposed = true;
                old = DetachOutput();
            }
            old?.Dispose();
        }

        // Hands each buffer NAudio wants to the fill callback as a pinned pointer; after the
        // callback says finished it returns no more data, which ends the playback.
        private class FillProvider : IWaveProvider
        {
            private readonly BufferFillEventHandler fillProc;

            public FillProvider(NAudio.Wave.WaveFormat format, BufferFillEventHandler fillProc)
            {
                WaveFormat = format;
                this.fillProc = fillProc;
            }

            public NAudio.Wave.WaveFormat WaveFormat { get; }

            public bool Finished { get; private set; }

            public string Error { get; private set; }

            public int Read(byte[] buffer, int offset, int count)
            {
                if (Finished)
                {
                    return 0;
                }
                bool finished = false;
                GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    fillProc(IntPtr.Add(handle.AddrOfPinnedObject(), offset), count, ref finished);
                }
                catch (Exception ex)
                {
                    Error = ex.Message;
                    finished = true;
                    Array.Clear(buffer, offset, count);
                }
                finally
                {
                    handle.Free();
                }
                Finished = finished;
                return count;
            }
        }
    }
}
