// Stand-in for the WaveLib waveOut library: the wave format (the fields of a WAVEFORMATEX header)
// and the format tags the program compares with it.
namespace WaveLib
{
    public enum WaveFormatFriendly : ushort
    {
        WAVE_FORMAT_PCM = 1,
        WAVE_FORMAT_IEEE_FLOAT = 3
    }

    public class WaveFormat
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;

        public WaveFormat()
        {
        }

        // A PCM format; block align and byte rate follow from the three values.
        public WaveFormat(int samplesPerSec, int bitsPerSample, int channels)
        {
            wFormatTag = (short)WaveFormatFriendly.WAVE_FORMAT_PCM;
            nChannels = (short)channels;
            nSamplesPerSec = samplesPerSec;
            wBitsPerSample = (short)bitsPerSample;
            nBlockAlign = (short)(channels * bitsPerSample / 8);
            nAvgBytesPerSec = samplesPerSec * nBlockAlign;
        }

        internal NAudio.Wave.WaveFormat ToNAudio()
        {
            return NAudio.Wave.WaveFormat.CreateCustomFormat((NAudio.Wave.WaveFormatEncoding)(ushort)wFormatTag,
                nSamplesPerSec, nChannels, nAvgBytesPerSec, nBlockAlign, wBitsPerSample);
        }
    }
}
