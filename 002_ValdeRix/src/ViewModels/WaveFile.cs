using System;
using System.Data.SqlTypes;

namespace ValdeRix.ViewModels
{
    //http://www.neurophys.wisc.edu/comp/docs/wave-header.html

    //RIFF_Header = 12bytes +
    //Fmt_Subchunk = 8bytes + 16bytes without extraparams + 0-2 bytes (extraparams)
    //Data_Subchunk = 8bytes + data
    //List_Subchunk = 8bytes + data

    //RIFF_Header.chunkSize = 4 + (8 + PCM_Header.subchunk1Size) + (8 + subchunk2Size) 

    /*****************************************************************/
    public class GenericChunck
    {
        public byte[] ChunkID;           // Contains the letters "fmt "
        /// <summary>
        /// For a RIFF chunk this size excludes the 8 bytes of ID and size, so a whole chunk takes 8
        /// + ChunckSize bytes.
        /// </summary>
        public Int32 ChunckSize;             // List_Subchunk size minus 8 bytes (subchunk size)
        public byte[] Data; //The meta-information is contained in this block, which is a null-terminated character string.

        public GenericChunck()
        {
        }
    }

    //Wave Container Header
    public class RIFF_Header
    {
        public byte[] ChunkID;           // Contains the letters "RIFF"
        /// <summary>
        /// Equals the file length minus 8, e.g. 44 bytes of header plus 1000 data bytes gives 1036.
        /// </summary>
        public Int32 ChunkSize;             // Size of multimedia File in bytes (not including the 8 bytes for ChunkID and ChunkSize)
        public byte[] Format;            // Contains the letters "WAVE"
        public RIFF_Header()
        {
        }
    }

    // PCM File Header               (if AudioFormat is 1 (not compressed) than PCM Subchunk size is 16 else 16 + (2 * ExtraParamSize)
    public class Fmt_Subchunk
    {
        public byte[] Subchunk1ID;       // Contains the letters "fmt "
        public Int32 Subchunk1Size;         // This header subchunk size minus 8 bytes (subchunk size)
        public Int16 AudioFormat;           // PCM = 1 (i.e. Linear quantization); Values other than 1 indicate some form of compression.
        public Int16 NumChannels;           // Mono = 1, Stereo = 2, etc.
        public Int32 SampleRate;            // 8000, 44100, etc.
        /// <summary>
        /// E.g. 44100 Hz stereo 16-bit gives 44100 * 2 * 2 = 176400 bytes per second.
        /// </summary>
        public Int32 ByteRate;              // == SampleRate * NumChannels * BitsPerSample/8
        public Int16 BlockAlign;            // == NumChannels * BitsPerSample/8 ==> The number of bytes for one sample including all channels.
        public Int16 BitsPerSample;         // 8 bits = 8, 16 bits = 16, etc.
        public Int16 ExtraParamSize;        // Exists only when AudioFormat is not 1 (it means exists when subchunk1Size is not 16)
        public byte[] ExtraParams;       //  Space for extra parameters

        /// <summary>
        /// Returns 16 for plain PCM; otherwise it adds ExtraParamSize to Subchunk1Size.
        /// </summary>
        public Int32 DataLength { get { return Subchunk1Size == 16 ? Subchunk1Size : Subchunk1Size + ExtraParamSize; } }

        public Fmt_Subchunk()
        {
        }
    }

    /*****************************************************************/
    //Data container header
    public class Data_Subchunk
    {
        public byte[] Subchunk2ID;       // Contains the letters "data"
        /// <summary>
        /// E.g. 1000 stereo 16-bit samples give 1000 * 2 * 2 = 4000 bytes.
        /// </summary>
        public Int32 Subchunk2Size;         // == NumSamples * NumChannels * BitsPerSample/8 ==> This is the number of bytes in the data.  You can also think of this as the size
        //       of the read of the subchunk following this number.
        public byte[] Data;              // single-channel(left or right) data (only single-channel) or interleaved channels?

        public Data_Subchunk()
        {
        }
    }
}
