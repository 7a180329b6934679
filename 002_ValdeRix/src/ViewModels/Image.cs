/*
 * An Image message whose content is raw image bytes. The bytes are serialized, while the decoded
 * bitmap and the load command are rebuilt on demand or after deserialization. Picking a file
 * through CommandLoadImage sets SourceBytes. That clears Source, so the next read decodes the new
 * bytes, and a validation rule requires SourceBytes to be set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ValdeRix.Commands;
using System.Windows.Media.Imaging;

namespace ValdeRix.ViewModels
{
    [Serializable()]
    public class Image : Message
    {
        [NonSerialized]
        private RelayCommand commandLoadImage;
        [NonSerialized]
        private double? _ZoomFactorApplied;
        [NonSerialized]
        private BitmapImage source;
        /// <summary>
        /// The only serialized image state; Source is derived from it.
        /// </summary>
        private byte[] sourceBytes;

        public Image()
        {
            this.MyInitializeThis();
        }

        public RelayCommand CommandLoadImage
        {
            get
            {
                return this.commandLoadImage;
            }
        }

        private void CommandLoadImage_Executed(object args)
        {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            openDialog.CheckFileExists = true;
            openDialog.Filter = "Arquivos de imagem(*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF)|*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF|Todos os arquivos (*.*)|*.*";
            openDialog.FilterIndex = 1;

            // Cancelling the dialog leaves SourceBytes unchanged.
            if (openDialog.ShowDialog() == true)
            {
                string filename = openDialog.FileName;
                this.SourceBytes = Util.GetFileBytes(filename);
            }
        }

        private bool CanExecute_CommandLoadImage(object args)
        {
            return true;
        }

        public double? ZoomFactorApplied
        {
            get { return this._ZoomFactorApplied; }
            set { this._ZoomFactorApplied = value; }
        }

        /// <summary>
        /// Decoded from sourceBytes on first read, with 200 passed to GetBitmapImageFromBytes, and
        /// cached until SourceBytes changes.
        /// </summary>
        public BitmapImage Source
        {
            get
            {
                if (this.source != null)
                {
                    return this.source;
                }
                this.source = Util.GetBitmapImageFromBytes(this.sourceBytes, 200);
                return this.source;
            }
            set
            {
                if (this.source != value)
                {
                    this.source = value;
                    OnPropertyChanged("Source");
                }
            }
        }

        public byte[] SourceBytes
        {
            get
            {
                return this.sourceBytes;
            }
            set
            {
                if (this.sourceBytes != value)
                {
                    this.sourceBytes = value;
                    OnPropertyChanged("SourceBytes");
                    // Dropping the cached bitmap raises a Source change, and the next read decodes
                    // the new bytes.
                    this.Source = null;
                }
            }
        }

        #region Serialization Housekeeping

        public override void ClearValues()
        {
            // Goes through the property, so the cached bitmap is dropped as well.
            SourceBytes = null;
        }

        /// <summary>
        /// Used by NetDataContractSerializer to 
        /// initialize a deserialized object
        /// </summary>
        [OnDeserialized]
        void OnDesserialized(StreamingContext context)
        {
            // this has to be added here as these are not serialized
            MyInitializeThis();
        }

        /// <summary>
        /// Called from the constructor and after deserialization, because the NonSerialized command
        /// is not restored and Type must be Image both times.
        /// </summary>
        private void MyInitializeThis()
        {
            this.Type = MsgType.Image;
            this.commandLoadImage = new RelayCommand(this.CommandLoadImage_Executed, this.CanExecute_CommandLoadImage);
        }

        #endregion

        #region Rules

        protected override List<Rule> CreateRules()
        {
            List<Rule> OriginalRules = base.CreateRules();
            // Adds a rule that fails while SourceBytes is null, on top of the base Message rules.
            OriginalRules.Add(new SimpleRule("SourceBytes", "Faltando carregar o arquivo de imagem.",
                delegate()
                {
                    return (SourceBytes != null);
                }));
            return OriginalRules;
        }

        #endregion
    }
}
