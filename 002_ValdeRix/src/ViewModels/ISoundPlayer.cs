namespace ValdeRix.ViewModels
{
    /// <summary>
    /// What the Exhibitor needs to play the sound of a message: WAV through a WaveOutPlayer, MP3
    /// through Windows Media Player on a temporary file.
    /// </summary>
    public interface ISoundPlayer
    {
        string TempSoundFilename { get; set; }
        WaveLib.WaveStream AudioStream { get; set; }
        WaveLib.WaveFormat Format { get; }
        WMPLib.WindowsMediaPlayer WMPlayer { get; set; }
        WaveLib.WaveOutPlayer SoundPlayer { get; set; }
        bool SoundIsMp3 { get; set; }
        byte[] SoundBytes { get; set; }
    }
}
