/*
 * Stores the content of a composite resource (two texts, two images as bytes, a sound clip,
 * playback flags and an association icon) as a serializable ResourceBase with change notification.
 * Unlike CompositeMessage it keeps no cached images, reversed audio or players, and Image1 and
 * Image2 decode the stored bytes on every read. Its only added validation is the shared
 * CompositeRule, which requires at least two of the five contents.
 */
namespace ValdeRix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    public class CompositeResource : ResourceBase
    {
        bool m_SoundIsMp3 = false;
        byte[] image1Bytes;
        byte[] image2Bytes;
        private bool m_PlaySoundReversed = false;
        byte[] soundBytes;

        private string textMessage1 = "";
        private string textMessage2 = "";
        private AssociationIcon associationIcon = AssociationIcon.None;
        string soundFileName = "";

        public CompositeResource(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
            // Setup is shared with the deserialization callback, which must set Type again because
            // the constructor is skipped when deserializing.
            this.MyInitializeThis();
        }
        public bool SoundIsMp3
        {
            get { return m_SoundIsMp3; }
            set
            {
                if (m_SoundIsMp3 != value)
                {
                    m_SoundIsMp3 = value;
                    // An mp3 sound cannot be played reversed, so turning this on clears
                    // PlaySoundReversed, which raises its own notification.
                    if (value)
                        this.PlaySoundReversed = false;
                    this.OnPropertyChanged("SoundIsMp3");
                }
            }
        }
        public string TextMessage1
        {
            get
            {
                // Returns the field directly; the initializer supplies an empty string for new
                // objects.
                return this.textMessage1;
            }
            set
            {
                // Compares the Util.TrimTxt result, so only a change that survives that step
                // raises TextMessage1.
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
        public System.Windows.Media.Imaging.BitmapImage Image1
        {
            get
            {
                // Decoded from image1Bytes on every read with nothing cached; no notification is
                // raised for Image1 when the bytes change.
                return Util.GetBitmapImageFromBytes(this.image1Bytes, 200);
            }
        }
        public byte[] Image1Bytes
        {
            get { return image1Bytes; }
            set
            {
                // Reference comparison: a different array with the same content still counts as a
                // change.
                if (image1Bytes != value)
                {
                    image1Bytes = value;
                    this.OnPropertyChanged("Image1Bytes");
                }
            }
        }
        public System.Windows.Media.Imaging.BitmapImage Image2
        {
            get 
            {
                return Util.GetBitmapImageFromBytes(this.image2Bytes, 200);
            }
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
                    // No reversed copy is kept in this class, so nothing else needs clearing.
                    soundBytes = value;
                    this.OnPropertyChanged("SoundBytes");
               }
            }
        }
        public string SoundFileName
        {
            get
            {
                // A name is reported only while sound bytes are present; with bytes but no stored
                // name the fixed default text is returned.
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

        void MyInitializeThis()
        {
            this.Type = ResourceType.Composition;
        }
        protected override List<Rule> CreateRules()
        {
            List<Rule> rules = base.CreateRules();
            // Same at-least-two-contents rule as CompositeMessage; ValidateCompositeRule reads
            // this object's five content properties.
            rules.Add(new CompositeRule("AssociationIcon", "Ao menos dois conteúdos devem ser informados.", this));
            return rules;
        }
        /// <summary>
        /// Restores Type after deserialization, since field values are filled in without running
        /// the constructor.
        /// </summary>
        [OnDeserialized]
        void OnDesserialized(StreamingContext context)
        {
            this.MyInitializeThis();
        }
    }
}
