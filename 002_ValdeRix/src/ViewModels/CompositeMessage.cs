/*
 * Holds the editable content of a composite message (two texts, two images kept as raw bytes, an
 * optional sound clip and an association icon) and turns it into objects for display and playback.
 * The byte arrays are serialized. Decoded images and the audio stream are NonSerialized and
 * rebuilt on demand from those bytes, while player objects are assigned from outside. Setters
 * raise PropertyChanged only when the value changes, and changing bytes discards what was derived
 * from them. CreateRules adds validation, and CompositeRule counts the five contents of either
 * this class or CompositeResource, requiring at least two.
 */
namespace ValdeRix.ViewModels
{
    using System;
    using System.Windows.Media.Imaging;
    using WMPLib;
    using WaveLib;
    using System.Collections.Generic;

    [Serializable]
    public class CompositeMessage : Message, ISoundPlayer
    {
        private string textMessage1 = "";
        private string textMessage2 = "";
        private AssociationIcon associationIcon = AssociationIcon.None;
        /// <summary>
        /// Fields marked NonSerialized come back as null or default after deserialization;
        /// AudioStream and the Image getters rebuild theirs from the serialized byte arrays.
        /// </summary>
        [NonSerialized]
        WaveStream m_AudioStream = null;
        [NonSerialized]
        WaveFormat m_Format;
        [NonSerialized]
        WindowsMediaPlayer m_WMPlayer;
        [NonSerialized]
        WaveOutPlayer m_SoundPlayer;
        string m_Title;
        [NonSerialized]
        BitmapImage _Image1;
        byte[] image1Bytes;
        [NonSerialized]
        double? _ZoomFactorApplied;
        [NonSerialized]
        BitmapImage _Image2;
        byte[] image2Bytes;
        bool m_SoundIsMp3 = false;
        bool m_PlaySoundReversed = false;
        /// <summary>
        /// The clip as loaded: wave data, or the unchanged mp3 file contents when SoundIsMp3 is
        /// set.
        /// </summary>
        byte[] soundBytes;
        /// <summary>
        /// Cache of Sound.ReverseSound applied to soundBytes; emptied whenever SoundBytes changes.
        /// </summary>
        byte[] reversedBytes;
        string soundFileName = "";
        /// <summary>
        /// Path of a temporary copy of an mp3 clip, set by the sound-loading handler; null is
        /// turned into an empty string on construction and after deserialization.
        /// </summary>
        string m_TempSoundFilename = "";
        
        //Constructors
        public CompositeMessage()
        {
            // Setup is shared with the deserialization callback, because formatter-based
            // deserialization does not run constructors.
            this.MyInitializeThis();
        }

