/*
 * Provides a templated WPF editor for one message (text, image, sound or composite) that fills its
 * bound message from the clipboard through a paste command and from drag-and-drop of "Message" or
 * "Resource" data. OnApplyTemplate finds the named template parts. It wires drag-enter, drag-over
 * and drop handlers to most of them, and press and move handlers to the parts that can start a
 * drag. A left press records a screen start point. A later move past the system drag distance
 * makes InitiateControlDragDrop package the pressed part as a "Message" and run a copy drag. Drops
 * are screened in HandleDragEnter, then HandleDrop routes them to HandleDropMessage or
 * HandleDropResource, which copy fields into the bound message and pick a composite slot by the
 * element's name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValdeRix.Commands;
using ValdeRix.Views;
using System.ComponentModel;

using System.Reflection;
using ValdeRix.ViewModels;

using database = ValdeRix.ViewModels;
using Image = ValdeRix.ViewModels.Image;
using System.Windows.Markup;
using System.Windows.Baml2006;
using System.Drawing;

namespace ValdeRix.Controls
{
    public class MessageEditVw : ViewControlBase
    {
        static MessageEditVw()
        {
            // Makes WPF look up the default style keyed by MessageEditVw rather than the base
            // type's, so the template with the named parts searched in OnApplyTemplate comes from
            // that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageEditVw), new FrameworkPropertyMetadata(typeof(MessageEditVw)));
        }

        private RelayCommand commandPaste;

        public MessageEditVw()
        {
            // Availability is decided by CanExecute_CommandPaste, which only checks clipboard
            // formats; the execute handler does the type and validity checks.
            this.commandPaste = new RelayCommand(this.CommandPaste_Executed, this.CanExecute_CommandPaste);
        }

        #region Properties
        /// <summary>
        /// Read-only; it returns the single instance created in the constructor.
        /// </summary>
        public RelayCommand CommandPaste
        {
            get
            {
                return this.commandPaste;
            }
        }
        #endregion

        #region Methods


        /// <summary>
        /// Raised with null event args from OnApplyTemplate after the control has been measured,
        /// and only when the DataContext is a Message in edition, so subscribers can read the fresh
        /// DesiredSize.
        /// </summary>
        public event EventHandler DesiredSizeChanged;
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        /// <summary>
        /// Replaces the DataContext with a new message built from the clipboard. A "Message" entry
        /// wins over a "Resource" entry when both are present, because the message branch always
        /// returns. The DataContext is left unchanged when neither format is present or the
        /// resource is not valid, although the cancel step still runs in the resource case.
        /// </summary>
        private void CommandPaste_Executed(object args)
        {
            bool hasMessageData = Clipboard.ContainsData("Message");
            bool hasResourceData = Clipboard.ContainsData("Resource");
            // Re-checked at execution time, since clipboard contents can change after
            // CanExecute_CommandPaste last ran.
            if(!(hasMessageData || hasResourceData))
            {
                return;
            }

            #region Cancelar a edição do que estiver em edição
            // The parent's cancel command is executed for the current DataContext before any
            // replacement, and it runs even when the paste later returns early.
            if(this.DataContext!=null)
            {
                (this.DataContext as Message).Parent.CommandCancelMessageEdition.Execute(null);
            }
            #endregion

            if(hasMessageData)
            {
                var message = Clipboard.GetData("Message") as Message;

                // Pasting the very instance already shown is ignored; the check compares the
                // object itself, not its contents.
                if(this.DataContext==message)
                {
                    return;
                }

                // The clipboard object is cloned and marked new, then given the next ordinal and a
                // fresh key, so the pasted copy shares neither ordinal nor key with the message it
                // was copied from.
                message = message.Clone<Message>();
                message.MarkNew(true);

                this.DataContext = message;



                // The ordinal is the parent's current message count, which places the copy after
                // the existing ones: a list holding three messages gives the paste ordinal 3.
                message.Ordinal = message.Parent.Messages.Count;
                // A GUID with its hyphens removed, which gives a 32-character hexadecimal key.
                message.Key = Guid.NewGuid().ToString().Replace("-", "");

                // BeginEdit is skipped when the clone already reports InEdition, so it is not
                // entered twice.
                if(!message.InEdition)
                {
                    message.BeginEdit();
                }
                return;
            }
            if(hasResourceData)
            {
                MessageList parent;
                // Each resource kind below builds a fresh message of the matching type. A resource
                // of any other kind, or a null result from the cast, matches no branch and the
                // method ends without changing the DataContext.
                var resource = Clipboard.GetData("Resource") as ResourceBase;

                #region Criar mensagem de texto
                // An invalid resource is rejected before anything is created. The new Text becomes
                // the DataContext first, and its ordinal is then taken from its Parent's message
                // count.
                if(resource is TextResource)
                {
                    if(!resource.IsValid)
                    {
                        return;
                    }
                    var message = new Text();
                    message.MessageText = (resource as TextResource).Message;
                    this.DataContext = message;
                    parent = message.Parent;
                    message.Ordinal = parent.Messages.Count;
                    message.BeginEdit();
                    return;
                }
                #endregion
                #region Criar mensagem de imagem
                // Only the image bytes are taken over from the resource.
                if(resource is ImageResource)
                {
                    if(!resource.IsValid)
                    {
                        return;
                    }
                    var message = new Image();
                    message.SourceBytes = (resource as ImageResource).ImageData;
                    this.DataContext = message;
                    parent = message.Parent;
                    message.Ordinal = parent.Messages.Count;
                    message.BeginEdit();
                    return;
                }

                #endregion
                #region Criar mensagem de som
                // Title, sound bytes and the reversed and MP3 flags are copied; no other values
                // are read from the resource.
                if(resource is SoundResource)
                {
                    if(!resource.IsValid)
                    {
                        return;
                    }
                    var message = new Sound();
                    message.Title = (resource as SoundResource).Title;
                    message.SoundBytes = (resource as SoundResource).SoundData;
                    message.PlaySoundReversed = (resource as SoundResource).PlaySoundReversed;
                    message.SoundIsMp3 = (resource as SoundResource).SoundIsMp3;
                    this.DataContext = message;
                    parent = message.Parent;
                    message.Ordinal = parent.Messages.Count;
                    message.BeginEdit();

                    return;
                }
                #endregion
                #region Criar mensagem composta
                // Every composite part the resource carries is copied: both texts, both images,
                // the association icon, and the sound bytes with their two flags.
                if(resource is CompositeResource)
                {
                    if(!resource.IsValid)
                    {
                        return;
                    }
                    var message = new CompositeMessage();
                    var cr = (resource as CompositeResource);
                    message.TextMessage1 = cr.TextMessage1;
                    message.TextMessage2 = cr.TextMessage2;
                    message.Image1Bytes = cr.Image1Bytes;
                    message.Image2Bytes = cr.Image2Bytes;
                    message.AssociationIcon = cr.AssociationIcon;
                    message.SoundBytes = cr.SoundBytes;
                    message.PlaySoundReversed = cr.PlaySoundReversed;
                    message.SoundIsMp3 = cr.SoundIsMp3;
                    this.DataContext = message;
                    parent = message.Parent;
                    message.Ordinal = parent.Messages.Count;
                    message.BeginEdit();

                    return;
                }
                #endregion
                #region Criar mensagem a partir do item de um dicionário
                // A dictionary item becomes a composite whose first text is the word and whose
                // second text is the translation; no image or sound is assigned.
                if(resource is DictionaryItemResource)
                {
                    if(!resource.IsValid)
                    {
                        return;
                    }
                    var message = new CompositeMessage();
                    message.TextMessage1 = (resource as DictionaryItemResource).Word;
                    message.TextMessage2 = (resource as DictionaryItemResource).Translation;
                    this.DataContext = message;
                    parent = message.Parent;
                    message.Ordinal = parent.Messages.Count;
                    message.BeginEdit();

                    return;
                }
                #endregion
                
            }
        }
        /// <summary>
        /// Enables paste whenever the clipboard holds a "Message" or "Resource" entry, without
        /// inspecting the object. The command can therefore be enabled while execution does
        /// nothing, for example with an invalid resource.
        /// </summary>
        private bool CanExecute_CommandPaste(object args)
        {
            bool hasMessageData = Clipboard.ContainsData("Message");
            bool hasResourceData = Clipboard.ContainsData("Resource");
            if(!(hasMessageData || hasResourceData))
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Template parts found by name in OnApplyTemplate. Each stays null when the applied
        /// template has no element of that name, and handlers are attached only to the parts that
        /// were found.
        /// </summary>
        public Grid gridFill { get; set; }
        public Label lblImage1 { get; set; }
        public Label lblImage2 { get; set; }
        public Border brdImage1 { get; set; }
        public Border brdImage2 { get; set; }
        public Border brdImgSound { get; set; }
        public System.Windows.Controls.Image Image1 { get; set; }
        public System.Windows.Controls.Image Image2 { get; set; }
        public TextBox txtAdornerMsg1 { get; set; }
        public TextBox txtAdornerMsg2 { get; set; }
        public TextBox txtMsg1 { get; set; }
        public TextBox txtMsg2 { get; set; }
        public TextBlock tbText1 { get; set; }
        public TextBlock tbText2 { get; set; }
        public TextBox txtAdornerSnd { get; set; }
        public TextBox txtSound { get; set; }
        public TextBox txtTitle { get; set; }
        public TextBox txtPausaAntes { get; set; }
        public TextBox txtPausaApos { get; set; }
        public TextBox txtRepeticoes { get; set; }
        public System.Windows.Controls.Image imgSound { get; set; }
        public TextBlock tbTitle { get; set; }
        public Button btnLoadSound { get; set; }

        /// <summary>
        /// Elements that show content (tbText1, tbText2, tbTitle, Image1, Image2, imgSound) get the
        /// press, right-press and move handlers that can start a drag. Editing parts get drag-enter
        /// and drop, and most also get drag-over.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Measuring against an effectively unbounded size lets the control report the size its
            // content wants; that is the DesiredSize that DesiredSizeChanged subscribers see.
            this.Measure(new System.Windows.Size(100000, 100000));

            // The event is raised only for a Message that is in edition; any other DataContext, or
            // none, skips it.
            if(this.DataContext != null)
            {
                if((this.DataContext as Message) != null)
                {
                    if((this.DataContext as Message).InEdition)
                    {
                        if(DesiredSizeChanged != null)
                        {
                            DesiredSizeChanged(this, null);
                        }
                    }
                }
            }

            #region Pegando drops no todo do controle
            // The control itself also takes these events, so data released over a part without
            // handlers still reaches a drop handler. Drop bubbles upward, so a part that marks it
            // handled keeps it from the control's handler. The preview events tunnel from the
            // control downward.
            this.PreviewDragEnter += this.HandleDragEnter;
            this.Drop += this.HandleDrop;
            this.PreviewDragOver += HandleDragOver;
            #endregion

            #region gridFill
            // gridFill gets right-press and move handlers but no left press. Its name has no case
            // in InitiateControlDragDrop, so moves over it never start a drag. As a drop target
            // its name maps to a composite's first image.
            this.gridFill = base.Template.FindName("gridFill", this) as Grid;
            if (this.gridFill != null)
            {
                this.gridFill.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.gridFill.MouseMove += this.HandleMouseMove;
                this.gridFill.PreviewDragEnter += this.HandleDragEnter;
                this.gridFill.Drop += this.HandleDrop;
                this.gridFill.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region imagem e som
            // brdImgSound and btnLoadSound accept drops, but their names have no case in the
            // composite switches. Drops there only change a bound Text, Image or Sound message.
            this.brdImgSound = base.Template.FindName("brdImgSound", this) as Border;
            if (this.brdImgSound != null)
            {
                this.brdImgSound.PreviewDragEnter += this.HandleDragEnter;
                this.brdImgSound.Drop += this.HandleDrop;
            }
            #endregion
            #region Imagem 1
            this.brdImage1 = base.Template.FindName("brdImage1", this) as Border;
            if (this.brdImage1 != null)
            {
                this.brdImage1.PreviewDragEnter += this.HandleDragEnter;
                this.brdImage1.Drop += this.HandleDrop;
            }
            #endregion
            #region Imagem 2
            this.brdImage2 = base.Template.FindName("brdImage2", this) as Border;
            if (this.brdImage2 != null)
            {
                this.brdImage2.PreviewDragEnter += this.HandleDragEnter;
                this.brdImage2.Drop += this.HandleDrop;
            }
            #endregion
            #region lblImage1
            this.lblImage1 = base.Template.FindName("lblImage1", this) as Label;
            if (this.lblImage1 != null)
            {
                this.lblImage1.PreviewDragEnter += this.HandleDragEnter;
                this.lblImage1.Drop += this.HandleDrop;
            }
            #endregion
            #region lblImage2
            this.lblImage2 = base.Template.FindName("lblImage2", this) as Label;
            if (this.lblImage2 != null)
            {
                this.lblImage2.PreviewDragEnter += this.HandleDragEnter;
                this.lblImage2.Drop += this.HandleDrop;
            }
            #endregion
            #region Mensagem Texto1
            // The adorner and text boxes also take drag-over, so the drag-enter checks keep
            // running while the pointer moves across them.
            this.txtAdornerMsg1 = base.Template.FindName("txtAdornerMsg1", this) as TextBox;
            if (this.txtAdornerMsg1 != null)
            {
                this.txtAdornerMsg1.PreviewDragEnter += this.HandleDragEnter;
                this.txtAdornerMsg1.Drop += this.HandleDrop;
                this.txtAdornerMsg1.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Mensagem Texto2
            this.txtAdornerMsg2 = base.Template.FindName("txtAdornerMsg2", this) as TextBox;
            if (this.txtAdornerMsg2 != null)
            {
                this.txtAdornerMsg2.PreviewDragEnter += this.HandleDragEnter;
                this.txtAdornerMsg2.Drop += this.HandleDrop;
                this.txtAdornerMsg2.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Mensagem Texto Som
            this.txtAdornerSnd = base.Template.FindName("txtAdornerSnd", this) as TextBox;
            if (this.txtAdornerSnd != null)
            {
                this.txtAdornerSnd.PreviewDragEnter += this.HandleDragEnter;
                this.txtAdornerSnd.Drop += this.HandleDrop;
                this.txtAdornerSnd.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Mensagem de Texto
            this.txtMsg1 = base.Template.FindName("txtMsg1", this) as TextBox;
            if (this.txtMsg1 != null)
            {
                this.txtMsg1.PreviewDragEnter += this.HandleDragEnter;
                this.txtMsg1.Drop += this.HandleDrop;
                this.txtMsg1.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Mensagem de Texto
            this.txtMsg2 = base.Template.FindName("txtMsg2", this) as TextBox;
            if (this.txtMsg2 != null)
            {
                this.txtMsg2.PreviewDragEnter += this.HandleDragEnter;
                this.txtMsg2.Drop += this.HandleDrop;
                this.txtMsg2.PreviewDragOver += this.HandleDragOver;
            }
            #endregion

            #region Mensagem TextBlock1
            // Text blocks, the sound title and the images are the drag sources. A left press
            // records the start point, a right press records the source, and a move decides when a
            // drag starts.
            this.tbText1 = base.Template.FindName("tbText1", this) as TextBlock;
            if (this.tbText1 != null)
            {
                this.tbText1.PreviewMouseLeftButtonDown += this.HandleMouseDown;
                this.tbText1.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.tbText1.MouseMove += this.HandleMouseMove;
                this.tbText1.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Mensagem TextBlock 2
            this.tbText2 = base.Template.FindName("tbText2", this) as TextBlock;
            if (this.tbText2 != null)
            {
                this.tbText2.PreviewMouseLeftButtonDown += this.HandleMouseDown;
                this.tbText2.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.tbText2.MouseMove += this.HandleMouseMove;
                this.tbText2.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Som
            this.tbTitle = base.Template.FindName("tbTitle", this) as TextBlock;
            if (this.tbTitle != null)
            {

                this.tbTitle.PreviewMouseLeftButtonDown += this.HandleMouseDown;
                this.tbTitle.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.tbTitle.MouseMove += this.HandleMouseMove;

                this.tbTitle.PreviewDragOver += this.HandleDragOver;

            }
            this.txtSound = base.Template.FindName("txtSound", this) as TextBox;
            if (this.txtSound != null)
            {
                this.txtSound.PreviewDragEnter += this.HandleDragEnter;
                this.txtSound.Drop += this.HandleDrop;
                this.txtSound.PreviewDragOver += this.HandleDragOver;
            }
            this.txtTitle = base.Template.FindName("txtTitle", this) as TextBox;
            if (this.txtTitle != null)
            {
                this.txtTitle.PreviewDragEnter += this.HandleDragEnter;
                this.txtTitle.Drop += this.HandleDrop;
                this.txtTitle.PreviewDragOver += this.HandleDragOver;
            }
            // The pause and repetition boxes are only looked up; they get no handlers and take no
            // part in drag-and-drop.
            this.txtPausaAntes = base.Template.FindName("txtPausaAntes", this) as TextBox;
            this.txtPausaApos = base.Template.FindName("txtPausaApos", this) as TextBox;
            this.txtRepeticoes = base.Template.FindName("txtRepeticoes", this) as TextBox;
            #endregion
            #region Imagem1
            this.Image1 = base.Template.FindName("Image1", this) as System.Windows.Controls.Image;
            if (this.Image1 != null)
            {
                this.Image1.PreviewMouseLeftButtonDown += this.HandleMouseDown;
                this.Image1.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.Image1.MouseMove += this.HandleMouseMove;

                this.Image1.PreviewDragEnter += this.HandleDragEnter;
                this.Image1.Drop += this.HandleDrop;
                this.Image1.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region Imagem2
            this.Image2 = base.Template.FindName("Image2", this) as System.Windows.Controls.Image;
            if (this.Image2 != null)
            {
                this.Image2.PreviewMouseLeftButtonDown += this.HandleMouseDown;
                this.Image2.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.Image2.MouseMove += this.HandleMouseMove;

                this.Image2.PreviewDragEnter += this.HandleDragEnter;
                this.Image2.Drop += this.HandleDrop;
                this.Image2.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region imgSound
            this.imgSound = base.Template.FindName("imgSound", this) as System.Windows.Controls.Image;
            if (this.imgSound != null)
            {
                this.imgSound.PreviewMouseLeftButtonDown += this.HandleMouseDown;
                this.imgSound.PreviewMouseRightButtonDown += this.HandlePreviewMouseRightButtonDown;
                this.imgSound.MouseMove += this.HandleMouseMove;

                this.imgSound.PreviewDragEnter += this.HandleDragEnter;
                this.imgSound.Drop += this.HandleDrop;
                this.imgSound.PreviewDragOver += this.HandleDragOver;
            }
            #endregion
            #region btnLoadSound
            this.btnLoadSound = base.Template.FindName("btnLoadSound", this) as Button;
            if (this.btnLoadSound != null)
            {
                this.btnLoadSound.PreviewDragEnter += this.HandleDragEnter;
                this.btnLoadSound.Drop += this.HandleDrop;
            }
            #endregion
        }

        /// <summary>
        /// Salva a origem do evento que inicia o drag
        /// </summary>
        static object SourceMouseRightButtonDown;
        /// <summary>
        /// Remembers the element under a right press in a static field shared by every
        /// MessageEditVw instance. HandleMouseMove clears it at the next left-pressed move. Any
        /// exception raised here is swallowed.
        /// </summary>
        private void HandlePreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(e.RightButton == MouseButtonState.Pressed)
                {
                    SourceMouseRightButtonDown = e.OriginalSource;
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Screen position, in pixels, of the last left press that may start a drag. (0, 0) means
        /// no press has been recorded, so a press exactly at the screen origin is treated as none.
        /// </summary>
        private System.Drawing.Point startPoint
        {
            get { return this._startPoint; }
            set { this._startPoint = value; }
        }
        private System.Drawing.Point _startPoint = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Set only around the blocking DoDragDrop call, so moves raised while a drag is running do
        /// not start another one.
        /// </summary>
        private bool _isDragging;
        public bool IsDragging { get { return _isDragging; } set { _isDragging = value; } }

        /// <summary>
        /// Ignores presses inside a scroll bar. Otherwise it selects the bound message and, when
        /// that message is in edition, returns before recording a start point, so a click inside an
        /// edited message never turns into a drag.
        /// </summary>
        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(Util.FindAncestor<System.Windows.Controls.Primitives.ScrollBar>(e.OriginalSource, "") != null) return;

            var fe = sender as FrameworkElement;
            if(fe != null)
            {
                var m = (fe.DataContext as Message);
                if(m != null)
                {
                    m.IsSelected = true;
                    if(m.InEdition)
                    {
                        return;
                    }
                }
            }
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                // The start point is recorded in screen coordinates, so the later comparison does
                // not depend on which element raised the move.
                this.startPoint = System.Windows.Forms.Control.MousePosition;
            }
        }

        /// <summary>
        /// Starts a drag once the left button is held and the pointer has moved far enough from the
        /// recorded start point. It does nothing during a running drag, over a scroll bar, or over
        /// a message in edition.
        /// </summary>
        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if(this.IsDragging) return;

            if(Util.FindAncestor<System.Windows.Controls.Primitives.ScrollBar>(e.OriginalSource, "") != null) return;

            // After a right press, the first move with the left button down restarts the
            // measurement from the current position and clears the marker, so distance moved
            // before that point does not count toward a drag.
            if(MessageEditVw.SourceMouseRightButtonDown != null)
            {
                if(e.LeftButton == MouseButtonState.Pressed)
                {
                    this.startPoint = System.Windows.Forms.Control.MousePosition;
                    MessageEditVw.SourceMouseRightButtonDown = null;
                    return;
                }
            }

            var fe = sender as FrameworkElement;
            if(fe != null)
            {
                var m = (fe.DataContext as Message);
                if(m != null)
                {
                    if(m.InEdition)
                    {
                        return;
                    }
                }
            }

            // Measures only when a start point exists. Example: start (200, 300) and pointer now
            // (205, 301) give diff (-5, -1). With a horizontal threshold of 4, the absolute value
            // 5 exceeds it and a drag starts, while (202, 301) would not.
            if(this.startPoint != new System.Drawing.Point(0, 0))
            {
                var currentMousePos = System.Windows.Forms.Control.MousePosition;
                var diff = new System.Windows.Vector(this.startPoint.X - currentMousePos.X, this.startPoint.Y - currentMousePos.Y);

                if(e.LeftButton == MouseButtonState.Pressed)
                {
                    if(Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                       Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        //Perform DragDrop

                        this.InitiateControlDragDrop(sender as FrameworkElement);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a "Message" payload from the pressed element's name and DataContext. A plain
        /// Text, Image or Sound message is dragged as the same object. For a composite, a new
        /// single-part message holds only the pressed slot's text, image or sound bytes. Other
        /// names or DataContext types produce no payload and no drag.
        /// </summary>
        private void InitiateControlDragDrop(System.Windows.FrameworkElement ct)
        {
            DataObject dataObject = null;
            try
            {
                switch(ct.Name)
                {
                    case "tbText1":
                        if(ct.DataContext is ValdeRix.ViewModels.Text)
                        {
                            dataObject = new DataObject("Message", ct.DataContext);
                            break;
                        }
                        if(ct.DataContext is ValdeRix.ViewModels.CompositeMessage)
                        {
                            // Only the first text goes into the new Text; nothing else from the
                            // composite is carried.
                            ViewModels.Text msg = new ViewModels.Text();
                            msg.MessageText = ((ValdeRix.ViewModels.CompositeMessage)ct.DataContext).TextMessage1;
                            dataObject = new DataObject("Message", msg);
                        }
                        break;
                    case "tbText2":
                        if(ct.DataContext is ValdeRix.ViewModels.Text)
                        {
                            dataObject = new DataObject("Message", ct.DataContext);
                            break;
                        }
                        if(ct.DataContext is ValdeRix.ViewModels.CompositeMessage)
                        {
                            ViewModels.Text msg = new ViewModels.Text();
                            msg.MessageText = ((ValdeRix.ViewModels.CompositeMessage)ct.DataContext).TextMessage2;
                            dataObject = new DataObject("Message", msg);
                        }
                        break;
                    case "Image1":
                        if(ct.DataContext is ValdeRix.ViewModels.Image)
                        {
                            dataObject = new DataObject("Message", ct.DataContext);
                            break;
                        }
                        if(ct.DataContext is ValdeRix.ViewModels.CompositeMessage)
                        {
                            ViewModels.Image msg = new ViewModels.Image();
                            msg.SourceBytes = ((ValdeRix.ViewModels.CompositeMessage)ct.DataContext).Image1Bytes;
                            dataObject = new DataObject("Message", msg);
                        }
                        break;
                    case "Image2":
                        if(ct.DataContext is ValdeRix.ViewModels.Image)
                        {
                            dataObject = new DataObject("Message", ct.DataContext);
                            break;
                        }
                        if(ct.DataContext is ValdeRix.ViewModels.CompositeMessage)
                        {
                            ViewModels.Image msg = new ViewModels.Image();
                            msg.SourceBytes = ((ValdeRix.ViewModels.CompositeMessage)ct.DataContext).Image2Bytes;
                            dataObject = new DataObject("Message", msg);
                        }
                        break;
                    // From a composite only the sound bytes are copied; the reversed and MP3 flags
                    // are not set on the new Sound.
                    case "imgSound":
                        if(ct.DataContext is ValdeRix.ViewModels.Sound)
                        {
                            dataObject = new DataObject("Message", ct.DataContext as Message);
                            break;
                        }
                        if(ct.DataContext is ValdeRix.ViewModels.CompositeMessage)
                        {
                            ViewModels.Sound msg = new ViewModels.Sound();
                            msg.SoundBytes = ((ValdeRix.ViewModels.CompositeMessage)ct.DataContext).SoundBytes;
                            dataObject = new DataObject("Message", msg);
                        }
                        break;
                    case "tbTitle":
                        if(ct.DataContext is ValdeRix.ViewModels.Sound)
                        {
                            dataObject = new DataObject("Message", ct.DataContext as Message);
                            break;
                        }
                        if(ct.DataContext is ValdeRix.ViewModels.CompositeMessage)
                        {
                            ViewModels.Sound msg = new ViewModels.Sound();
                            msg.SoundBytes = ((ValdeRix.ViewModels.CompositeMessage)ct.DataContext).SoundBytes;
                            dataObject = new DataObject("Message", msg);
                        }
                        break;
                    default:
                        break;
                }

                // DoDragDrop blocks until the drag ends, so IsDragging stays true for the whole
                // operation. The finally block resets it even if the drag throws.
                if(dataObject != null)
                {
                    this.IsDragging = true;
                    // Only the Copy effect is offered, and nothing here alters the source after
                    // the call returns.
                    DragDrop.DoDragDrop(ct, dataObject, DragDropEffects.Copy);
                    this.IsDragging = false;
                }
            }
            finally
            {
                this.IsDragging = false;
            }
        }

        /// <summary>
        /// Decides whether the data under the pointer may drop on the sender. On rejection it sets
        /// Effects to None; otherwise Effects is left as it arrived. Sound targets take a Sound
        /// with bytes, Image targets an Image with bytes, Text targets non-blank text, and
        /// composites a valid composite. When both formats are present, both sets of checks must
        /// pass.
        /// </summary>
        private void HandleDragEnter(object sender, DragEventArgs e)
        {
            // Marked handled before any check, so the route stops here whatever the outcome.
            e.Handled = true;

            var hasMessageData = e.Data.GetDataPresent("Message");
            var hasResourceData = e.Data.GetDataPresent("Resource");

            if(!(hasMessageData || hasResourceData))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            var ct = (sender as FrameworkElement);
            // A sender that is not a FrameworkElement returns without touching Effects.
            if(ct == null) return;

            if(hasMessageData)
            {
                var m = e.Data.GetData("Message") as Message;
                if(m == null)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                if(ct.DataContext is Sound)
                {
                    var s = m as Sound;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(s.SoundBytes == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }

                if(ct.DataContext is Image)
                {
                    var s = m as Image;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(s.SourceBytes == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }

                if(ct.DataContext is Text)
                {
                    var s = m as Text;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    // Blank text is rejected: "   " trims to length 0, as does an empty string.
                    if((s.MessageText == null) || (s.MessageText.Trim().Length == 0))
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }

                if(ct.DataContext is CompositeMessage)
                {
                    var s = m as CompositeMessage;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(!s.IsValid)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }
            }
            // For Text, Sound and Image targets a resource must be of the matching kind and carry
            // data. A composite target has no resource rule here, so any resource passes for it.
            if(hasResourceData)
            {
                var r = e.Data.GetData("Resource") as ResourceBase;
                if(r == null)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }

                if(ct.DataContext is Text)
                {
                    var s = r as TextResource;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(s.Message == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }

                if(ct.DataContext is Sound)
                {
                    var s = r as SoundResource;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(s.SoundData == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }

                if(ct.DataContext is Image)
                {
                    var s = r as ImageResource;
                    if(s == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                    if(s.ImageData == null)
                    {
                        e.Effects = DragDropEffects.None;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Marking drag-over as handled keeps text boxes from taking over the drop with their own
        /// text drag-and-drop. The drag-enter checks run again, so rejected data stays rejected.
        /// </summary>
        private void HandleDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            this.HandleDragEnter(sender, e);
        }

        /// <summary>
        /// Applies a drop only to a message in edition. Drops on a message not in edition, or on an
        /// element bound to a ResourceBase, are ignored. "Message" data takes precedence over
        /// "Resource" data, and errors are reported through Util.ShowEventHandlerError instead of
        /// leaving the handler.
        /// </summary>
        private void HandleDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;

            try
            {
                // A DataContext that is neither a Message nor a ResourceBase passes this check;
                // the copy helpers then match no type and only re-query commands.
                if((sender as System.Windows.FrameworkElement).DataContext is Message)
                {
                    if(!((sender as System.Windows.FrameworkElement).DataContext as Message).InEdition)
                    {
                        return;
                    }
                }
                else if((sender as FrameworkElement).DataContext is ResourceBase)
                {
                    return;
                }

                if(e.Data.GetDataPresent("Message"))
                {
                    var m = e.Data.GetData("Message") as Message;
                    // Dropping a message onto its own instance does nothing, which prevents
                    // copying a message onto itself.
                    if(((sender as System.Windows.FrameworkElement).DataContext == m))
                    {
                        return;
                    }
                    this.HandleDropMessage(sender, m);
                }
                else if(e.Data.GetDataPresent("Resource"))
                {
                    var r = e.Data.GetData("Resource") as ResourceBase;
                    this.HandleDropResource(sender, r);
                }
            }
            catch(Exception exc)
            {
                Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Copies the dropped message's content into the sender's bound message when their kinds
        /// match. A whole Text, Image or Sound target takes the matching fields. A composite target
        /// picks its slot from the sender's name, so the same data lands in a different image, text
        /// or the sound depending on where it was released.
        /// </summary>
        private void HandleDropMessage(object sender, Message m)
        {
            var ct = sender as FrameworkElement;
            if(ct == null) return;

            if(ct.DataContext is Text)
            {
                var d = m as Text;
                // A mismatched kind returns here, before the command re-query at the end.
                if(d == null) return;

                (ct.DataContext as Text).MessageText = d.MessageText;
            }
            else if(ct.DataContext is Image)
            {
                var d = m as Image;
                if(d == null) return;

                (ct.DataContext as Image).SourceBytes = d.SourceBytes;
            }
            else if(ct.DataContext is Sound)
            {
                // A Sound target takes all of the dropped sound's playback settings, including
                // delays, replay count and reversed bytes, not only its audio.
                var d = m as Sound;
                if(d == null) return;

                (ct.DataContext as Sound).SoundBytes = d.SoundBytes;
                (ct.DataContext as Sound).AfterDelay = d.AfterDelay;
                (ct.DataContext as Sound).BeforeDelay = d.BeforeDelay;
                (ct.DataContext as Sound).ReversedBytes = d.ReversedBytes;
                (ct.DataContext as Sound).PlaySoundReversed = d.PlaySoundReversed;
                (ct.DataContext as Sound).SoundIsMp3 = d.SoundIsMp3;
                (ct.DataContext as Sound).PlaySoundReversed = d.PlaySoundReversed;
                (ct.DataContext as Sound).TimesToReplay = d.TimesToReplay;
                (ct.DataContext as Sound).Title = d.Title;
            }
            else if(ct.DataContext is CompositeMessage)
            {
                // Names map to composite slots. brdImage1, Image1, gridFill and lblImage1 map to
                // the first image, and brdImage2, Image2 and lblImage2 to the second.
                // txtAdornerMsg1 and txtMsg1 map to the first text, txtAdornerMsg2 and txtMsg2 to
                // the second, and txtSound and txtAdornerSnd to the sound. A wrong payload kind or
                // any other name changes nothing.
                switch(ct.Name)
                {
                    #region Imagem1
                    case "brdImage1":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.SourceBytes;
                        }
                        break;
                    case "Image1":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.SourceBytes;
                        }
                        break;
                    case "gridFill":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.SourceBytes;
                        }
                        break;
                    case "lblImage1":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.SourceBytes;
                        }
                        break;
                    #endregion
                    #region Imagem2
                    case "brdImage2":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image2Bytes = d.SourceBytes;
                        }
                        break;
                    case "Image2":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image2Bytes = d.SourceBytes;
                        }
                        break;
                    case "lblImage2":
                        if(m is Image)
                        {
                            var d = m as Image;
                            (ct.DataContext as CompositeMessage).Image2Bytes = d.SourceBytes;
                        }
                        break;
                    #endregion
                    #region Msg1
                    case "txtAdornerMsg1":
                        if(m is Text)
                        {
                            var d = m as Text;
                            (ct.DataContext as CompositeMessage).TextMessage1 = d.MessageText;
                        }
                        break;
                    case "txtMsg1":
                        if(m is Text)
                        {
                            var d = m as Text;
                            (ct.DataContext as CompositeMessage).TextMessage1 = d.MessageText;
                        }
                        break;
                    #endregion
                    #region Msg2
                    case "txtAdornerMsg2":
                        if(m is Text)
                        {
                            var d = m as Text;
                            (ct.DataContext as CompositeMessage).TextMessage2 = d.MessageText;
                        }
                        break;
                    case "txtMsg2":
                        if(m is Text)
                        {
                            var d = m as Text;
                            (ct.DataContext as CompositeMessage).TextMessage2 = d.MessageText;
                        }
                        break;
                    #endregion
                    #region Som
                    case "txtSound":
                        if(m is Sound)
                        {
                            // The sound slot takes the bytes and the two flags; the dropped
                            // sound's title, delays and replay count are not copied into a
                            // composite.
                            var d = m as Sound;
                            (ct.DataContext as CompositeMessage).SoundBytes = d.SoundBytes;
                            (ct.DataContext as CompositeMessage).PlaySoundReversed = d.PlaySoundReversed;
                            (ct.DataContext as CompositeMessage).SoundIsMp3 = d.SoundIsMp3;
                        }
                        break;
                    case "txtAdornerSnd":
                        if(m is Sound)
                        {
                            var d = m as Sound;
                            (ct.DataContext as CompositeMessage).SoundBytes = d.SoundBytes;
                            (ct.DataContext as CompositeMessage).PlaySoundReversed = d.PlaySoundReversed;
                            (ct.DataContext as CompositeMessage).SoundIsMp3 = d.SoundIsMp3;
                        }
                        break;
                    #endregion
                    default:
                        break;
                }
            }
            // Asks WPF to re-query every command's CanExecute, because the bound message's content
            // just changed without an input event that would do so.
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Works like HandleDropMessage for resources. The resource kind must match the bound
        /// message's kind or, for a composite, the slot chosen by the sender's name, using the same
        /// name-to-slot mapping as HandleDropMessage.
        /// </summary>
        private void HandleDropResource(object sender, ResourceBase r)
        {
            var ct = sender as FrameworkElement;
            if(ct == null) return;

            if(ct.DataContext is Text)
            {
                var d = r as TextResource;
                if(d == null) return;

                (ct.DataContext as Text).MessageText = d.Message;
            }
            else if(ct.DataContext is Image)
            {
                var d = r as ImageResource;
                if(d == null) return;

                (ct.DataContext as Image).SourceBytes = d.ImageData;
            }
            else if(ct.DataContext is Sound)
            {
                // A Sound target takes the sound data, the reversed and MP3 flags and the title
                // from the resource; its delays and replay count are left unchanged.
                var d = r as SoundResource;
                if(d == null) return;

                (ct.DataContext as Sound).SoundBytes = d.SoundData;
                (ct.DataContext as Sound).PlaySoundReversed = d.PlaySoundReversed;
                (ct.DataContext as Sound).SoundIsMp3 = d.SoundIsMp3;
                (ct.DataContext as Sound).Title = d.Title;
            }
            else if(ct.DataContext is CompositeMessage)
            {
                switch(ct.Name)
                {
                    #region Imagem1
                    case "brdImage1":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.ImageData;
                        }
                        break;
                    case "Image1":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.ImageData;
                        }
                        break;
                    case "gridFill":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.ImageData;
                        }
                        break;
                    case "lblImage1":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image1Bytes = d.ImageData;
                        }
                        break;
                    #endregion
                    #region Imagem2
                    case "brdImage2":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image2Bytes = d.ImageData;
                        }
                        break;
                    case "Image2":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image2Bytes = d.ImageData;
                        }
                        break;
                    case "lblImage2":
                        if(r is ImageResource)
                        {
                            var d = r as ImageResource;
                            (ct.DataContext as CompositeMessage).Image2Bytes = d.ImageData;
                        }
                        break;
                    #endregion
                    #region Msg1
                    case "txtAdornerMsg1":
                        if(r is TextResource)
                        {
                            var d = r as TextResource;
                            (ct.DataContext as CompositeMessage).TextMessage1 = d.Message;
                        }
                        break;
                    case "txtMsg1":
                        if(r is TextResource)
                        {
                            var d = r as TextResource;
                            (ct.DataContext as CompositeMessage).TextMessage1 = d.Message;
                        }
                        break;
                    #endregion
                    #region Msg2
                    case "txtAdornerMsg2":
                        if(r is TextResource)
                        {
                            var d = r as TextResource;
                            (ct.DataContext as CompositeMessage).TextMessage2 = d.Message;
                        }
                        break;
                    case "txtMsg2":
                        if(r is TextResource)
                        {
                            var d = r as TextResource;
                            (ct.DataContext as CompositeMessage).TextMessage2 = d.Message;
                        }
                        break;
                    #endregion
                    #region Som
                    case "txtSound":
                        if(r is SoundResource)
                        {
                            var d = r as SoundResource;
                            (ct.DataContext as CompositeMessage).SoundBytes = d.SoundData;
                            (ct.DataContext as CompositeMessage).PlaySoundReversed = d.PlaySoundReversed;
                            (ct.DataContext as CompositeMessage).SoundIsMp3 = d.SoundIsMp3;
                        }
                        break;
                    case "txtAdornerSnd":
                        if(r is SoundResource)
                        {
                            var d = r as SoundResource;
                            (ct.DataContext as CompositeMessage).SoundBytes = d.SoundData;
                            (ct.DataContext as CompositeMessage).PlaySoundReversed = d.PlaySoundReversed;
                            (ct.DataContext as CompositeMessage).SoundIsMp3 = d.SoundIsMp3;
                        }
                        break;
                    #endregion
                    default:
                        break;
                }
            }
            // Runs even when no composite slot matched, because only a kind mismatch on a
            // whole-message target returns early.
            CommandManager.InvalidateRequerySuggested();
        }

    }
}
