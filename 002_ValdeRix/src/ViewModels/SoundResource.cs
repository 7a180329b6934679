/*
 * Holds one sound resource: its raw audio bytes and its playback settings, which are a repeat
 * count, delays before and after, and reversed playback. Each setter raises a change notification
 * only when the value differs. The first read of ReversedBytes builds a reversed copy from
 * SoundData and keeps it. That copy is dropped when SoundData changes or reversed playback is
 * turned off. Marking the sound as MP3 turns reversed playback off. Type is set both in the
 * constructor and after deserialization, because binary deserialization does not run constructors.
 */
using System;
using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Windows;
using ValdeRix.Interactions;

namespace ValdeRix.ViewModels
{
  [Serializable()]
  public class SoundResource : ResourceBase
  {
    //variable
    private byte[] soundData;
    private int timesToReplay;
    private float beforeDelay;
    private float afterDelay;
    private bool playReversed;
    /// <summary>
    /// Cached result of Sound.ReverseSound(SoundData); null means it has not been built yet or was
    /// dropped.
    /// </summary>
    private byte[] reversedBytes;

    public SoundResource(ResourceBase _parent, bool lazyLoadChildren)
      : base(_parent, lazyLoadChildren)
    {
      MyInitializeThis();
    }

    #region "Properties"
    public byte[] SoundData
    {
      get { return soundData; }
      set
      {
        if (value != soundData)
        {
          soundData = value;
          // The reversed copy was made from the old sound, so it is rebuilt from the new one.
          ReversedBytes = null;
          OnPropertyChanged("SoundData");
        }
      }
    }


    [FriendlyName("'Vezes a repetir'")]
    public int TimesToReplay
    {
      get { return timesToReplay; }
      set
      {
        if (value != timesToReplay)
        {
          timesToReplay = value;
          OnPropertyChanged("TimesToReplay");
        }
      }
    }

    [FriendlyName("'Pausa antes'")]
    public float BeforeDelay
    {
      get { return beforeDelay; }
      set
      {
        if (value != beforeDelay)
        {
          beforeDelay = value;
          OnPropertyChanged("BeforeDelay");
        }
      }
    }

    [FriendlyName("'Pausa após'")]
    public float AfterDelay
    {
      get { return afterDelay; }
      set
      {
        if (value != afterDelay)
        {
          afterDelay = value;
          OnPropertyChanged("AfterDelay");
        }
      }
    }

    public bool PlaySoundReversed
    {
      get { return playReversed; }
      set
      {
        if (value != playReversed)
        {
          playReversed = value;
          // Turning reversed playback off releases the cached copy; it is rebuilt on the next read
          // of ReversedBytes.
          if (value == false)
            ReversedBytes = null;
          OnPropertyChanged("PlaySoundReversed");
        }
      }
    }

    public byte[] ReversedBytes
    {
      get
      {
        // The copy is built here on first read, so after being set to null it is rebuilt on
        // demand; it stays null only while SoundData is null.
        if ((reversedBytes == null) && (SoundData != null))
          reversedBytes = Sound.ReverseSound(SoundData);
        return reversedBytes;
      }
      set
      {
        if (value != reversedBytes)
        {
          reversedBytes = value;
          OnPropertyChanged("ReversedBytes");
        }
      }
    }

    private bool m_SoundIsMp3;
    public bool SoundIsMp3
    {
      get { return m_SoundIsMp3; }
      set
      {
        if (m_SoundIsMp3 != value)
        {
          m_SoundIsMp3 = value;
          // Setting the MP3 flag goes through PlaySoundReversed, so reversed playback is switched
          // off and the reversed cache is dropped as well.
          if (value)
            PlaySoundReversed = false;
          OnPropertyChanged("SoundIsMp3");
        }
      }
    }

    #endregion

    #region "Methods"
    [OnDeserialized]
    private void OnDesserialized(StreamingContext context)
    {
      MyInitializeThis();
    }

    private void MyInitializeThis()
    {
      Type = ResourceType.Sound;
    }


    public void LoadSound(string FileName)
    {
      // Goes through the SoundData setter, so the old reversed copy is cleared and listeners are
      // notified.
      SoundData = Util.GetFileBytes(FileName);
    }
    #endregion
  }
}