        //Properties
        public WaveStream AudioStream
        {
            get 
            {
                // Built lazily on first read, so a message with no sound never creates a stream
                // here; SetSoundAudioStream needs SoundBytes to be non-null.
                if (m_AudioStream == null)
                {
                    SetSoundAudioStream();            
                }
                return m_AudioStream;
            }
            set
            {
                m_AudioStream = value;
            }
        }
        public WaveFormat Format
        {
            // Filled only by SetSoundAudioStream, so read AudioStream first if this must match the
            // current sound.
            get { return m_Format; }
        }
        public WindowsMediaPlayer WMPlayer
        {
            get { return m_WMPlayer; }
            set { m_WMPlayer = value; }
        }
        public WaveOutPlayer SoundPlayer
        {
            get { return m_SoundPlayer; }
            set
            {
                // Setting null detaches the exhibitor's PlayerFinishedPlaying handler from the
                // current player, so a released player no longer calls back. A non-null player
                // gets that handler attached, so the exhibitor learns when playback ends.
                if (value == null)
                {
                    if (m_SoundPlayer != null)
                    {
                        m_SoundPlayer.FinishedPlaying -= App.MainModel.MessageListsExhibitor.MessageExhibitor.PlayerFinishedPlaying;
                        m_SoundPlayer = value;
                    }
                    else
                        m_SoundPlayer = value;
                }
                else
                {
                    m_SoundPlayer = value;
                    m_SoundPlayer.FinishedPlaying += App.MainModel.MessageListsExhibitor.MessageExhibitor.PlayerFinishedPlaying;
                }
            }
        }
        public string Title
        {
            get { return m_Title; }
            set
            {
                    if (m_Title != value)
                    {
                        m_Title = value;
                        this.OnPropertyChanged("Title");
                    }
            }
        }
        public string TextMessage1
        {
            get
            {
                // Null becomes an empty string here, so callers such as ValidateCompositeRule can
                // call Trim on the result.
                if (this.textMessage1 == null)
                    this.textMessage1 = "";

                return this.textMessage1;
            }
            set
            {
                // The incoming value is passed through Util.TrimTxt before comparing, so a value
                // that only differs before that step raises no notification.
                if (Util.TrimTxt(value) != this.textMessage1)
                {
                    this.textMessage1 = Util.TrimTxt(value);
                    this.OnPropertyChanged("TextMessage1");
                }
            }
        }
        public string TextMessage2
        {
            get
            {
                if (this.textMessage2 == null)
                    this.textMessage2 = "";

                return this.textMessage2;
            }
            set
            {
                if (Util.TrimTxt(value) != this.textMessage2)
                {
                    this.textMessage2 = Util.TrimTxt(value);
                    this.OnPropertyChanged("TextMessage2");
                }
            }
        }
        public AssociationIcon AssociationIcon
        {
            get
            {
                return this.associationIcon;
            }
            set
            {
                if (this.associationIcon != value)
                {
                    this.associationIcon = value;
                    this.OnPropertyChanged("AssociationIcon");
                }
            }
        }
        public BitmapImage Image1
        {
            get
            {
                // Without an assigned image, every read decodes image1Bytes again through
                // Util.GetBitmapImageFromBytes; the result is returned but not stored in _Image1.
                if (_Image1 == null)
                {
                    return Util.GetBitmapImageFromBytes(this.image1Bytes, 200);
                }
                return _Image1;
            }
            set { _Image1 = value; }
        }
        public byte[] Image1Bytes
        {
            get { return image1Bytes; }
            set
            {
                // Arrays compare by reference, so a new array with identical content still counts
                // as a change.
                if (image1Bytes != value)
                {
                    image1Bytes = value;
                    this.OnPropertyChanged("Image1Bytes");
                    // Drops any assigned image so the next Image1 read decodes the new bytes
                    // instead of showing the old picture.
                    this.Image1 = null;
                }
            }
        }
        public double? ZoomFactorApplied
        {
            get { return _ZoomFactorApplied; }
            set { _ZoomFactorApplied = value; }
        }
        public BitmapImage Image2
        {
            get
            {
                if (_Image2 == null)
                {
                    return Util.GetBitmapImageFromBytes(this.image2Bytes, 200);
                }
                return _Image2;
            }
            set { _Image2 = value; }
        }
        public byte[] Image2Bytes
        {
            get { return image2Bytes; }
            set
            {
                if (image2Bytes != value)
                {
                    image2Bytes = value;
                    this.OnPropertyChanged("Image2Bytes");
                    // As with Image1Bytes, the assigned image is cleared so Image2 follows the new
                    // bytes.
                    this.Image2 = null;
                }
            }
        }
        public bool SoundIsMp3
        {
            get { return m_SoundIsMp3; }
            set
            {
                if (m_SoundIsMp3 != value)
                {
                    m_SoundIsMp3 = value;
                    // An mp3 clip cannot be played reversed, so switching to mp3 turns
                    // PlaySoundReversed off through its setter, which raises its own notification.
                    if (value )
                        this.PlaySoundReversed = false;
                    this.OnPropertyChanged("SoundIsMp3");
                }
            }
        }
        public bool PlaySoundReversed
        {
            get { return m_PlaySoundReversed; }
            set
            {
                if (m_PlaySoundReversed != value)
                {
                    m_PlaySoundReversed = value;
                    this.OnPropertyChanged("PlaySoundReversed");
                }
            }
        }
        public byte[] SoundBytes
        {
            get { return soundBytes; }
            set
            {
                if (value != soundBytes)
                {
                    soundBytes = value;
                    // The cached reversed copy belongs to the old clip, so it is discarded and
                    // rebuilt on the next ReversedBytes read.
                    reversedBytes = null;
                    this.OnPropertyChanged("SoundBytes");
                }
            }
        }
        public byte[] ReversedBytes
        {
            get
            {
                // Computed once per clip and then reused; with no SoundBytes it stays null.
                if (reversedBytes == null && this.SoundBytes != null)
                {
                    this.reversedBytes = Sound.ReverseSound(this.SoundBytes);
                }
                return reversedBytes;
            }
            set
            {
                if (value != reversedBytes)
                {
                    reversedBytes = value;
                    this.OnPropertyChanged("ReversedBytes");
                }
            }
        }
        public string TempSoundFilename
        {
            get { return m_TempSoundFilename; }
            set
            {
                if (m_TempSoundFilename != value)
                {
                    m_TempSoundFilename = value;
                    this.OnPropertyChanged("TempSoundFilename");
                }
            }
        }
        public string SoundFileName
        {
            get
            {
                // With SoundBytes set and no stored name the fixed default text is returned; with
                // SoundBytes null an empty string is returned even if a name was stored.
                if (soundBytes != null && !String.IsNullOrEmpty(soundFileName))
                {
                    return soundFileName;
                }
                return (soundBytes != null) ? "Arquivo de som." : "";
            }
            set
            {
                if (value != soundFileName)
                {
                    soundFileName = value;
                    this.OnPropertyChanged("SoundFileName");
                }
            }
        }

