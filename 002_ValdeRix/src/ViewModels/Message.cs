/*
 * Serves as the serializable base of the program's messages, which belong to a MessageList and are
 * stored as one serialized blob in the Messages table. Save writes the object inside the caller's
 * transaction on App.Connection. It inserts, updates or deletes depending on the new and deleted
 * flags, and it blanks transient fields while it serializes itself. Each instance gets its own
 * Copy and Paste bindings. Copy puts the message on the clipboard, and Paste fills the message in
 * edition from a clipboard image, another message or a resource. A property change on a stored,
 * dirty message flags its parent through MarkChildChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using ValdeRix.Commands;
using System.Windows.Input;
using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Data;


namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Serializable so that Save can store the whole object; the bindings, the parent and the
    /// selection are not serialized, so a restored message has no parent and starts unselected.
    /// </summary>
    [Serializable()]
    public class Message : ViewModelBase
    {
        #region "Private Members"
        [NonSerialized()]
        private InputBindingCollection m_InputBindings;
        [NonSerialized()]
        private CommandBindingCollection commandBindings;

        #region "Properties Storage"

        private DateTime m_PlayingEndTime;

        private DateTime m_PlayingStartTime;

        private DateTime lastTimePlayed;

        /// <summary>
        /// Not serialized, so a stored or deserialized message has no parent until one is assigned;
        /// the author checks, the finalizer and the parent notification all skip a null parent.
        /// </summary>
        [NonSerialized()]
        private MessageList parent;

        /// <summary>
        /// Identifies the message apart from Id. It is set at construction to the 32 hexadecimal
        /// digits of a new Guid, kept across serialization, and used by Save to find the Id of a
        /// freshly inserted row.
        /// </summary>
        private string m_Key;

        private int id;

        /// <summary>
        /// CreateRules allows this to be true only with a non-zero CategoryId; the serialized copy
        /// that Save writes always holds it as false.
        /// </summary>
        private bool m_SaveToStock;

        private int messageListId;

        /// <summary>
        /// The paste code casts this object to Text, Image, Sound or CompositeMessage according to
        /// Type, so Type has to match the runtime class or the cast throws InvalidCastException.
        /// </summary>
        private MsgType type;

        [NonSerialized()]
        private bool isSelected;

        private int m_Ordinal;

        private int m_CategoryId;

        /// <summary>
        /// While this is true, a paste into this message during edition is ignored.
        /// </summary>
        private bool playing;
        #endregion

        #endregion

        #region "Constructor"

        /// <summary>
        /// The only constructor. Deserialization bypasses it, which is why OnDesserialized calls
        /// MyInitializeThis again.
        /// </summary>
        public Message()
        {
            MyInitializeThis();
        }

        #endregion

        #region "Destructor"

        /// <summary>
        /// Only instances that implement ISoundPlayer, still have a Parent, and are still found in
        /// that Parent by Key delete their temporary sound file. Every error is swallowed because
        /// a finalizer must not throw.
        /// </summary>
        ~Message()
        {
            try
            {
                ISoundPlayer si = this as ISoundPlayer;
                // The cast is to the interface, so any subclass that implements ISoundPlayer
                // qualifies. A null TempSoundFilename makes the Trim call below throw; the outer
                // catch swallows that, and no file is deleted.
                if (si != null)
                {
                    if (Parent != null)
                    {
                        // Todas as mensagens já carregadas.
                        if (Parent.LookForMessage(this.Key) != null)
                        {
                            // Existe um arquivo temporário de som sendo usado por este objeto.
                            // Estou no caso de uma mensagem de som.
                            if (si.TempSoundFilename.Trim().Length > 0)
                            {
                                try
                                {
                                    File.Delete(si.TempSoundFilename);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region "Publics"

        #region "Input Bindings"
        public InputBindingCollection InputBindings
        {
            get
            {
                return m_InputBindings;
            }
            private set
            {
                m_InputBindings = value;
            }
        }
        #endregion

        #region "Command Bindings"
        /// <summary>
        /// Holds this instance's Copy and Paste bindings as a new collection, rebuilt on
        /// construction and after deserialization; the private setter keeps callers from swapping
        /// the collection.
        /// </summary>
        public CommandBindingCollection CommandBindings
        {
            get
            {
                return commandBindings;
            }
            private set
            {
                commandBindings = value;
            }
        }
        #endregion
        #region "PlayingEndTime"
        public DateTime PlayingEndTime
        {
            get
            {
                return m_PlayingEndTime;
            }
            set
            {
                // As in every setter here, an equal value raises no notification, and a change
                // goes through the overridden OnPropertyChanged, which can flag the parent.
                if (m_PlayingEndTime != value)
                {
                    m_PlayingEndTime = value;
                    OnPropertyChanged("PlayingEndTime");
                }
            }
        }
        #endregion
        #region "PlayingStartTime"
        public DateTime PlayingStartTime
        {
            get
            {
                return m_PlayingStartTime;
            }
            set
            {
                if (m_PlayingStartTime != value)
                {
                    m_PlayingStartTime = value;
                    OnPropertyChanged("PlayingStartTime");
                }
            }
        }
        #endregion

        #region "LastTimePlayed"
        public DateTime LastTimePlayed
        {
            get
            {
                return this.lastTimePlayed;
            }

            set
            {
                if (value != this.lastTimePlayed)
                {
                    this.lastTimePlayed = value;
                    OnPropertyChanged("LastTimePlayed");
                }
            }
        }

        #endregion

        #region "Parent"
        /// <summary>
        /// Compares by reference, so assigning the same list again raises nothing; Paste sets this
        /// on a pasted message before it gives that message a new Ordinal.
        /// </summary>
        public MessageList Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                if (value != this.parent)
                {
                    this.parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }

        #endregion

        #region "Key"
        public string Key
        {
            get
            {
                return m_Key;
            }
            set
            {
                if (m_Key != value)
                {
                    m_Key = value;
                    OnPropertyChanged("Key");
                }
            }
        }

        #endregion

        #region "Id"

        public int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (value != this.id)
                {
                    this.id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        #endregion

        #region "SaveToStock"
        public bool SaveToStock
        {
            get
            {
                return m_SaveToStock;
            }
            set
            {
                if (m_SaveToStock != value)
                {
                    m_SaveToStock = value;
                    OnPropertyChanged("SaveToStock");
                }
            }
        }

        #endregion
        #region "Message List Id"

        public int MessageListId
        {
            get
            {
                return this.messageListId;
            }

            set
            {
                if (value != this.messageListId)
                {
                    this.messageListId = value;
                    OnPropertyChanged("MessageListId");
                }
            }
        }

        #endregion

        #region "Type"
        public MsgType Type
        {
            get
            {
                return this.type;
            }

            set
            {
                if (value != this.type)
                {
                    this.type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        #endregion

        #region "IsSelected"
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #region "Ordinal"

        public int Ordinal
        {
            get
            {
                return m_Ordinal;
            }
            set
            {
                if (m_Ordinal != value)
                {
                    m_Ordinal = value;
                    OnPropertyChanged("Ordinal");
                }
            }
        }

        #endregion

        #region "CategoryId"
        public int CategoryId
        {
            get
            {
                return m_CategoryId;
            }
            set
            {
                if (m_CategoryId != value)
                {
                    m_CategoryId = value;
                    OnPropertyChanged("CategoryId");
                }
            }
        }
        #endregion

        #region "Playing"

        public bool Playing
        {
            get { return playing; }
            set
            {
                if (playing != value)
                {
                    playing = value;
                    OnPropertyChanged("Playing");
                }
            }
        }
        #endregion

        #region "Save"

        /// <summary>
        /// Persists this message inside the caller's transaction on App.Connection and neither
        /// opens nor commits anything. A new, undeleted message is inserted; a stored, undeleted
        /// one is updated; a stored, deleted one is deleted. A message that is both new and deleted
        /// matches no branch, so no SQL runs for it.
        /// </summary>
        public override void Save(OleDbTransaction trs, bool OnClosing = false)
        {
            string sql = "";
            try
            {
                // Se está OK o preenchimento...
                if (this.IsValid)
                {
                    if (this.isNew && !this.IsDeleted)
                    {
                        // OleDb binds by position, so the four AddWithValue calls below must stay
                        // in placeholder order: MessageListId, Type, Data, Key.
                        sql = "Insert Into Messages (MessageListId, Type, Data, [Key])"
                           + " Values (@MessageListId, @Type, @Data, @Key)";
                        OleDbCommand cmd = new OleDbCommand(sql, App.Connection);
                        cmd.Transaction = trs;
                        cmd.Parameters.AddWithValue("@MessageListId", this.MessageListId);
                        cmd.Parameters.AddWithValue("@Type", this.Type);
                        // Antes de serializar, a propriedade 'TempSoundFilename' é zerada; seu valor
                        // é guardado em uma variável para que possa ser restaurado no final.
                        string tempSoundFilename = "";
                        // Here only Sound and CompositeMessage have their TempSoundFilename
                        // blanked and restored; the update branch does the same through
                        // ISoundPlayer, which covers any implementing type.
                        Sound sound = this as Sound;
                        if (sound != null)
                        {
                            tempSoundFilename = sound.TempSoundFilename;
                            sound.TempSoundFilename = "";
                        }
                        CompositeMessage compMessage = this as CompositeMessage;
                        if (compMessage != null)
                        {
                            tempSoundFilename = compMessage.TempSoundFilename;
                            compMessage.TempSoundFilename = "";
                        }
                        if (!this.SaveToStock)
                        {
                            cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                        }
                        else
                        {
                            // Writing the field instead of the property raises no notification, so
                            // clearing and restoring the flag does not mark the parent changed.
                            m_SaveToStock = false;
                            // Notice that the 'SaveToStock' property has to be false here. We don't want to 
                            // save the stock repeatedly.
                            cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                            m_SaveToStock = true;
                        }
                        if (sound != null)
                        {
                            sound.TempSoundFilename = tempSoundFilename;
                        }
                        if (compMessage != null)
                        {
                            compMessage.TempSoundFilename = tempSoundFilename;
                        }
                        cmd.Parameters.AddWithValue("@Key", this.Key);
                        // Retorna 0 se algum erro ocorreu.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            throw new LocalHandledException("Erro no salvamento de mensagem de programação.");
                        }

                        // The new row is found again by its Key, which came from a fresh Guid, and
                        // its Id is copied back. If no row is found, the reader is closed and the
                        // method throws.
                        sql = "Select Id From Messages Where [Key]=@Key";
                        cmd.CommandText = sql;
                        // The command object is reused, so the insert's four parameters are
                        // cleared before the single Key parameter is bound.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@Key", this.Key);
                        OleDbDataReader r = cmd.ExecuteReader();
                        if (r.Read())
                        {
                            this.Id = r.GetInt32(0);
                        }
                        else
                        {
                            r.Close();
                            throw new LocalHandledException("Erro na inclusão de mensagem.");
                        }
                        r.Close();
                    }
                    else if (!this.IsDeleted)
                    {
                        // As in the insert path, the stored data has no TempSoundFilename and
                        // SaveToStock false; both are restored right after serializing.
                        sql = "Update Messages Set MessageListId=@MessageListId,Type=@Type, Data=@Data,[Key]=@Key WHERE Id=@Id";
                        OleDbCommand cmd = new OleDbCommand(sql, App.Connection);
                        cmd.Transaction = trs;
                        cmd.Parameters.AddWithValue("@MessageListId", this.MessageListId);
                        cmd.Parameters.AddWithValue("@Type", this.Type);
                        ISoundPlayer sp = this as ISoundPlayer;
                        string tempSoundFilename = "";
                        if (sp != null)
                        {
                            tempSoundFilename = sp.TempSoundFilename;
                            sp.TempSoundFilename = "";
                        }
                        bool saveToStock = m_SaveToStock;
                        m_SaveToStock = false;
                        cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                        m_SaveToStock = saveToStock;
                        if (sp != null)
                        {
                            sp.TempSoundFilename = tempSoundFilename;
                        }
                        cmd.Parameters.AddWithValue("@Key", this.Key);
                        // Id is added last because it fills the Where placeholder, the fifth in
                        // the statement. If no row has this Id, no row is updated and the method
                        // throws.
                        cmd.Parameters.AddWithValue("@Id", this.Id);
                        // Retorna 0 se algum erro ocorreu.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            throw new LocalHandledException("Erro no salvamento de mensagem de programação.");
                        }
                    }
                    else if (IsDeleted && !this.IsNew)
                    {
                        // Runs only for a stored message marked deleted; a row count of 0, meaning
                        // no row with this Id, throws.
                        sql = "Delete * From Messages Where Id=" + this.Id.ToString();
                        OleDbCommand cmd = new OleDbCommand(sql, App.Connection);
                        cmd.Transaction = trs;
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            throw new LocalHandledException("Erro na exclusão de mensagem de programação.");
                        }
                    }
                }
                else
                {
                    throw new LocalHandledException("Há dados inválidos na mensagem e, por isto, ela não pode ser salva.");
                }
            }
            catch (Exception except)
            {
                // Every exception above ends here, including the LocalHandledExceptions this
                // method throws itself, and each is passed to Util.ThrowProcError with this
                // method's MethodInfo.
                Util.ThrowProcError(except, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }
        #endregion

        #region "CreateRules"
        /// <summary>
        /// Sobrescreve o método 'CreateRules' da classe base adicionando regras específicas
        /// para a classe 'Message'.
        /// </summary>

        protected override List<Rule> CreateRules()
        {
            // Starts from the base rules and adds one on SaveToStock. With SaveToStock false the
            // rule always holds. With SaveToStock true it holds only for a non-zero CategoryId, so
            // true with CategoryId 0 fails.
            List<Rule> rls = base.CreateRules();
            rls.Add(new SimpleRule("SaveToStock", "Para salvar no estoque é preciso informar a categoria.", delegate
            {
                return SaveToStock == true ? CategoryId != 0 : true;
            }));
            return rls;
        }
        #endregion 

        #region "ClearValues"

        /// <summary>
        /// Does nothing here and is virtual, so derived messages can override it.
        /// </summary>
        public virtual void ClearValues()
        {
        }
        #endregion

        #endregion // Publics

        #region "Privates"

        #region "MyInitializeThis"

        // The class bindings are registered by the first message only: a registration cannot be
        // removed and would keep every later message alive in the CommandManager.
        private static bool m_ClassBindingsRegistered;

        /// <summary>
        /// Gives a message without a Key a new one, with the Guid's dashes removed, then builds
        /// fresh Copy and Paste bindings and an empty InputBindings collection. A deserialized
        /// message already has its stored Key, so only a newly constructed one gets a Guid.
        /// </summary>
        private void MyInitializeThis()
        {
            // Se a mensagem foi criada e adicionada à lista no ato (PreviewMouseDown),
            // ela ainda não tem id (nova mensagem).
            if (this.m_Key == null)
            {
                m_Key = Guid.NewGuid().ToString().Replace("-", "").Trim();
            }

            // Each instance adds both bindings to its own collection whatever the static flag
            // says, so every message, including a deserialized one, has handlers bound to itself.
            this.CommandBindings = new CommandBindingCollection();
            CommandBinding copyBinding = new CommandBinding(ApplicationCommands.Copy, CopyCommandExecuted, CopyCommandCanExecute);
            if (!m_ClassBindingsRegistered)
                CommandManager.RegisterClassCommandBinding(typeof(Message), copyBinding);
            this.CommandBindings.Add(copyBinding);
            CommandBinding pasteBinding = new CommandBinding(ApplicationCommands.Paste, PasteCommandExecuted, PasteCommandCanExecute);
            if (!m_ClassBindingsRegistered)
                CommandManager.RegisterClassCommandBinding(typeof(Message), pasteBinding);
            // The flag is set only after both registrations, so on the first pass the Paste
            // binding is still registered along with Copy.
            m_ClassBindingsRegistered = true;
            this.CommandBindings.Add(pasteBinding);
            this.InputBindings = new InputBindingCollection();
        }

        #endregion

        #region "CopyCommandExecuted"

        /// <summary>
        /// Copying is refused when the parent list is author data owned by a different author than
        /// the current settings. A message with no parent has no author check.
        /// </summary>
        private void CopyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (parent != null && parent.IsAuthorData && ((IAuthorData)parent).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
            {
                Util.MessageBox("Esta mensagem não pode ser copiada por ser conteúdo de autor.", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                return;
            }
            // Puts this object on the clipboard under the custom format Message, which both
            // PasteCommandExecuted and PasteCommandCanExecute look for.
            Clipboard.SetData("Message", this);
        }
        #endregion

        #region "CopyCommandCanExecute"
        private void CopyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is always enabled; the author restriction applies only when it executes,
            // through a message box.
            e.CanExecute = true;
        }
        #endregion

        #region "PasteCommandExecuted"
        /// <summary>
        /// Checks run in a fixed order. First the author check, then a FrameworkElement parameter
        /// and a parent are required. A message not in edition hands the paste to its parent, and a
        /// playing message ignores it. A message in edition takes a clipboard image first, else a
        /// clipboard message, else a resource. Any other unmet condition ends the method without a
        /// message.
        /// </summary>
        private void PasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (parent != null && parent.IsAuthorData && ((IAuthorData)parent).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
            {
                Util.MessageBox("Esta mensagem não pode ser alterada por ser conteúdo de autor.", "Lorsavan ValdeRix 4.0",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                return;
            }
            FrameworkElement fe = e.Parameter as FrameworkElement;
            if (fe != null)
            {
                if (this.Parent != null)
                {
                    // Se esta Message não estiver em edição, trata-se de CommandBinding
                    // da própria 'MessageList'.
                    if (!this.InEdition)
                    {
                        // Calls the parent's handler once for each Paste binding in the parent's
                        // CommandBindings; with one such binding the parent pastes once, and with
                        // none nothing happens.
                        foreach (var item in Parent.CommandBindings)
                        {
                            if (((CommandBinding)item).Command == ApplicationCommands.Paste)
                            {
                                Parent.PasteCommandExecuted(sender, e);
                            }
                        }
                        return;
                    }
                    else
                    {
                        // Se esta mensagem seleciona para reproduzir, sair sem fazer nada.
                        if (this.Playing == true)
                        {
                            return;
                        }
                    }
                    // Image data takes priority over the custom formats: if the clipboard holds
                    // both an image and a Message, the image is pasted.
                    bool isImageOnClipboard = System.Windows.Forms.Clipboard.ContainsImage();
                    bool isMessageOnClipboard = Clipboard.ContainsData("Message");
                    bool isResourceOnClipboard = Clipboard.ContainsData("Resource");
                    // Se não existe nada para colar, não faz nada.
                    if (!(isMessageOnClipboard || isResourceOnClipboard || isImageOnClipboard))
                    {
                        return;
                    }
                    if (isImageOnClipboard)
                    {
                        // Trata-se do caso de cola de imagens capturadas com a Print Screen.
                        this.HandleImageDataPaste();
                        return;
                    }
                    // Se estou no modo de Edição e existe algo para copiar...
                    if (isMessageOnClipboard)
                    {
                        Message m = Clipboard.GetData("Message") as Message;
                        // Se a mensagem a ser colada é 'Idêntica' à mensagem atual, não faz nada.
                        if (m == this)
                        {
                            return;
                        }
                        // A message from a different parent is cloned, so the original stays in
                        // its own list. One from the same parent is only selected. One with no
                        // parent is used as it is.
                        if (m.Parent != null)
                        {
                            // Se Parents não forem o mesmo, copiar a mensagem antes de colar.
                            if (m.Parent != this.Parent)
                            {
                                m = m.Clone<Message>();
                            }
                            else
                            {
                                // Ambos Parent são iguis, quer dizer que o conteúdo já está na msg., nada a fazer.
                                m.IsSelected = true;
                                return;
                            }
                        }
                        // Coloca o parent da nova mensagem informado à 'Parent' atual.
                        m.Parent = this.Parent;
                        // The current edition is cancelled before the pasted message takes its
                        // place. Setting Ordinal to the current count puts it after the existing
                        // messages: a list of five messages gives Ordinal 5.
                        this.Parent.CommandCancelMessageEdition.Execute(null);
                        m.Ordinal = this.Parent.Messages.Count;
                        // A mensagem agora será uma NEW na lista.
                        m.MarkNew(true);
                        // A fresh Key, so the insert does not share the original's Key and its Id
                        // lookup, nor replace the original in InsertMessageWithOrdinal.
                        m.Key = Guid.NewGuid().ToString().Replace("-", "");
                        // Coloca a mensagem em edição.
                        m.BeginEdit();
                        // The pasted message, not this one, becomes the message the parent is now
                        // editing.
                        this.Parent.MessageInEdition = m;
                    }
                    else
                    {
                        // Se estou aqui, estou colando um dado de algum dicionário ou leitura ou figura.
                        if (isResourceOnClipboard)
                        {
                            // A resource paste fills this message in place. The message type
                            // decides which fields change, and a type with no matching case
                            // changes nothing, for example a TextResource pasted into an Image
                            // message.
                            MessageList lstmsg = Parent as MessageList;
                            ResourceBase r = Clipboard.GetData("Resource") as ResourceBase;
                            // E, dependendo do tipo de conteúdo da Msg em edição que receberá os dados...
                            MsgType t;
                            if (r is TextResource)
                            {
                                TextResource txtRes = (TextResource)r;
                                if (!txtRes.IsValid)
                                {
                                    return;
                                }
                                t = this.type;
                                switch (t)
                                {
                                    case MsgType.Text:
                                        ((Text) this).MessageText = txtRes.Message;
                                        break;
                                    case MsgType.Composite:
                                        // For a composite message the target is the TextBox under
                                        // the mouse. It needs a non-null Tag and the name txtMsg1
                                        // or txtMsg2; any other name changes nothing.
                                        TextBox txt = Util.FindChild<TextBox>(Mouse.DirectlyOver as DependencyObject);
                                        if (txt == null)
                                        {
                                            return;
                                        }
                                        if (txt.Tag == null)
                                        {
                                            return;
                                        }
                                        if (txt.Name == "txtMsg1")
                                        {
                                            ((CompositeMessage) this).TextMessage1 = txtRes.Message;
                                        }
                                        else if (txt.Name == "txtMsg2")
                                        {
                                            ((CompositeMessage) this).TextMessage2 = txtRes.Message;
                                        }
                                        break;
                                }
                            }
                            else if (r is ImageResource)
                            {
                                if (!r.IsValid)
                                {
                                    return;
                                }
                                ImageResource imgRes = (ImageResource)r;
                                t = this.Type;
                                switch (t)
                                {
                                    case MsgType.Image:
                                        ((Image) this).SourceBytes = imgRes.ImageData;
                                        break;
                                    case MsgType.Composite:
                                        // The Image control under the mouse picks the slot by its
                                        // Tag: '1' fills Image1Bytes, '2' fills Image2Bytes, and
                                        // any other or missing Tag changes nothing.
                                        System.Windows.Controls.Image img =
                                            Util.FindChild<System.Windows.Controls.Image>(Mouse.DirectlyOver as DependencyObject);
                                        if (img == null)
                                        {
                                            return;
                                        }
                                        if (img.Tag == null)
                                        {
                                            return;
                                        }
                                        if (img.Tag.ToString() == "1")
                                        {
                                            ((CompositeMessage) this).Image1Bytes = imgRes.ImageData;
                                        }
                                        else if (img.Tag.ToString() == "2")
                                        {
                                            ((CompositeMessage) this).Image2Bytes = imgRes.ImageData;
                                        }
                                        break;
                                }
                            }
                            else if (r is SoundResource)
                            {
                                if (!r.IsValid)
                                {
                                    return;
                                }
                                SoundResource sndRes = (SoundResource)r;
                                t = this.type;
                                switch (t)
                                {
                                    // A Sound message also takes the title; the composite case
                                    // below copies only the audio fields.
                                    case MsgType.Sound:
                                        ((Sound) this).Title = sndRes.Title;
                                        ((Sound) this).SoundBytes = sndRes.SoundData;
                                        ((Sound) this).PlaySoundReversed = sndRes.PlaySoundReversed;
                                        ((Sound) this).SoundIsMp3 = sndRes.SoundIsMp3;
                                        break;
                                    case MsgType.Composite:
                                        // Para o caso Composite, a cola de som espera que o mouse esteja sobre a TextBox onde o som
                                        // será colocado.
                                        TextBox txt = Util.FindChild<TextBox>(Mouse.DirectlyOver as DependencyObject);
                                        // Unlike the text case, neither Tag nor Name is checked;
                                        // any TextBox under the mouse is enough to accept the
                                        // sound.
                                        if (txt == null)
                                        {
                                            return;
                                        }
                                        ((CompositeMessage) this).SoundBytes = sndRes.SoundData;
                                        ((CompositeMessage) this).PlaySoundReversed = sndRes.PlaySoundReversed;
                                        ((CompositeMessage) this).SoundIsMp3 = sndRes.SoundIsMp3;
                                        break;
                                }
                            }
                            else if (this.Type != MsgType.Composite)
                            {
                                // Composite and dictionary resources apply only to composite
                                // messages, so for any other message type the paste ends here.
                                return;
                            }
                            else if (r is CompositeResource)
                            {
                                // Se este conteúdo não é válido, não faz nada.
                                if (!r.IsValid)
                                {
                                    return;
                                }
                                CompositeMessage cm = this as CompositeMessage;
                                CompositeResource from = (CompositeResource)r;
                                cm.TextMessage1 = from.TextMessage1;
                                cm.TextMessage2 = from.TextMessage2;
                                cm.Image1Bytes = from.Image1Bytes;
                                cm.Image2Bytes = from.Image2Bytes;
                                cm.AssociationIcon = from.AssociationIcon; ;
                                cm.PlaySoundReversed = from.PlaySoundReversed;
                                cm.SoundBytes = from.SoundBytes;
                                cm.SoundIsMp3 = from.SoundIsMp3;
                                // Pasting a composite resource also moves this message's Ordinal
                                // to the list's current message count, read through lstmsg, which
                                // is the same list as Parent.
                                cm.Ordinal = lstmsg.Messages.Count;
                            }
                            else if (r is DictionaryItemResource)
                            {
                                if (!r.IsValid)
                                {
                                    return;
                                }
                                DictionaryItemResource itmRes = (DictionaryItemResource)r;
                                CompositeMessage cm = this as CompositeMessage;
                                // A dictionary item fills the two texts with its word and its
                                // translation and leaves the images and sound unchanged.
                                cm.TextMessage1 = itmRes.Word;
                                cm.TextMessage2 = itmRes.Translation;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region "PasteCommandCanExecute"
        /// <summary>
        /// Enables Paste whenever any of the three clipboard contents is present. It skips the
        /// author, edition and playing checks that PasteCommandExecuted applies, so an enabled
        /// Paste can still do nothing.
        /// </summary>
        private void PasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool isImageOnClipboard = System.Windows.Forms.Clipboard.ContainsImage();
            bool isMessageOnClipboard = Clipboard.ContainsData("Message");
            bool isResourceOnClipboard = Clipboard.ContainsData("Resource");
            // Se não existe nada para colar, não faz nada.
            if (!(isMessageOnClipboard || isResourceOnClipboard || isImageOnClipboard))
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }
        #endregion

        #region "HandleImageDataPaste"
        /// <summary>
        /// Turns the clipboard bitmap into bytes by saving it to a temporary file, reading the file
        /// back and deleting it. The target depends on the exact runtime type, so only a message
        /// whose type is exactly Image or exactly CompositeMessage changes. For a composite, the
        /// Image control under the mouse must have the Tag '1' or '2'.
        /// </summary>
        private void HandleImageDataPaste()
        {
            System.Windows.Controls.Image img =
                Util.FindChild<System.Windows.Controls.Image>(Mouse.DirectlyOver as DependencyObject);
            if (img == null)
            {
                return;
            }
            // Processa cola de imagem que a usuário fez com a tecla Print Screen.
            System.Drawing.Image i = System.Windows.Forms.Clipboard.GetImage();
            // GetTempFileName creates an empty file with a unique name, which the Save call then
            // overwrites.
            string filename = System.IO.Path.GetTempFileName();
            i.Save(filename);
            byte[] imgBytes = Util.GetFileBytes(filename);
            System.IO.File.Delete(filename);
            if (this.GetType() == typeof(Image))
            {
                ((Image)this).SourceBytes = imgBytes;
            }
            else if (this.GetType() == typeof(CompositeMessage))
            {
                if (img.Tag != null)
                {
                    if (img.Tag.ToString() == "1")
                    {
                        ((CompositeMessage)this).Image1Bytes = imgBytes;
                    }
                    else if (img.Tag.ToString() == "2")
                    {
                        ((CompositeMessage)this).Image2Bytes = imgBytes;
                    }
                }
            }
            else
            {
                return;
            }
        }
        #endregion

        #region "OnDesserialized" 
        [OnDeserialized()]
        void OnDesserialized(StreamingContext context)
        {
            // The bindings are not serialized, so they are rebuilt here; the stored Key is kept
            // because MyInitializeThis creates one only when it is null.
            this.MyInitializeThis();
        }
        #endregion 

        #region "OnPropertyChanged"
        /// <summary>
        /// Every setter in the class reaches this override. After the base call, only a message
        /// that has a parent, is dirty and is not new flags that parent, so changes to a new
        /// message never do.
        /// </summary>
        protected override void OnPropertyChanged(string PropertyName)
        {
            base.OnPropertyChanged(PropertyName);
            // Se proprietário for diferente de nulo e msg. já salva e alterada...
            if (Parent != null && IsDirty && !IsNew)
            {
                // Sinaliza para que a mensagem inteira seja atualizada no próximo save().
                Parent.MarkChildChanged(true);
            }
        }
        #endregion 


        #endregion // Privates
    }
}
