using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using System.Windows;
using ValdeRix.Commands;
using Microsoft.Win32;
using WaveLib;
using WMPLib;


namespace ValdeRix.ViewModels
{
  [Serializable]
  public class Sound : Message, ISoundPlayer
  {
    public Sound()
    {
      MyInitializeThis();
    }

    private string m_TempSoundFilename;
    /// <summary>O nome do arquivo temporário salvo em disco que contém o audiostream do som do tipo mp3.
    /// Para ser histórico tem que ser public.</summary>
    public string TempSoundFilename
    {
      get { return m_TempSoundFilename; }
      set
      {
        if (m_TempSoundFilename != value)
        {
          m_TempSoundFilename = value;
          OnPropertyChanged("TempSoundFilename");
        }
      }
    }

    [NonSerializedAttribute]
    private WaveStream m_AudioStream;
    /// <summary>Retorna uma nova cópia do stream de dados somente-para-leitura do som desta sentença.
    /// Somente válido no caso do som ser Wav.
    /// Não pode ser serializável pois não tem construtor sem parâmetros.</summary>
    public WaveStream AudioStream
    {
      get
      {
        // The stream is built lazily from whichever bytes match PlaySoundReversed. This throws if
        // those bytes are not valid PCM or float wave data.
        if (m_AudioStream == null)
          SetSoundAudioStream();

        return m_AudioStream;
      }
      set
      {
        m_AudioStream = value;
      }
    }

    [NonSerializedAttribute]
    private WaveFormat m_Format;
    /// <summary>Retorna o formato do som deste objeto desde que tenha sido criado o
    /// Audio stream pelo método SetSoundAudioStream(). Não é serializável.</summary>
    public WaveFormat Format
    {
      get { return m_Format; }
    }

    [NonSerializedAttribute]
    private WindowsMediaPlayer m_WMPlayer;
    /// <summary>Serve unicamente para ser usado pela rotina que exibe as imagens de forma que, caso esta
    /// faça uma reprodução interrompida, o som seja interrompido também.</summary>
    public WindowsMediaPlayer WMPlayer
    {
      get { return m_WMPlayer; }
      set { m_WMPlayer = value; }
    }

    [NonSerializedAttribute]
    private WaveOutPlayer m_SoundPlayer;
    /// <summary>
    /// Player usado para tocar som do tipo wav ou wma quando ocorre interrupção.
    /// Não pode ser serializado pois impede o ClearAllBinding(this) de completar o serviço.
    /// </summary>
    public WaveOutPlayer SoundPlayer
    {
      get { return m_SoundPlayer; }
      set
      {
        // Setting null unsubscribes the exhibitor's handler from the current player before
        // dropping it. Setting a player subscribes that handler to it.
        if (value == null)
        {
          if (m_SoundPlayer != null)
          {
            m_SoundPlayer.FinishedPlaying -= new EventHandler<FinishedEventArgs>(App.MainModel.MessageListsExhibitor.MessageExhibitor.PlayerFinishedPlaying);
            m_SoundPlayer = value;
          }
          else
            m_SoundPlayer = value;
        }
        else
        {
          m_SoundPlayer = value;
          m_SoundPlayer.FinishedPlaying += new EventHandler<FinishedEventArgs>(App.MainModel.MessageListsExhibitor.MessageExhibitor.PlayerFinishedPlaying);
        }
      }
    }