        //Methods
        public override void ClearValues()
        {
            // Each reset goes through the property setters, so bindings are notified for every
            // value that actually changes. Clearing SoundBytes already empties the reversed cache,
            // so the ReversedBytes assignment that follows raises nothing.
            this.AssociationIcon = AssociationIcon.None;
            this.Image1Bytes = null;
            this.Image2Bytes = null;
            this.SoundBytes = null;
            this.PlaySoundReversed = false ;
            this.ReversedBytes = null;
            this.SoundFileName = "";
            this.TextMessage1 = "";
            this.TextMessage2 = "";
            this.Title = "";
        }
        /// <summary>
        /// Reapplies the constructor's setup after the formatter has filled the fields.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDesserialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.MyInitializeThis();
        }
        void MyInitializeThis()
        {
            // The temp filename check guards against deserialized data carrying null in that
            // field.
            this.Type = MsgType.Composite;
            if (this.m_TempSoundFilename == null)
                this.m_TempSoundFilename = "";
        }
        protected override List<Rule> CreateRules()
        {
            List<Rule> rules = base.CreateRules();
            rules.Add(new CompositeRule("AssociationIcon", "Ao menos dois conteúdos devem ser informados.", this));
            // Example: an association icon set while only Image1Bytes is present fails this rule;
            // AssociationIcon.None passes whatever images are present.
            rules.Add(new SimpleRule("AssociationIcon", "Para informar um ícone de associação, é necessário que duas imagens estejam informadas.",
                () => { return (this.AssociationIcon == AssociationIcon.None) || (this.Image1Bytes != null && this.Image2Bytes != null); }));
            // This check is false only when PlaySoundReversed and SoundIsMp3 are both true; every
            // other combination passes.
            rules.Add(new SimpleRule("PlaySoundReversed", "'Tocar invertido' só está disponível para arquivos wave ou wma.",
                () => { return !this.PlaySoundReversed || !this.SoundIsMp3 || (this.PlaySoundReversed && !this.SoundIsMp3); }));
            return rules;
    
        }
        public void SetSoundAudioStream()
        {
            // The previous stream is disposed before being replaced, so rebuilding after the sound
            // or the reversed flag changes does not leave the old stream open.
            if(m_AudioStream != null)
                m_AudioStream.Dispose();

            // PlaySoundReversed chooses between the raw clip and its reversed copy; a null buffer
            // makes the MemoryStream constructor throw.
            if (!this.PlaySoundReversed)
                m_AudioStream = new WaveStream(new System.IO.MemoryStream(this.SoundBytes));
            else
                m_AudioStream = new WaveStream(new System.IO.MemoryStream(this.ReversedBytes));

            // A stream with no length is rejected with LocalHandledException.
            if (m_AudioStream.Length <= 0)
            {
                throw new LocalHandledException("Arquivo Wave inválido.");
            }

            m_Format = m_AudioStream.Format;

            // Only PCM and IEEE float formats are accepted; any other format tag raises
            // LocalHandledException.
            if (m_Format.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_PCM && m_Format.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_IEEE_FLOAT)
            {
                throw new LocalHandledException("Apenas arquivos de som Wave do tipo PCM são aceitos.");
            }
            // The stream is rewound to its start before it is handed out.
            m_AudioStream.Position = 0;
        } 
    }
    /// <summary>
    /// Rule whose check is ValidateCompositeRule; the delegate closes over the object, so each
    /// evaluation reads its current values.
    /// </summary>
    public class CompositeRule : SimpleRule
    {
        public CompositeRule(string propertyName, string brokenDescription, ViewModelBase domainObject)
            : base(propertyName, brokenDescription, delegate { return ValidateCompositeRule(domainObject); })
        { }
        public static bool ValidateCompositeRule(ViewModelBase domainObject )
        {
            CompositeMessage msg;
            CompositeResource rsc = null;
            // One slot per content (two texts, two images and the sound), each holding 1 when
            // present and 0 when absent.
            int[] fieldsPopulated = new int[5];

            msg = domainObject as CompositeMessage;
            if (msg != null)
            {
                fieldsPopulated[0] = Convert.ToInt32((msg.TextMessage1.Trim().Length > 0));
                fieldsPopulated[1] = Convert.ToInt32((msg.TextMessage2.Trim().Length > 0));
                fieldsPopulated[2] = Convert.ToInt32((msg.Image1Bytes != null));
                fieldsPopulated[3] = Convert.ToInt32((msg.Image2Bytes != null));
                fieldsPopulated[4] = Convert.ToInt32((msg.SoundBytes != null));
            }
            else
            {
                // CompositeResource exposes the same five content properties, so it is counted the
                // same way; any other type throws LocalHandledException.
                rsc = domainObject as CompositeResource;
                if (rsc != null)
                {
                    fieldsPopulated[0] = Convert.ToInt32((rsc.TextMessage1.Trim().Length > 0));
                    fieldsPopulated[1] = Convert.ToInt32((rsc.TextMessage2.Trim().Length > 0));
                    fieldsPopulated[2] = Convert.ToInt32((rsc.Image1Bytes != null));
                    fieldsPopulated[3] = Convert.ToInt32((rsc.Image2Bytes != null));
                    fieldsPopulated[4] = Convert.ToInt32((rsc.SoundBytes != null));
                }
                else
                    throw new LocalHandledException("Tipo inválido para ser validado pela regra CompositeRule.");
            }
            // Example: TextMessage1 of only spaces trims to length 0, and with Image1Bytes and
            // SoundBytes set the sum is 0+0+1+0+1 = 2, which passes; a single image alone gives 1
            // and fails.
            return (Math.Abs(fieldsPopulated[0] + fieldsPopulated[1] + fieldsPopulated[2] + fieldsPopulated[3] + fieldsPopulated[4]) >= 2);
        }
    }
}