    [NonSerializedAttribute]
    private RelayCommand commandLoadSound;
    public RelayCommand CommandLoadSound
    {
      get { return commandLoadSound; }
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
    private int timesToReplay = 0;

    private string title = "";
    public string Title
    {
      get { return title; }
      set
      {
        if (value != title)
        {
          title = value;
          OnPropertyChanged("Title");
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
    private float beforeDelay = 0f;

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
    private float afterDelay = 0f;

    public bool PlaySoundReversed
    {
      get { return playReversed; }
      set
      {
        if (value != playReversed)
        {
          playReversed = value;
          // Turning reversal off frees the cached reversed copy, which can be as large as the
          // sound itself.
          if (!value)
            reversedBytes = null;
          // The audio stream holds the old direction, so the next read builds it again.
          m_AudioStream = null;

          OnPropertyChanged("PlaySoundReversed");
        }
      }
    }
    private bool playReversed = false;

    /// <summary>Representa a propriedade m_SoundIsMp3 para ser acessível somente-para-escrita.</summary>
    public bool SoundIsMp3
    {
      get { return m_SoundIsMp3; }
      set
      {
        if (m_SoundIsMp3 != value)
        {
          m_SoundIsMp3 = value;
          // Reversal works only on wave data, so marking the sound as mp3 forces PlaySoundReversed
          // off.
          if (value)
            PlaySoundReversed = false;

          OnPropertyChanged("SoundIsMp3");
        }
      }
    }
    /// <summary>
    /// Flags se este som é do tipo Mp3.
    /// </summary>
    private bool m_SoundIsMp3 = false;

    private byte[] soundBytes;
    /// <summary>Retorna o array de dados de som em forma binária que está armazenado na memória.
    /// Tem que poder serializar esta propriedade para fazer história.
    /// Tem que ser public para ser serializada - ver M$.</summary>
    public byte[] SoundBytes
    {
      get { return soundBytes; }
      set
      {
        if (value != soundBytes)
        {
          soundBytes = value;
          // Any new sound drops the cached reversed copy, the audio stream and the player, so that
          // playback is rebuilt from the bytes just loaded.
          ReversedBytes = null;
          //tem que minimizar para que a propriedade seja setada no serviço de default handling
          //e a próxima chamada inicialize o audiostream. Se não, o som tocado não é reflexo do som carregado.
          m_AudioStream = null;
          // This goes through the SoundPlayer setter so the FinishedPlaying handler gets
          // unsubscribed from the old player.
          SoundPlayer = null;
          OnPropertyChanged("SoundBytes");
        }
      }
    }

    private byte[] reversedBytes;

    /// <summary>Retorna os bytes do som invertido. Usado para reproduzir som invertido.
    /// Não precisa ser serializado pois sempre é reconstruído pela load history quando se usa.</summary>
    public byte[] ReversedBytes
    {
      get
      {
        // Built lazily on first read and cached until SoundBytes or PlaySoundReversed clears it.
        // Stays null while there is no sound.
        if (reversedBytes == null && SoundBytes != null)
          reversedBytes = ReverseSound(SoundBytes);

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

    public override void ClearValues()
    {
      AfterDelay = 0f;
      BeforeDelay = 0f;
      // PlaySoundReversed is cleared before SoundBytes, so the cached reversed data is dropped
      // first.
      PlaySoundReversed = false;
      ReversedBytes = null;
      SoundBytes = null;
      TimesToReplay = 0;
      Title = "";
    }

    [OnDeserialized()]
    private void OnDesserialized(StreamingContext context)
    {
      MyInitializeThis();
    }

    /// <summary>
    /// This runs from both the constructor and deserialization, because the command and the
    /// non-serialized state are not restored by the serializer.
    /// </summary>
    private void MyInitializeThis()
    {
      Type = MsgType.Sound;
      // Keeps the temp file name non-null after deserialization.
      if (m_TempSoundFilename == null)
        m_TempSoundFilename = "";

      commandLoadSound = new RelayCommand(CommandLoadSound_Executed, CanExecute_CommandLoadSound);
    }

    void CommandLoadSound_Executed(object args)
    {
      try
      {
        LoadSound();
      }
      catch (Exception e)
      {
        Util.ShowEventHandlerError(e, MethodBase.GetCurrentMethod());
      }
    }
    bool CanExecute_CommandLoadSound(object args)
    {
      return true;
    }

    /// <summary>Método que carrega dados de som para dentro do Sound.
    /// Tem que ser um método separado para que possa ser chamado como método e não só como comando.</summary>
    public void LoadSound()
    {
      OpenFileDialog myFileDialog = new OpenFileDialog();
      myFileDialog.DefaultExt = ".mp3";
      myFileDialog.Filter = "Arquivos de som (.wav;.wave;.wma;.mp3)|*.wav;*.wave;*.wma;*.mp3";
      bool? rst = myFileDialog.ShowDialog();
      if (rst.HasValue == false)
        return;
      if (rst.Value == true)
      {
        try
        {
          byte[] soundBytes = null;
          string fileName = myFileDialog.FileName;
          FileInfo fi = new FileInfo(fileName);
          // The size check runs before any file is read. Files over 3 MB are rejected with a
          // message and the current sound is left unchanged.
          if (fi.Length > (3 * 1024 * 1024))
          {
            Util.MessageBox("O tamanho máximo de arquivos de som é 3 Mb." + Environment.NewLine + "Você deve combinar sugestões curtas nas suas programações.",
                            "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
          }

          // Extension checks are case-insensitive. For a non-mp3 file whose extension is neither
          // wma nor wav/wave, soundBytes stays null when it reaches the WaveStream constructor.
          if (fileName.ToLower().EndsWith(".mp3") == false)
          {
            if (fileName.ToLower().EndsWith(".wma") == true)
              soundBytes = Util.GetWMAFileBytes(fileName);
            else if (fileName.ToLower().EndsWith(".wav") || fileName.ToLower().EndsWith(".wave"))
            {
              //Carrega um array de bytes com todos os dados do arquivo wave.
              FileStream stream = File.OpenRead(fileName);
              soundBytes = new byte[stream.Length];
              stream.Read(soundBytes, 0, (int)stream.Length);
              stream.Close();
            }

            //Verifica se a WaveStream pode ser formada corretamente.
            WaveStream waveStream = new WaveStream(new MemoryStream(soundBytes));
            if (waveStream.Length == 0)
              throw new LocalHandledException("Arquivo inválido.");

            //Confere se o formato do som é compatível.
            WaveFormat tmpFormat = waveStream.Format;
            if (tmpFormat.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_PCM && tmpFormat.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_IEEE_FLOAT)
              throw new LocalHandledException("Apenas arquivos de som convertíveis para Wave do tipo PCM são aceitos.");

            SoundIsMp3 = false;
          }
          else
          {
            //Todo arquivo mp3 é considerado válido.

            SoundIsMp3 = true;
            //Carrega um array de bytes com todos os dados do arquivo.
            FileStream stream = File.OpenRead(fileName);
            soundBytes = new byte[stream.Length];
            stream.Read(soundBytes, 0, (int)stream.Length);
            stream.Close();

            //Salva os bytes em arquivo temporário e fica com o nome do arquivo.
            TempSoundFilename = Util.SaveDataInTempFile(soundBytes, "mp3");
          }

          //Só atribui para Historyable depois que confere se o arquivo está correto.
          SoundBytes = soundBytes;
        }
        catch (Exception excpt)
        {
          Util.ThrowProcError(excpt, MethodBase.GetCurrentMethod());
        }
      }
    }

    /// <summary>Dado a referência para um WavStream, extraída de um arquivo .wav válido,
    /// retorna o array de bytes que representa os dados do som do arquivo invertido no tempo.</summary>
    public static byte[] ReverseSound(byte[] _soundBytes)
    {
      List<GenericChunck> chuncks;
      byte[] result;

      try
      {
        if (_soundBytes == null || _soundBytes.Length == 0)
        {
          // Null or empty input returns null, not an empty array.
          return null;
        }

        int bitesPerSample = 0;

        MemoryStream sourceStream = new MemoryStream(_soundBytes, 0, _soundBytes.Length, true, true);

        BinaryReader sourceReader = new BinaryReader(sourceStream);

        RIFF_Header riff = new RIFF_Header();
        riff.ChunkID = sourceReader.ReadBytes(4);
        riff.ChunkSize = sourceReader.ReadInt32();
        riff.Format = sourceReader.ReadBytes(4);

        if (Util.ByteArrayCompare(Encoding.ASCII.GetBytes("WAVE"), riff.Format) == false)
          throw new LocalHandledException("Invalid file format.");

        Fmt_Subchunk fmt = new Fmt_Subchunk();
        GenericChunck data = new GenericChunck();

        chuncks = new List<GenericChunck>();

        GenericChunck chunk = new GenericChunck();
        chunk.ChunkID = riff.ChunkID;
        // The RIFF header is stored as a chunk whose Data is the 4-byte format tag, so the
        // write-back loop rebuilds the header with the same id, size and format.
        chunk.ChunckSize = riff.ChunkSize;
        chunk.Data = riff.Format;
        //Enforces that the RIFF chunck will be first on the list:
        chuncks.Add(chunk);

        //Loops until you have read everything:
        while (fmt.Subchunk1Size == 0 || data.ChunckSize == 0)
        {
          chunk = new GenericChunck();
          chunk.ChunkID = sourceReader.ReadBytes(4);
          if (Util.ByteArrayCompare(Encoding.ASCII.GetBytes("fmt "), chunk.ChunkID) == true)
          {
            fmt.Subchunk1ID = chunk.ChunkID;
            fmt.Subchunk1Size = sourceReader.ReadInt32();
            fmt.AudioFormat = sourceReader.ReadInt16();
            fmt.NumChannels = sourceReader.ReadInt16();
            fmt.SampleRate = sourceReader.ReadInt32();
            fmt.ByteRate = sourceReader.ReadInt32();
            fmt.BlockAlign = sourceReader.ReadInt16();
            fmt.BitsPerSample = sourceReader.ReadInt16();

            if (fmt.Subchunk1Size == 18)
            {
              fmt.ExtraParamSize = sourceReader.ReadInt16();
            }

            // Bytes per whole sample frame across all channels, used as the step of the reversal
            // loop. Example: 2 channels at 16 bits give (2 * 16) / 8 = 4.
            bitesPerSample = (fmt.NumChannels * fmt.BitsPerSample) / 8;

            chunk.ChunckSize = fmt.Subchunk1Size;
            // Rewinds over the fmt fields just parsed so the whole fmt body can be kept raw in the
            // chunk list and written back unchanged.
            sourceReader.BaseStream.Seek(-fmt.Subchunk1Size, SeekOrigin.Current);
            chunk.Data = sourceReader.ReadBytes(fmt.DataLength);
          }
          else if (Util.ByteArrayCompare(Encoding.ASCII.GetBytes("data"), chunk.ChunkID) == true)
          {
            chunk.ChunckSize = sourceReader.ReadInt32();
            //Reads to the end of the chunck this way you it can be used on a non-ASD WAV file:
            chunk.Data = sourceReader.ReadBytes(chunk.ChunckSize);
            data = chunk;
          }
          else
          {
            chunk.ChunckSize = sourceReader.ReadInt32();
            //Reads to the end of the chunck this way you it can be used on a non-ASD WAV file:
            chunk.Data = sourceReader.ReadBytes(chunk.ChunckSize);
          }

          chuncks.Add(chunk);
        }

        sourceStream.Close();

        //Makes a new array to store the Data in reverse:
        byte[] newData = new byte[data.ChunckSize];
        // Reversal steps down from the end of the data chunk one block of bytesPerSample at a time
        // and copies each block forward in its original byte order, so samples swap places but
        // stay intact. Example: 16-bit stereo gives (2 * 16) / 8 = 4 bytes per step, so a
        // 1000-byte chunk takes 250 steps.
        int last = ((data.ChunckSize % 2 == 0) ? data.ChunckSize : data.ChunckSize - 1);
        int newDataLoc = 0;
        //Runs only on non-odd file sizes:
        while (last > 0)
        {
          int currentSampleTop = last - bitesPerSample;
          for (int currentSampleLowByte = currentSampleTop; currentSampleLowByte < last; currentSampleLowByte++)
          {
            newData[newDataLoc] = data.Data[currentSampleLowByte];
            newDataLoc++;
          }
          last -= bitesPerSample;
        }

        //If your file was odd, you need to add a zero for the last sample:
        if (data.ChunckSize % 2 == 1)
        {
          newData[data.ChunckSize - 1] = 0;
        }

        //And overwrites the data in the data Chunck with the new Data:
        data.Data = newData;

        //Now it writes the file back out the same as it came in:
        MemoryStream output = new MemoryStream((byte[])_soundBytes.Clone(), 0, _soundBytes.Length, true, true);
        output.Position = 0;  //força para o começo da stream.

        BinaryWriter writeOut = new BinaryWriter(output);
        for (int listLoc = 0; listLoc < chuncks.Count; listLoc++)
        {
          writeOut.Write(chuncks[listLoc].ChunkID);
          writeOut.Write(chuncks[listLoc].ChunckSize);
          writeOut.Write(chuncks[listLoc].Data);
        }

        output.Close();

        // GetBuffer still works after Close and returns the whole cloned array, so any trailing
        // bytes that no chunk rewrites are carried over from the input.
        result = output.GetBuffer();
      }
      catch (Exception e)
      {
        // After the error is reported the method returns null, so callers such as ReversedBytes
        // must be ready for a null result.
        Util.ThrowProcError(e, MethodBase.GetCurrentMethod());
        result = null;
      }

      return result;
    }

    /// <summary>Método estático que dado um arquivo de som, cria um outro arquivo contendo o som invertido no tempo.</summary>
    public static void ReverseSoundFile(string inputFile, string outputFile)
    {
      int bitesPerSample = 0;
      List<GenericChunck> chuncks;

      Stream sourceStream = new MemoryStream(File.ReadAllBytes(inputFile));
      BinaryReader sourceReader = new BinaryReader(sourceStream);

      RIFF_Header riff = new RIFF_Header();
      riff.ChunkID = sourceReader.ReadBytes(4);
      riff.ChunkSize = sourceReader.ReadInt32();
      riff.Format = sourceReader.ReadBytes(4);

      if (Util.ByteArrayCompare(Encoding.ASCII.GetBytes("WAVE"), riff.Format) == false)
        throw new LocalHandledException("Invalid file format.");

      Fmt_Subchunk fmt = new Fmt_Subchunk();
      GenericChunck data = new GenericChunck();

      chuncks = new List<GenericChunck>();

      GenericChunck chunk = new GenericChunck();
      chunk.ChunkID = riff.ChunkID;
      chunk.ChunckSize = riff.ChunkSize;
      chunk.Data = riff.Format;
      //Enforces that the RIFF chunck will be first on the list:
      chuncks.Add(chunk);

      //Loops until you have read everything:
      while (fmt.Subchunk1Size == 0 || data.ChunckSize == 0)
      {
        chunk = new GenericChunck();
        chunk.ChunkID = sourceReader.ReadBytes(4);
        if (Util.ByteArrayCompare(Encoding.ASCII.GetBytes("fmt "), chunk.ChunkID) == true)
        {
          fmt.Subchunk1ID = chunk.ChunkID;
          fmt.Subchunk1Size = sourceReader.ReadInt32();
          fmt.AudioFormat = sourceReader.ReadInt16();
          fmt.NumChannels = sourceReader.ReadInt16();
          fmt.SampleRate = sourceReader.ReadInt32();
          fmt.ByteRate = sourceReader.ReadInt32();
          fmt.BlockAlign = sourceReader.ReadInt16();
          fmt.BitsPerSample = sourceReader.ReadInt16();

          if (fmt.Subchunk1Size == 18)
          {
            fmt.ExtraParamSize = sourceReader.ReadInt16();
          }

          bitesPerSample = (fmt.NumChannels * fmt.BitsPerSample) / 8;

          chunk.ChunckSize = fmt.Subchunk1Size;
          sourceReader.BaseStream.Seek(-fmt.Subchunk1Size, SeekOrigin.Current);
          chunk.Data = sourceReader.ReadBytes(fmt.DataLength);
        }
        else if (Util.ByteArrayCompare(Encoding.ASCII.GetBytes("data"), chunk.ChunkID) == true)
        {
          chunk.ChunckSize = sourceReader.ReadInt32();
          //Reads to the end of the chunck this way you it can be used on a non-ASD WAV file:
          chunk.Data = sourceReader.ReadBytes(chunk.ChunckSize);
          data = chunk;
        }
        else
        {
          chunk.ChunckSize = sourceReader.ReadInt32();
          //Reads to the end of the chunck this way you it can be used on a non-ASD WAV file:
          chunk.Data = sourceReader.ReadBytes(chunk.ChunckSize);
        }

        chuncks.Add(chunk);
      }

      sourceStream.Close();

      //Makes a new array to store the Data in reverse:
      byte[] newData = new byte[data.ChunckSize];
      int last = ((data.ChunckSize % 2 == 0) ? data.ChunckSize : data.ChunckSize - 1);
      int newDataLoc = 0;
      //Runs only on non-odd file sizes:
      while (last > 0)
      {
        int currentSampleTop = last - bitesPerSample;
        for (int currentSampleLowByte = currentSampleTop; currentSampleLowByte < last; currentSampleLowByte++)
        {
          newData[newDataLoc] = data.Data[currentSampleLowByte];
          newDataLoc++;
        }
        last -= bitesPerSample;
      }

      //If your file was odd, you need to add a zero for the last sample:
      if (data.ChunckSize % 2 == 1)
      {
        newData[data.ChunckSize - 1] = 0;
      }

      //And overwrites the data in the data Chunck with the new Data:
      data.Data = newData;

      //Now it writes the file back out the same as it came in:
      Stream output = File.Create(outputFile);
      BinaryWriter writeOut = new BinaryWriter(output);
      for (int listLoc = 0; listLoc < chuncks.Count; listLoc++)
      {
        writeOut.Write(chuncks[listLoc].ChunkID);
        writeOut.Write(chuncks[listLoc].ChunckSize);
        writeOut.Write(chuncks[listLoc].Data);
      }

      output.Close();
    }

    protected override List<Rule> CreateRules()
    {
      List<Rule> rslt = base.CreateRules();

      rslt.Add(new SimpleRule("Title", "Título não pode ser nulo.", delegate()
      {
        // Throws if Title is null. The setter accepts null, and ClearValues resets it to an empty
        // string.
        return Title.Length != 0;
      }));

      rslt.Add(new SimpleRule("SoundBytes", "Faltando carregar o arquivo de som.", delegate()
      {
        return SoundBytes != null;
      }));

      rslt.Add(new SimpleRule("TimesToReplay", "Número de repetições deve estar entre 0 e 999.", delegate()
      {
        return TimesToReplay >= 0 && TimesToReplay <= 999;
      }));

      rslt.Add(new SimpleRule("BeforeDelay", "Pausa antes deve estar entre 0 e 60 s.", delegate()
      {
        return BeforeDelay >= 0f && BeforeDelay <= 60f;
      }));

      rslt.Add(new SimpleRule("AfterDelay", "Pausa após deve estar entre 0 e 60 s.", delegate()
      {
        return AfterDelay >= 0f && AfterDelay <= 60f;
      }));

      rslt.Add(new SimpleRule("PlaySoundReversed", "'Tocar invertido' só está disponível para arquivos wave ou wma.", delegate()
      {
        // Equivalent to requiring that reversal is off or the sound is not mp3.
        return PlaySoundReversed == false || PlaySoundReversed == true && SoundIsMp3 == false;
      }));

      return rslt;
    }


    /// <summary>Cria o audiostream a partir do som carregado (normal ou invertido), caso ainda não exista.
    /// Lança exceção no caso de não conseguir criar o audiostream adequado.</summary>
    public void SetSoundAudioStream()
    {
      // This does nothing while a stream already exists. Clearing m_AudioStream, which the
      // SoundBytes and PlaySoundReversed setters do, is what forces a rebuild.
      if (m_AudioStream != null)
        return;

      if (PlaySoundReversed == false)
        m_AudioStream = new WaveStream(new MemoryStream(SoundBytes));
      else
        m_AudioStream = new WaveStream(new MemoryStream(ReversedBytes));



      if (m_AudioStream.Length <= 0)
        throw new LocalHandledException("Arquivo Wave inválido.");

      //Checa o formato do som deste objeto e já deixa disponivel.
      m_Format = m_AudioStream.Format;
      if (m_Format.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_PCM && m_Format.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_IEEE_FLOAT)
        throw new LocalHandledException("Apenas arquivos de som Wave do tipo PCM são aceitos.");

      // Rewinds so playback starts at the beginning of the stream after the checks have read from
      // it.
      m_AudioStream.Position = 0;
    }

  }
}
