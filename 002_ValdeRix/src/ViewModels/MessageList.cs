/*
 * Manages one scheduled list of messages as a WPF view model: it keeps the messages in a
 * ListCollectionView sorted by Ordinal, reads them from the OLE DB Messages table on first access,
 * and writes the list row and every message in one transaction. RelayCommands drive the editing.
 * New and edited messages are worked on as a separate MessageInEdition instance, which replaces
 * the listed message with the same Key only when saved. Playback runs in a loop: PlayList calls
 * dt_Tick, dt_Tick hands the message at NextMessageIndex to the exhibitor with MessageShown as its
 * callback, and MessageShown advances the index and restarts the shared DispatcherTimer. When the
 * index passes the end, the list raises EndOfMessages. BeginEdit and CancelEdit copy the view's
 * items into a serializable array and rebuild the view from it, because the view itself is not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ValdeRix.Commands;

namespace ValdeRix.ViewModels
{
	/// <summary>
	/// Members marked NonSerialized (timer, view, commands, lock, parent, bindings) come back null
	/// after deserialization; OnDesserialized rebuilds them through MyInitializeThis, and the
	/// serialized messagesSource array is what carries the messages across.
	/// </summary>
	[Serializable()]
	public class MessageList : ViewModelBase, ISetCommandbindings, IAuthorData
	{
        /// <summary>
        /// One timer is reused for the whole playback; it is created lazily by PlayList or
        /// MessageShown, and dt_Tick stops it at once so each interval shows exactly one message.
        /// </summary>
        [NonSerialized()]
        private DispatcherTimer dt;
        /// <summary>
        /// Set true at initialization and whenever Settings raises MsgInterval; PlayList and
        /// MessageShown check it and call CalcMsgIntervalTimeSpan only then, so the conversion runs
        /// once per change.
        /// </summary>
        private bool NeedsUpdateMsgInterval;
        /// <summary>
        /// Cached result of CalcMsgIntervalTimeSpan, used as the timer interval for normal
        /// playback; test playback uses the settings' default interval instead.
        /// </summary>
        private TimeSpan MsgIntervalTimeSpan;
        /// <summary>
        /// Backing delegate for EndOfMessages; the explicit event accessors add and remove handlers
        /// here under objlock, and it is invoked directly from Active, MessageShown and dt_Tick.
        /// </summary>
        [NonSerialized()]
        private EventHandler EndOfMessagesHandlers;
        /// <summary>
        /// Plain flag with no persistence in Save; its setter takes care to leave the dirty state
        /// untouched.
        /// </summary>
        private bool _ExportAsAuthorData = false;
        /// <summary>
        /// A non-empty value makes IsAuthorData true, and the edit commands then compare it with
        /// the AuthorId in Settings; Save writes DBNull when it is null or empty.
        /// </summary>
        private string _AuthorId;
        
        #region Public Events
        /// <summary>
        /// Handlers are told that this list has stopped playing: the sender is this list and the
        /// args are null, except after an abnormal message end, where the MessageShownEventArgs is
        /// passed on.
        /// </summary>
        public event EventHandler EndOfMessages
        {
            add
            {
                lock (objlock)
                {
                    this.EndOfMessagesHandlers += value;
                }
            }
            remove
            {
                lock (objlock)
                {
                    this.EndOfMessagesHandlers -= value;
                }
            }
        }
        #endregion

        #region Construtors
        /// <summary>
        /// MyInitializeThis must run before anything else so the commands and bindings exist; the
        /// messages view stays null here and is created on the first read of Messages.
        /// </summary>
        public MessageList()
        {
            MyInitializeThis();
            // Weak subscription: the Settings singleton must not keep every list alive.
            PropertyChangedEventManager.AddHandler(Settings.Instance, Settings_Changed_Handler, String.Empty);
        }
		
		/// <summary>
		/// Deletes the temporary sound file of each message that implements ISoundPlayer, only when
		/// the messages view was ever created; any exception is swallowed so nothing escapes onto
		/// the finalizer thread.
		/// </summary>
		~MessageList()
		{
			if (this.messages != null)
			{
				foreach(Message m in this.messages)
				{
					try
					{
						ISoundPlayer isp = m as ISoundPlayer;
						if (isp != null) File.Delete(isp.TempSoundFilename);							
					}
					catch
					{
						
					}
				}
			}
		}
        
        /// <summary>
        /// Used for lists read from storage: it chains to the default constructor for commands and
        /// bindings, then fills the backing fields directly, so no PropertyChanged is raised for
        /// the loaded values.
        /// </summary>
        public MessageList(int _id,
                           string _title,
                           int _ordinal,
                           bool _active,
                           bool _monday,
                           bool _tuesday,
                           bool _wednesday,
                           bool _thursday,
                           bool _friday,
                           bool _saturday,
                           bool _sunday,
                           string _key,
                           int _ownerId,
                           string _authorId)
            : this()
        {
            this.id = _id;
            this.title = _title;
            this.ordinal = _ordinal;
            this.active = _active;           
            this.monday = _monday;
            this.tuesday = _tuesday;
            this.wednesday = _wednesday;
            this.thursday = _thursday;
            this.friday = _friday;
            this.saturday = _saturday;
            this.sunday = _sunday;
            this.m_Key = _key;
            this.ownerId = _ownerId;
            this._AuthorId = _authorId;
            // Marking the list not new is what makes LoadMessages query the Messages table and
            // Save take the Update branch; clearing dirty leaves a freshly loaded list with
            // nothing pending.
            MarkNew(false);
            MarkDirty(false);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Flag bound from the UI; changing it raises PropertyChanged but keeps IsDirty as it was
        /// before the change.
        /// </summary>
        public bool ExportAsAuthorData
        {
            get
            { 
                return _ExportAsAuthorData;
            }
            set
            { 
                _ExportAsAuthorData = value;
                // IsDirty is read before OnPropertyChanged and written back after it, so whatever
                // the notification does to the dirty state is undone for this property.
                bool isDirty = IsDirty;
                OnPropertyChanged("ExportAsAuthorData");
                MarkDirty(isDirty);
            }
        }
        #region IAuthorData Properties
        /// <summary>
        /// Determines if this <i>MessageList</i> is an author object.
        /// </summary>
        public bool IsAuthorData
        {
            // Goes through the explicit IAuthorData.AuthorId, so any AuthorId, even whitespace,
            // counts as author data; only null or empty does not.
            get { return !string.IsNullOrEmpty(((IAuthorData)this).AuthorId); }
        }
        /// <summary>
        /// Implements IAuthorData
        /// </summary>
        /// <value>
        /// The user that screated this MessageList.
        /// </value>
        string IAuthorData.AuthorId
        {
            set { this._AuthorId = value; }
            get { return this._AuthorId; }
        }
        #endregion

        /// <summary>
        /// Window title text: the application title with a new-list suffix while isNew is true and
        /// an editing suffix otherwise; in the designer it is empty so App is never touched there.
        /// </summary>
        public string UITitle
        {
            get 
            {
                if (!Util.IsInDesignerMode)
                { 
                	return (isNew ? App.AppTitle + " - Nova programação" : App.AppTitle + " - Alterando programação");
                }
                return "";
            }
        }	
        
        /// <summary>
        /// Created empty in MyInitializeThis; it has no private users here, so its contents come
        /// from whoever reads it.
        /// </summary>
        public InputBindingCollection InputBindings
        {
            get { return m_InputBindings; }
            private set { m_InputBindings = value; }
        }
        
        /// <summary>
        /// Holds the Paste binding added in MyInitializeThis, which routes
        /// ApplicationCommands.Paste to PasteCommandExecuted.
        /// </summary>
        public CommandBindingCollection CommandBindings
        {
            get { return commandBindings; }
            private set { commandBindings = value; } 
        }
        
        /// <summary>
        /// Set by PlayList, StopPlaying, dt_Tick and MessageShown; it raises no PropertyChanged, so
        /// bindings do not see changes to it.
        /// </summary>
        public bool Playing
        {
            get { return m_Playing; }
            set
            {
                if (m_Playing != value)
                {
                    m_Playing = value;
                }
            }
        }

        /// <summary>
        /// Position in the sorted and filtered view, not in the source collection; dt_Tick reads
        /// the message at this position and resets it to 0 once it reaches Count.
        /// </summary>
        public int NextMessageIndex
        {
            get { return m_NextMessageIndex; }
            set
            {
                if (m_NextMessageIndex != value)
                {
                    m_NextMessageIndex = value;
                }
            }
        }
        
        /// <summary>
        /// Setting a non-null message makes this list its Parent before notifying, so the editor
        /// always sees a parented message; setting the same instance again does nothing.
        /// </summary>
        public Message MessageInEdition
        {
            get { return m_MessageInEdition; }
            set
            {
                if (m_MessageInEdition != value)
                {                    
                    m_MessageInEdition = value;
                    if (m_MessageInEdition != null)
                    {
                        m_MessageInEdition.Parent = this;
                    }
                    OnPropertyChanged("MessageInEdition");
                }
            }
        }
       
        public RelayCommand CommandClearMessageData
        {
            get { return this.commandClearMessageData; }
        }

        public RelayCommand CommandTestMessage
        {
            get { return this.commandTestMessage; }
        }

        /// <summary>
        /// Only command with a public setter, which raises PropertyChanged so a binding follows a
        /// replaced command.
        /// </summary>
        public RelayCommand CommandSaveMessage
        {
            get { return m_CommandSaveMessage; }
            set
            {
                if (m_CommandSaveMessage != value)
                {
                    m_CommandSaveMessage = value;
                    OnPropertyChanged("CommandSaveMessage");
                }
            }
        }

        public RelayCommand CommandDeleteMessage
        {
            get { return m_CommandDeleteMessage; }
        }

        public RelayCommand CommandNewMessage
        {
            get { return m_CommandNewMessage; }
        }

        public RelayCommand CommandSaveMessageList
        {
            get { return m_CommandSaveMessageList; }
        }

        public RelayCommand CommandEditMessage
        {
            get { return m_CommandEditMessage; }
        }

        public RelayCommand CommandCancelMessageEdition
        {
            get { return this.commandCancelMessageEdition; }
        }

        public RelayCommand CommandSetCategoryId
        {
            get { return commandSetCategoryId; }
        }
        
		/// <summary>
		/// Position of this list among lists; it is written to the MessageLists row by both Save
		/// branches.
		/// </summary>
		public Int32 Ordinal
		{
			get { return this.ordinal; }
			set
			{
                if (this.ordinal != value)
                {
                    this.ordinal = value;
                    OnPropertyChanged("Ordinal");
                }
			}
		}
		
		/// <summary>
		/// Database identity of the list; Save sets it from the inserted row, and LoadMessages and
		/// the delete paths build their SQL from it.
		/// </summary>
		public Int32 Id
		{
			get { return this.id; }
			set 
			{
                if (this.id != value)
                {
                    this.id = value;
                    OnPropertyChanged("Id");
                }
			}
		}
		
		public String Title
		{
			get { return this.title; }
			set 
			{
                if (this.title != value)
                {
                    this.title = value;
                    OnPropertyChanged("Title");
                }
			}
		}
		
		/// <summary>
		/// The first read calls LoadMessages, so any getter access (CanExecute handlers included)
		/// can hit the database once; the setter stores the view without notifying or hooking
		/// events.
		/// </summary>
		public ListCollectionView Messages
		{
            get 
            { 
                // Checks the field, not the property, so the load runs only while no view exists;
                // LoadMessages assigns the field before it reads Messages again, which stops
                // recursion.
                if (this.messages == null)
                    LoadMessages();  
				return this.messages;
			}
			set { this.messages = value; }
		}
		
		public Boolean IsSelected
		{
			get { return this.isSelected; }
			set 
			{
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
			}
		}
				
		/// <summary>
		/// Turning a list off while it is the exhibitor's active list stops its playback and raises
		/// EndOfMessages with null args, so the exhibitor hears that this list is done.
		/// </summary>
		public Boolean Active
		{
			get	{ return this.active; }
			set 
			{
                if (this.active != value)
                {
                    this.active = value;
                    if (value == false)
                    {
                        // MessageListsExhibitor is checked for null first because a list can be
                        // deactivated before any exhibitor exists.
                        if (App.MainModel.MessageListsExhibitor != null && App.MainModel.MessageListsExhibitor.ActiveMessageList == this)
                        {
                            this.StopPlaying();
                            if (EndOfMessagesHandlers != null) 
                            {
                                EndOfMessagesHandlers(this, null);
                            }
                        }
                    }
                    OnPropertyChanged("Active");
                }
			}
		}
		
		/// <summary>
		/// The seven day flags default to true in the field initializers and are stored as separate
		/// columns; they only notify and are read by code outside this class.
		/// </summary>
		public Boolean Sunday 
		{
			get	{ return this.sunday; }
			set 
			{
                if (this.sunday != value)
                {
                    this.sunday = value;
                    OnPropertyChanged("Sunday");
                }
			}
		}
			
		public Boolean Monday 
		{
			get	{ return this.monday; }
			set 
			{
                if (this.monday != value)
                {
                    this.monday = value;
                    OnPropertyChanged("Monday");
                }
			}
		}
		
		public Boolean Tuesday 
		{
			get	{ return this.tuesday; }
			set 
			{
                if (this.tuesday != value)
                {
                    this.tuesday = value;
                    OnPropertyChanged("Tuesday");
                }
			}
		}
		
		public Boolean Wednesday 
		{
			get	{ return this.wednesday; }
			set 
			{
                if (this.wednesday != value)
                {
                    this.wednesday = value;
                    OnPropertyChanged("Wednesday");
                }
			}
		}

		public Boolean Thursday 
		{
			get	{ return this.thursday; }
			set 
			{
                if (this.thursday != value)
                {
                    this.thursday = value;
                    OnPropertyChanged("Thursday");
                }
			}
		}
		
		public Boolean Friday 
		{
			get	{ return this.friday; }
			set 
			{
                if (this.friday != value)
                {
                    this.friday = value;
                    OnPropertyChanged("Friday");
                }
			}
		}
		
		public Boolean Saturday 
		{
			get	{ return this.saturday; }
			set 
			{
                if (this.saturday != value)
                {
                    this.saturday = value;
                    OnPropertyChanged("Saturday");
                }
			}
		}
        
        /// <summary>
        /// Generated on the first read when none is set; it is then fixed, and Save relies on it to
        /// find the Id of the row it has just inserted.
        /// </summary>
        public string Key
        {
            get
            {
                if (this.m_Key == null)
                {                    
                    // A GUID string of 36 characters loses its four hyphens, leaving 32
                    // hexadecimal characters; Trim has nothing to remove from that form.
                    m_Key = Guid.NewGuid().ToString().Replace("-","").Trim();
                }
                return m_Key;
            }
            
            set
            {
                if (this.m_Key != value)
                {                    
                    this.m_Key = value;
                    OnPropertyChanged("Key");
                }
            }
        }
        
        /// <summary>
        /// Stored as the OwnerId column in both the insert and the update.
        /// </summary>
        public int OwnerId
        {
            get { return this.ownerId; }
            set
            {
                if (this.ownerId != value)
                {
                    ownerId = value;
                    OnPropertyChanged("OwnerId");
                }
            }
        }
        
        /// <summary>
        /// Main view model reference; it is NonSerialized, has no notification, and is not set
        /// anywhere in this class.
        /// </summary>
        public MainViewModel Parent
        {
            get { return m_Parent; }
            set
            { 
               if (this.m_Parent != value)
               { 
                    m_Parent = value;
               }
            }
        }
        
        public RelayCommand CommandMoveToUpper
        {
            get { return this.commandMoveToUpper; }
        }

        public RelayCommand CommandMoveToLower
        {
            get { return this.commandMoveToLower; }
        }
		#endregion
		
        #region Private/Internal Methods
        /// <summary>
        /// Reacts only to MsgInterval: it marks the cached TimeSpan stale, and the new interval
        /// takes effect at the next PlayList or MessageShown.
        /// </summary>
        void Settings_Changed_Handler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MsgInterval":
                    NeedsUpdateMsgInterval = true;
                    break;
            }
        }

        /// <summary>
        /// Called back by the message exhibitor after a message has been shown; it decides whether
        /// to stop everything, end this list, or wait one interval and show the next message.
        /// </summary>
        internal void MessageShown(MessageShownEventArgs e)
        {
            try
            {
                // The shown message is no longer playing, whichever branch follows.
                e.Message.Playing = false;
                // A non-blank error asks the user whether to go on; Yes falls through to the
                // normal advance, and No stops every list through the exhibitor and returns
                // without restarting the timer.
                if (e.ErrorMessage.Trim().Length>0)
                {
                    if (Util.MessageBox(e.ErrorMessage + System.Environment.NewLine + "Deseja continuar exibindo mensagens?", App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        App.MainModel.MessageListsExhibitor.StopPlayingLists(true);
                        return;
                    }
                }
                // An abnormal end stops this list without advancing NextMessageIndex, so a later
                // PlayList resumes at the same message; the event args reach the EndOfMessages
                // handlers.
                if (e.AbnormalEnd)
                {
                    this.Playing = false;
                    if (EndOfMessagesHandlers != null)
                    {
                        EndOfMessagesHandlers(this, e);
                    }
                    return;
                }
                // Advancing before the timer starts means the next dt_Tick shows the following
                // message, or ends the list when the index reaches Count.
                this.NextMessageIndex++;
                if (NeedsUpdateMsgInterval)
                {
                    CalcMsgIntervalTimeSpan();
                }
                // Creating the timer with a handler and dispatcher does not start it; the Start
                // call below does, for both the new and the reused timer.
                if (dt == null)
                {
                    // A message played in test mode waits the settings' default interval, not this
                    // list's computed MsgIntervalTimeSpan.
                    if (!App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                    {
                        dt = new DispatcherTimer(this.MsgIntervalTimeSpan, DispatcherPriority.Normal, dt_Tick, Dispatcher.CurrentDispatcher);
                    }
                    else
                    {
                        dt = new DispatcherTimer(Settings.Instance.DefaultMsgIntervalTimeSpan, DispatcherPriority.Normal, dt_Tick, Dispatcher.CurrentDispatcher);
                    }
                }
                else
                {
                    if (!App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                    {
                        dt.Interval = this.MsgIntervalTimeSpan;
                    }
                    else
                    {
                        dt.Interval = Settings.Instance.DefaultMsgIntervalTimeSpan;
                    }
                }
                // After one interval dt_Tick fires, stops the timer and shows the next message, so
                // the timer never runs while a message is on screen.
                dt.Start();
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        
        /// <summary>
        /// Splits the fractional seconds in Settings.MsgInterval into whole seconds and
        /// milliseconds; for example 2.75 gives 2 seconds and (0.75 * 1000) = 750 ms, so the
        /// TimeSpan is 2.750 s.
        /// </summary>
        private void CalcMsgIntervalTimeSpan()
        {
            int seconds = 0;
            int miliseconds = 0;
            float interval = Settings.Instance.MsgInterval;
            seconds = (int)interval;
            // The cast truncates, so any fraction finer than a millisecond is dropped rather than
            // rounded.
            miliseconds = (int)((interval - seconds) * 1000.0F);
            MsgIntervalTimeSpan = new TimeSpan(0, 0, 0, seconds, miliseconds);
            // Clearing the flag here means later playback reuses the cached TimeSpan until
            // Settings raises MsgInterval again.
            NeedsUpdateMsgInterval = false;
        }

        /// <summary>
        /// Moves the current message one place later in the list; author data owned by another
        /// author is refused with a message box, as in the other editing commands.
        /// </summary>
        private void CommandMoveToLower_Executed(object args)
        {
            if (this.IsAuthorData && ((IAuthorData)this).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
            {
                Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.", App.AppTitle);
                return;
            }       
            // The command parameter is expected to be the ListView showing the messages, so the
            // moved item can be scrolled into view.
            ListView lv = args as ListView;
            Message m = this.Messages.CurrentItem as Message;
            if (m != null)
            {
                // Ordinals are expected to run from 0 to Count - 1, so the last item (Ordinal =
                // Count - 1) cannot move down; UpdateOrdinals renumbers them that way before
                // moving.
                if (m.Ordinal < this.Messages.Count - 1)
                {
                    this.UpdateOrdinals(m, m.Ordinal + 1);
                    lv.ScrollIntoView(m);
                }
            }
        }

        /// <summary>
        /// Mirrors the bound in the execute method but leaves out the author check, so the command
        /// can be enabled and still be refused when run.
        /// </summary>
        private bool CanExecute_CommandMoveToLower(object args)
        {
            Message m = this.Messages.CurrentItem as Message;
            if (m != null)
            {
                if (m.Ordinal < this.Messages.Count - 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the current message one place earlier; Ordinal 0 is the top and cannot move up.
        /// </summary>
        private void CommandMoveToUpper_Executed(object args)
        {
            if (this.IsAuthorData && ((IAuthorData)this).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
            {
                Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.", App.AppTitle);
                return;
            }  
            ListView lv = args as ListView;
            Message m = this.Messages.CurrentItem as Message;
            if (m != null)
            {
                if (m.Ordinal > 0)
                {
                    this.UpdateOrdinals(m, m.Ordinal - 1);
                    lv.ScrollIntoView(m);
                }
            }
        }

        private bool CanExecute_CommandMoveToUpper(object args)
        {
            Message m = this.Messages.CurrentItem as Message;
            if (m != null)
            {
                if (m.Ordinal > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the values of the message passed as parameter and makes WPF re-query CanExecute;
        /// any running test is cancelled even when the parameter is not a message.
        /// </summary>
        private void CommandClearMessageData_Executed(object args)
        {
            try
            {
                if (args != null)
                {
                    Message m = args as Message;
                    if (m != null)
                    {
                        m.ClearValues();
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
                if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    App.MainModel.MessageListsExhibitor.CancelTest();
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Enabled only while a message is being edited, though the execute method clears whichever
        /// message arrives as parameter.
        /// </summary>
        private bool CanExecute_CommandClearMessageData(object args)
        {
            return (this.MessageInEdition != null);
        }

        /// <summary>
        /// Por conveniência de desempenho ao carregar as mensagens, a coleção intermediária
        /// pertencente à instância assume pontualmente valor nulo para evitar que a coleção
        /// seja notificada quando da carga das mesmas.
        /// </summary>
        private void LoadMessages()
        {
            // Cria a coleção local somente se for necessário e sem Itens definidos. 
            // Este procedimento aumenta o desempenho. Na primeira notificação já temos a coleção completa.
            ListCollectionView lcv = new ListCollectionView(new ObservableCollection<Message>()); 
            // A new list has no rows yet, so only a persisted list queries the table; in both
            // cases the resulting view is empty or filled before any event handler is attached.
            if (!IsNew)
            {
                // The shared App connection is opened here and closed on success below; the
                // finally block closes it if the read throws.
                App.Connection.Open();
                try
                {
                    // The Id is concatenated into the SQL; it is an int, so the statement text is
                    // plain digits.
                    OleDbDataReader rdr = Util.GetDataReader("Select Data, Id, MessageListId, Type From Messages Where MessageListId = " + this.Id.ToString(), null);
                    while (rdr.Read())
                    {
                        // Each row stores the serialized message in the Data column; it is rebuilt
                        // from that column, and its Id is then taken from the Id column.
                        Message m = Util.DesserializeObject<Message>(rdr, (int)MessageFields.DataOrdinal);
                        // The Id column overwrites whatever Id was inside the serialized data, so
                        // the row key is what Save and DeleteMessage use.
                        m.Id = rdr.GetInt32((int)MessageFields.Id);
                        // Parent must be set because serialized messages come back without it, and
                        // DeleteMessage and other calls go through m.Parent.
                        m.Parent = this;
                        // Clearing dirty and new marks the loaded messages as stored, so a later
                        // list save does not insert them again.
                        m.MarkDirty(false);
                        m.MarkNew(false);
                        ((ObservableCollection<Message>)lcv.SourceCollection).Add(m);
                    }               
                    // Assigning through the setter fills the field, so the later reads of Messages
                    // return this view instead of loading again.
                    this.Messages = lcv;
                    // Messages are always shown and played in Ordinal order, so dt_Tick's index
                    // and the move commands depend on this sort.
                    this.Messages.SortDescriptions.Clear();
                    this.Messages.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
                    // Loading children is not a user change, so the child-changed, dirty and new
                    // flags are all cleared once the rows are in.
                    MarkChildChanged(false);
                    MarkDirty(false);
                    MarkNew(false);
                    rdr.Close();
                    App.Connection.Close();
                }
                finally
                {
                    // A failed read must not leave the shared connection and its reader open.
                    if (App.Connection.State == ConnectionState.Open)
                        App.Connection.Close();
                }
            }
            else
                this.messages = lcv;
            
            ((ObservableCollection<Message>)this.Messages.SourceCollection).CollectionChanged += this.OnCollectionViewChanged;
            // Collection changes from now on mark the list as having changed children, and moving
            // the current item makes WPF re-check every CanExecute.
            this.Messages.CurrentChanged += this.OnCurrentChanged;		
        }

        /// <summary>
        /// Toggles test playback of the message being edited: it starts the test when none is
        /// running and cancels it otherwise.
        /// </summary>
        private void CommandTestMessage_Executed(object args)
        {
            try
            {
                if (this.MessageInEdition != null)
                {
                    if (!App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                    {
                        App.MainModel.MessageListsExhibitor.PlayThisMessageInTest(this.MessageInEdition);
                    }
                    else
                    {
                        App.MainModel.MessageListsExhibitor.CancelTest();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Test is available only while a message is in edition.
        /// </summary>
        private bool CanExecute_CommandTestMessage(object args)
        {
            return (this.MessageInEdition != null);
        }

        /// <summary>
        /// Throws away the message being edited; the list's dirty and child-changed flags are saved
        /// first and restored at the end, so cancelling leaves the list's own state as it was.
        /// </summary>
        private void CommandCancelMessageEdition_Executed(object args)
        {
            try
            {
                bool ld = this.IsDirty;
                bool lc = IsChildChanged;
                // Only a message still in edition mode is reverted; one that is set but not in
                // edition is left as MessageInEdition.
                if (this.MessageInEdition != null && this.MessageInEdition.InEdition)
                {
                    // SaveToStock is cleared before CancelEdit so the discarded instance keeps no
                    // stock request.
                    this.MessageInEdition.SaveToStock = false;
                    this.MessageInEdition.CancelEdit();
                    this.MessageInEdition = null;
                    // The Save, Test, Clear and Cancel commands all depend on MessageInEdition, so
                    // WPF is asked to re-query them after it becomes null.
                    CommandManager.InvalidateRequerySuggested();
                }
                // A running test is cancelled even when there was nothing to revert.
                if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    App.MainModel.MessageListsExhibitor.CancelTest();
                }
                MarkChildChanged(lc);
                MarkDirty(ld);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandCancelMessageEdition(object args)
        {
            return (this.MessageInEdition != null);
        }
        
        /// <summary>
        /// Exeuta os procedimentos para salvar uma Mensage no CommandParameter
        /// do Comando respectivo. A Mensagem provém da coleção Messages.
        /// Quando Salva retira o objeto de edição.
        /// </summary>
        /// <param name="obj">
        /// O parâmetro do comando
        /// </param>
        public void ExecutedCommandSaveMessage(object obj)
        {
            try
            {
                // Any test of the edited message is stopped before the message is committed to the
                // list.
                if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    App.MainModel.MessageListsExhibitor.CancelTest();
                }
                Message m = obj as Message;
                if (m != null)
                {
                    // An invalid message stays in edition and only a message box is shown.
                    if (m.IsValid)
                    {
                        // ApplyEdit ends the message's edit mode; the message is then put into the
                        // source collection, in place of the original with the same Key if there
                        // is one.
                        m.ApplyEdit();
                        InsertMessageWithOrdinal(m);
                        // Marks that the list has child changes waiting for a list save; nothing
                        // is written to the database here.
                        MarkChildChanged(true);
                        // The editor is emptied and WPF re-checks the commands, which disables
                        // those that need a message in edition.
                        this.MessageInEdition = null;
                        CommandManager.InvalidateRequerySuggested();
                    }
                    else
                    {
                        Util.MessageBox("A mensagem contém dados inválidos e não pode ser salva.", App.AppTitle);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        
        /// <summary>
        /// Linear search by Key through the view, so messages hidden by the deleted filter are
        /// skipped; it returns null when nothing was ever loaded and does not call LoadMessages.
        /// </summary>
        public Message LookForMessage(string Key)
        {
            if (this.messages != null)
            {
                foreach (Message m in this.messages)
                {
                    if (m.Key == Key)
                        return m;
                }
                return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Commits an edited or new message: a message whose Key is already in the source takes the
        /// place and Ordinal of that entry, and any other message is appended.
        /// </summary>
        private void InsertMessageWithOrdinal(Message m)
        {
            bool found = false;
            Message msg = null;
            // The count is taken once, which is enough because the loop stops right after the one
            // insert and removal it does.
            int c = ((ObservableCollection<Message>)this.Messages.SourceCollection).Count;
            for (int i = 0; i<c; i++)
            {
                msg = ((ObservableCollection<Message>)this.Messages.SourceCollection)[i];
                // Matching by Key links the edited copy to its original, since the copy made by
                // serializing the message carries the same Key but is a different instance.
                if (msg.Key == m.Key)
                {
                   // For example, with source [A(0), B(1), C(2)] and an edited copy of B: the copy
                   // takes Ordinal 1 and is inserted at index 1, B is removed, and the source
                   // becomes [A, B copy, C].
                   m.Ordinal = msg.Ordinal;
                   ((ObservableCollection<Message>)this.Messages.SourceCollection).Insert(i, m);
                   // The copy is inserted before the original is removed, so Insert at the
                   // original's index places it ahead of the original in the source collection.
                   // The sort that follows restores order by Ordinal.
                   this.Messages.Remove(msg);
                   found = true;
                   break;
                }
            }
            // A message with no matching Key is new; ExecutedCommandNewMessage has already given
            // it Ordinal = Count, so it lands at the end after the sort.
            if (!found)
            {
                ((ObservableCollection<Message>)this.Messages.SourceCollection).Add(m);
            }
            // Selects and makes current the committed message, then resets the sort so the view
            // re-sorts by Ordinal.
            m.IsSelected = true;
            this.Messages.MoveCurrentTo(m);
            this.Messages.SortDescriptions.Clear();
            this.Messages.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
        }
        
        /// <summary>
        /// Método invocado pelo comando que Determina se a mensagem pode ser salva.
        /// </summary>
        /// <param name="sender">
        /// O parâmetro do comando.
        /// </param>
        /// <returns>
        /// Verdadeiro, pode salvar (Valor não nulo), caso Falso a compilação será interrompida.
        /// </returns>
        public bool CanExecuteCommandSaveMessage(object sender)
        {
            // Enabled only for a message in edition whose data passes its own validation rules.
            return (this.MessageInEdition != null && this.MessageInEdition.IsValid);
        }

        /// <summary>
        /// Sets the category of the message in edition from the Category passed as parameter; any
        /// other parameter, or no message in edition, does nothing.
        /// </summary>
        private void CommandSetCategoryId_Executed(object args)
        {
            Category c = args as Category;
            if (c != null && this.MessageInEdition != null)
            {
                this.MessageInEdition.CategoryId = c.Id;
            }
        }

        /// <summary>
        /// Always enabled; the execute method ignores what it cannot use.
        /// </summary>
        private bool CanExecute_CommandSetCategoryId(object args)
        {
            return true;
        }
        
        /// <summary>
        /// Returns true when no message in the view has type t and false at the first match, so an
        /// empty list gives true.
        /// </summary>
        private bool VerifyMessagesInThisList(MsgType t)
        {
            foreach (Message msg in this.Messages)
            {
                if (msg.Type == t)
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Método executado quando o comando criar nova mensagem. Instancia a respectiva mensagem.
        /// </summary>
        /// <param name="args">
        /// O parâmetro do comando é o EnumerationExtension.EnumerationMember que corresponde
        /// ao tipo de mensagem.
        /// </param>
        public void ExecutedCommandNewMessage(object args)
        {
            try
            {
                // Author data may only be changed by the author recorded in Settings; everyone
                // else gets a message box and the command stops.
                if (this.IsAuthorData && ((IAuthorData)this).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
                {
                    Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.", App.AppTitle);
                    return;
                }                
                // The list's flags are saved so that starting a new message, which only prepares
                // an editor instance, leaves the list unchanged until the message is saved.
                bool ld = this.IsDirty;
                bool lc = this.IsChildChanged;
                if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    App.MainModel.MessageListsExhibitor.CancelTest();
                }
                // A null parameter casts to null and is reported; a parameter of another type
                // throws on the cast and ends up in ShowEventHandlerError.
                EnumerationExtension.EnumerationMember em = (EnumerationExtension.EnumerationMember)args;
                if (em == null)
                {
                    Util.MessageBox("Faltando informar o tipo da nova mensagem.", App.AppTitle);
                    return;
                }
                MsgType type = (MsgType)em.Value;
                Message msg = null;
                // Only the four message types get an instance; any other MsgType leaves msg null
                // and nothing is opened for edition.
                switch (type)
                {
                    case MsgType.Text:
                        msg = new Text();
                        break;
                    case MsgType.Image:
                        msg = new Image();
                        break;
                    case MsgType.Sound:
                        msg = new Sound();
                        break;
                    case MsgType.Composite:
                        msg = new CompositeMessage();
                        break;
                }
                if (msg != null)
				{
                    msg.Parent = this;
                    // The new message's Ordinal is the view's Count, which skips deleted messages
                    // once the filter is set; with three visible messages it gets Ordinal 3, the
                    // end of the list.
                    msg.Ordinal = this.Messages.Count;
					this.MessageInEdition = msg;
					// BeginEdit is called after the message becomes MessageInEdition, so it
					// already has its Parent when editing starts.
					msg.BeginEdit();
				}
                MarkChildChanged(lc);
                MarkDirty(ld);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        
		/// <summary>
        /// Determina (Invocado pelo comando NewMessageCommand) se pode criar uma nova mensagem.
        /// </summary>
        /// <param name="sender">
        /// O parâmetro do comando.
        /// </param>
        /// <returns>
        /// Verdadeiro, pode criar (Valor não nulo), caso Falso a compilação será interrompida.
        /// </returns>
        public bool CanExecuteCommandNewMessage(object sender)
        {
            return true;
        }

        /// <summary>
        /// Invocado pelo Comando EditMessageCommand.
        /// Recebe a mensagem selecionada no CommandParameter. Admite modo de edição do controle de mensagem e
        /// atribui a referência da mensagem original para a propriedade MessageInEdition, em uma instância nova
        /// derivada da original (serializada e deserializada) para evitar os efeitos da edição ao vivo.
        /// </summary>
        /// <param name="obj">
        /// O parâmetro do comando.
        /// </param>
        public void ExecutedCommandEditMessage(object obj)
        {
            try
            {
                // Same author check as the other editing commands, done before the copy is made.
                if (this.IsAuthorData && ((IAuthorData)this).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
                {
                    Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.",App.AppTitle);
                    return;
                }    
                bool ld = this.IsDirty;
                bool lc = this.IsChildChanged;
                if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                {
                    App.MainModel.MessageListsExhibitor.CancelTest();
                }
                Message m = obj as Message;
                if (m != null)
                {
                    // The editor works on a deep copy made by serializing and deserializing the
                    // message, so the listed original is untouched until Save replaces it by Key
                    // or Cancel throws the copy away.
                    Message nm = Util.DesserializeObject<Message>(Util.SerializeObject(m));
                    // Deserialized messages have no Parent, so it is set before BeginEdit.
                    nm.Parent = this;
                    nm.BeginEdit();
                    this.MessageInEdition = nm;
                }
                // Opening a copy for edition is not a list change, so the saved flags are put
                // back.
                MarkChildChanged(lc);
                MarkDirty(ld);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        
        /// <summary>
        /// Determina (invocado pelo comando EditMessageCommand) se pode editar a mensagem.
        /// </summary>
        /// <param name="sender">
        /// O parâmetro do comando.
        /// </param>
        /// <returns>
        /// Verdadeiro caso possa editar (Valor não nulo), caso falso a compilação será interrompida
        /// </returns>
        public bool CanExecuteCommandEditMessage(object sender)
        {
            // Enabled when the view's current item is a message, whatever the command parameter
            // is.
            if (this.Messages.CurrentItem is Message)
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// A soft delete: the message is only marked deleted and hidden by the filter, and ends up
        /// removed from the source collection after the next successful list save.
        /// </summary>
        public void ExecutedCommandDeleteMessage(object obj)
        {
            try
            {
                Message m = obj as Message;
                if (m != null)
                {
                    if (IsAuthorData && ((IAuthorData)this).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
                    {
                        Util.MessageBox("Alterações nesta programação não podem ser feitas por ser conteúdo de autor.", App.AppTitle);
                        return;
                    }                
                    // Answering No leaves everything as it was.
                    if (Util.MessageBox("Tem certeza de que deseja excluir a mensagem selecionada?", App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // If the message being deleted is the very instance being edited, its test and
                    // edit are ended first so it does not stay open in the editor.
                    if (m == this.MessageInEdition)
                    {
                        if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                        {
                            App.MainModel.MessageListsExhibitor.CancelTest();
                        }
                        this.MessageInEdition.CancelEdit();
                        this.MessageInEdition = null;
                    }
                    // The mark is recorded on the message and the list notes a child change so the
                    // deletion goes through the next list save.
                    m.MarkDeleted(true);
                    MarkChildChanged(true);
                    // Assigning the filter refreshes the view, so every message marked deleted
                    // disappears from the list, from Count and from playback indices.
                    this.Messages.Filter = FilterDeletedMessages;
                    Util.MessageBox("A mensagem foi marcada para exclusão!", App.AppTitle);
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Removes a message at once: a stored message is deleted by Id and then removed from its
        /// Parent's view, and a new message is only removed from the view.
        /// </summary>
        public static void DeleteMessage(Message m)
        {
            try
            {
                // A new message has no row yet, so the database step is skipped; m.Parent must be
                // set either way for the removal below.
                if (!m.IsNew)
                {
                    OleDbCommand cmd;
                    string sql = "Delete * From Messages Where id=" + m.Id.ToString();
                    App.Connection.Open();
                    cmd = new OleDbCommand(sql, App.Connection);
                    cmd.CommandType = CommandType.Text;
                    // Zero affected rows is an error only when the row is still there; if the
                    // Select finds nothing, the message counts as already gone and removal goes
                    // on.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sql = "Select * from Messages Where Id=" + m.Id.ToString();
                        cmd.CommandText = sql;
                        OleDbDataReader rdr = cmd.ExecuteReader();
                        if (rdr.Read())
                        {
                            rdr.Close();
                            throw new LocalHandledException("Erro na exclusão de mensagem.");
                        }
                        else
                            rdr.Close();
                    }
                }
                m.Parent.Messages.Remove(m);
            }
            catch (Exception ex)
            {
                // Errors are passed to ThrowProcError; the finally block closes the shared
                // connection in every case.
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.Connection.State == ConnectionState.Open)
                    App.Connection.Close();
            }
        }
        
        /// <summary>
        /// Determina (Invocado pelo comando DeleteMessageCommand) se pode deletar a mensagem.
        /// </summary>
        /// <param name="sender">
        /// O parâmetro do comando.
        /// </param>
        /// <returns>
        /// Verdadeiro se pode deletar (Valor não nulo) caso falso a compilação será interrompida.
        /// </returns>
        public bool CanExecuteCommandDeleteMessage(object sender)
        {
            // Enabled when the view's current item is a message.
            if (this.Messages.CurrentItem is Message)
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Inicia o processo de salvamento de lista de mensagens.
        /// </summary>
        /// <param name="sender">
        /// O paramătro do comando.
        /// </param>
        public void ExecutedCommandSaveMessageList(object sender)
        {
            try
            {
                // Saving is refused for author data owned by another author.
                if (this.IsAuthorData && ((IAuthorData)this).AuthorId != ((IAuthorData)Settings.Instance).AuthorId)
                {
                    Util.MessageBox("Alterações nesta programação não podem ser salvas por ser conteúdo de autor.", App.AppTitle);
                    return;
                }                
                // Saving is refused while a message is open in the editor, because Save writes the
                // messages as they stand in the view.
                if (this.MessageInEdition != null)
                {
                    Util.MessageBox("Você está editando uma mensagem e deve concluir ou cancelar sua edição antes de comandar o salvamento da programação.", App.AppTitle);
                    return;
                }
                // The hourglass is shown while the save runs and is released when the using block
                // ends, even on error.
                using (new WpfHourGlass())
                {
                    // Not closing and not silent, so Save ends by asking whether to keep editing.
                    this.Save(false, false);
                }
            }
            catch (Exception ex)
            {
                // This one HResult is shown to the user as the duplicate-name message; any other
                // error goes to the generic event handler display.
                if (Util.GetExceptionHResult(ex) == -2147467259)
                {
                    Util.MessageBox("Você já tem uma programação salva com este nome. Altere o nome para poder salvá-la.", App.AppTitle);
                }
                else
                {
                    Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
                }
            }
            finally
            {
                // A failed save can leave the shared connection open, so it is closed here in
                // every case.
                if (App.Connection.State == ConnectionState.Open)
                    App.Connection.Close();
            }
        }
                
        /// <summary>
        /// Método Invocado pelo Comando CommandSaveMessageListCommand que Determina
        /// se pode salvar a lista de mensagens.
        /// </summary>
        /// <param name="sender">
        /// O paramătro do comando.
        /// </param>
        /// <returns>
        /// Verdadeiro se pode salvar (Valor não nulo) caso Falso a compilação será interrompida
        /// </returns>
        public bool CanExecuteCommandSaveMessageList(object sender)
        {
            // Uses the base class validation, which includes the Title rule added in CreateRules.
            if (this.IsValid)
                return true;
            else
                return false;
        }
		
		/// <summary>
		/// Adds a message to the source collection; a message already in the view is only selected
		/// again, unless TestMessage is true, which always adds it.
		/// </summary>
		public void AddMessage(Message m, bool SelectResort = false, bool TestMessage = false)
		{
			try
			{
                // Contains checks the view, so a message hidden by the deleted filter does not
                // count as present.
                if (this.Messages.Contains(m) && !TestMessage)
                {
                    m.IsSelected = true;
                    return;
                }
                // The source collection's CollectionChanged handler, once attached, marks the list
                // as having child changes.
                m.Parent = this;
                ((ObservableCollection<Message>)this.Messages.SourceCollection).Add(m);
                // With SelectResort the added message becomes selected and current, and the view
                // is re-sorted by Ordinal.
                if (SelectResort)
                {
                    m.IsSelected = true;
                    this.Messages.MoveCurrentTo(m);
                    this.Messages.SortDescriptions.Clear();
                    this.Messages.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
                }
            }			
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
		}
		
		/// <summary>
		/// Builds a message of the given type with this list as Parent but does not add it
		/// anywhere.
		/// </summary>
		public Message CreateNewMessage(MsgType t)
		{
			try
			{
				Message m = null;
                switch (t)
                {
                    case MsgType.Text:
                        m = new Text();
                        break;
                    case MsgType.Image:
                        m = new Image();
                        break;
                    case MsgType.Sound:
                        m = new Sound();
                        break;
                    case MsgType.Composite:
                        m = new CompositeMessage();
                        break;
                }
                // For a type outside the four cases m stays null, this line throws, and the
                // exception goes to ThrowProcError; the method then returns null.
                m.Parent = this;
                return m;
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
				return null;
			}
		}		
        		
		/// <summary>
		/// Any add, remove or replace in the source collection marks the list as having child
		/// changes.
		/// </summary>
		private void OnCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
            try
            {
                MarkChildChanged(true);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
		}
		
		private void OnCurrentChanged(object sender, EventArgs e)
		{
			// Esta linha força o WPF a avaliar a pertinência da execução dos comandos.
			// O mecanismo basicamente executa Command.CanExecute() para todos os controles na tela.
			// Caso falso desabilita o elemento.
			CommandManager.InvalidateRequerySuggested();
		}
		
		/// <summary>
		/// Starts or resumes playback from NextMessageIndex, which is not reset here; dt_Tick
		/// resets it to 0 only when the end of the list is reached.
		/// </summary>
		public void PlayList()
		{
			try
			{
				this.Playing = true;
				// A changed MsgInterval is applied before the timer is set up.
				if (NeedsUpdateMsgInterval)
                {
                    CalcMsgIntervalTimeSpan();
                }
                try
				{
                    // A running timer is stopped so no extra tick follows; a missing one is
                    // created with the normal or the test interval but not started.
                    if (dt != null)
                    {
                        dt.Stop();
                    }
                    else
                    {
                        if (!App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
                        {
                            dt = new DispatcherTimer(this.MsgIntervalTimeSpan, DispatcherPriority.Normal, dt_Tick, Dispatcher.CurrentDispatcher);
                        }
                        else
                        {
                            dt = new DispatcherTimer(Settings.Instance.DefaultMsgIntervalTimeSpan, DispatcherPriority.Normal, dt_Tick, Dispatcher.CurrentDispatcher);
                        }
                    }
                    // The first message is shown at once, without waiting one interval; later
                    // messages are spaced by the timer that MessageShown starts.
                    dt_Tick(null, null);
				}
				catch (Exception ex)
				{
					Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
				}
			}
			catch(Exception ex)
			{
				// A failure while starting leaves the list marked as not playing.
				this.Playing = false;
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
		}
		
		/// <summary>
		/// Shows the next message or ends the list, each time it is reached from PlayList or from
		/// the timer.
		/// </summary>
		private void dt_Tick(object sender, EventArgs e)
		{
			// Stopping first makes each tick show at most one message; MessageShown restarts the
			// timer afterwards.
			this.dt.Stop();
			try
			{
				// If the exhibitor is neither playing lists nor testing, playback was stopped
				// meanwhile and this tick does nothing.
				if (!App.MainModel.MessageListsExhibitor.PlayingMessageList && !App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
				{
					return;
				}
                // With 3 visible messages, indices 0, 1 and 2 are shown; index 3 ends the list,
                // resets the index to 0 and raises EndOfMessages with null args. An empty list
                // ends at once.
                if (this.Messages.Count == 0 || m_NextMessageIndex >= this.Messages.Count) 
                {
                    this.NextMessageIndex = 0;
                    this.Playing = false;
                    if (EndOfMessagesHandlers != null)
                    {
                        EndOfMessagesHandlers(this, null);
                    }
                    return;
                }
                // GetItemAt reads the view, so the order is by Ordinal and deleted messages are
                // skipped.
                Message m = this.Messages.GetItemAt(NextMessageIndex) as Message;                
				PlayMessage(m);
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
			}
		}
		
		/// <summary>
		/// Hands the message to the exhibitor's display with MessageShown as the callback that
		/// keeps the playback going.
		/// </summary>
		private void PlayMessage(Message msg)
		{		
			try
			{
				App.MainModel.MessageListsExhibitor.MessageExhibitor.Show(msg, this.MessageShown);
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
		}
		
		/// <summary>
		/// The timer is always stopped; the exhibitor's display is stopped only when this list was
		/// playing.
		/// </summary>
		public void StopPlaying()
		{
			try
			{
                if (this.dt != null)
                {
                    this.dt.Stop();
                }
                if (!this.Playing)
                {
                    return;
                }
                this.Playing = false;
                App.MainModel.MessageListsExhibitor.MessageExhibitor.StopShowing();
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
		}
        
        /// <summary>
        /// Método estático 
        /// </summary>
        /// <param name="mlist">
        /// A lista de mensagens a ser deletado.
        /// </param>
        public static void DeleteMessageList(MessageList mlist)
        {
            // Deletes only the MessageLists row, by Id; when no row was affected, it is an error
            // only if the row still exists.
            string sql = "Delete * From MessageLists Where Id=" + mlist.Id.ToString();
            OleDbCommand cmd;
            try
            {
                App.Connection.Open();
                cmd = new OleDbCommand(sql, App.Connection);
                cmd.CommandType = CommandType.Text;
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sql = "Select * From MessageLists Where Id = " + mlist.Id.ToString();
                    cmd.CommandText = sql;
                    OleDbDataReader rdr = cmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        rdr.Close();
                        throw new LocalHandledException("Erro na exclusão da programação.");
                    }
                    else
                        rdr.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors go to ThrowProcError, and the finally block closes the shared connection.
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.Connection.State == ConnectionState.Open)
                    App.Connection.Close();
            }
        }
        
        /// <summary>
		/// Método sobrecarregado. Implementacoes em BD
		/// </summary>
		public override void Save(bool onClosing = false)
		{
            // Keeps the base Save signature and always saves with the success prompt.
            this.Save(onClosing, false);
		}
        
        /// <summary>
		/// método sobrecarregado.
		/// </summary>
        public void Save(bool onClosing = false, bool silent = false)
        {
			// Three outcomes: a new list is inserted with its messages, a stored list is updated
			// with its messages, and a stored list marked deleted has its row deleted. A new list
			// marked deleted writes nothing.
			string sql = "";
			// Stays null on the delete path; the finally block rolls back only while it is still
			// set and the connection is open.
			OleDbTransaction tr = null;
			try
			{
				// An invalid list writes nothing and throws through ThrowProcError instead.
				if (this.IsValid)
				{
					if (this.isNew && !this.IsDeleted)
					{
						OleDbDataReader rdr;
						App.Connection.Open();
                        // OLE DB binds parameters by position, not by name, so the AddWithValue
                        // calls below must keep the same order as the placeholders in this
                        // statement.
                        sql = "Insert Into MessageLists " +
                              "(Title," +
                              "Ordinal, " +
                              "Active," +              
                              "Sunday, " +
                              "Monday, " +
                              "Tuesday, " +
                              "Wednesday, " +
                              "Thursday," +
                              "Friday, " +
                              "Saturday, " +
                              "[Key]," +
                              "OwnerId, " +
                              "AuthorId) " +
                              "Values " +
							  "(@Title, " +
							  "@Ordinal, " +
                              "@Active, " +                              
							  "@Sunday, " +
                              "@Monday," +
                              "@Tuesday," +
                              "@Wednesday," +
                              "@Thursday," +
                              "@Friday," +
                              "@Saturday," +
                              "@Key," +
                              "@OwnerId, " +
                              "@AuthorId)";
						OleDbCommand cmd = new OleDbCommand(sql, App.Connection);
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.AddWithValue("@Title", this.Title);
                        cmd.Parameters.AddWithValue("@Ordinal", this.Ordinal);
                        cmd.Parameters.AddWithValue("@Active", this.Active);
						cmd.Parameters.AddWithValue("@Sunday", this.Sunday);
                        cmd.Parameters.AddWithValue("@Monday", this.Monday);
                        cmd.Parameters.AddWithValue("@Tuesday", this.Tuesday);
                        cmd.Parameters.AddWithValue("@Wednesday", this.Wednesday);
                        cmd.Parameters.AddWithValue("@Thursday", this.Thursday);
                        cmd.Parameters.AddWithValue("@Friday", this.Friday);
                        cmd.Parameters.AddWithValue("@Saturday", this.Saturday);
                        // Reading Key here fixes it, generating one if needed, and the same value
                        // is used to find the new row's Id below.
                        cmd.Parameters.AddWithValue("@Key", this.Key);
                        cmd.Parameters.AddWithValue("@OwnerId", this.OwnerId);
                        // An absent author is stored as NULL, not as an empty string.
                        if (string.IsNullOrEmpty(this._AuthorId))
                            cmd.Parameters.AddWithValue("@AuthorId", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("@AuthorId", this._AuthorId);
						// The transaction starts just before the insert, so the list row and all
						// message saves below commit or roll back together.
						tr = App.Connection.BeginTransaction();
						cmd.Transaction = tr;
						if (cmd.ExecuteNonQuery() == 0)
						{
							throw new LocalHandledException("Erro no salvamento da programação.");
						}
						else
						{
							// The new row's Id is found by the unique Key within the same
							// transaction, because the insert does not return it.
							sql = "Select Id From MessageLists Where [Key]=@Key";
							cmd.CommandText = sql;
							cmd.Parameters.Clear();
							cmd.Parameters.AddWithValue("@Key", this.Key);
							rdr = cmd.ExecuteReader();
							if (rdr.Read())
							{
								this.Id = rdr.GetInt32(0);
								rdr.Close();
                                // The field is checked, not the property, so messages that were
                                // never loaded are not read from the database just to be saved.
                                if (this.messages != null)
                                {
                                    foreach (Message m in this.Messages.SourceCollection)
                                    {
                                        // Every message, including those marked deleted, gets the
                                        // new list Id and is saved with the open transaction.
                                        m.MessageListId = this.Id;
                                        m.Save(tr);
                                    }
                                }
							}
							else
							{
                                rdr.Close();
								// No row with this Key means the insert cannot be tied to its
								// messages; the throw leads to a rollback in the finally block.
								throw new LocalHandledException("Erro na inclusão da programação. Nenhuma mensagem foi incluída.");
							}
						}
					}
					else if (!this.IsDeleted)
					{
						App.Connection.Open();
                        // Placeholders appear in the same order as the parameters below, ending
                        // with @Id for the WHERE clause, as positional binding requires.
                        sql = "Update MessageLists " +
                              "Set Title=@Title, " +
                              "Ordinal=@Ordinal, " +
                              "Active=@Active, " +
                              "Sunday=@Sunday, " +
                              "Monday=@Monday, " +
                              "Tuesday=@Tuesday, " +
                              "Wednesday=@Wednesday, " +
                              "Thursday=@Thursday, " +
                              "Friday=@Friday, " +
                              "Saturday=@Saturday, " +
                              "[Key]=@Key, "+
                              "OwnerId=@OwnerId, " +
                              "AuthorId=@AuthorId " +
                              "WHERE Id=@Id";
						OleDbCommand cmd = new OleDbCommand(sql, App.Connection);						
						cmd.CommandType = CommandType.Text;
						cmd.Parameters.AddWithValue("@Title", this.Title);
                        cmd.Parameters.AddWithValue("@Ordinal", this.Ordinal);
                        cmd.Parameters.AddWithValue("@Active", this.Active);
                        cmd.Parameters.AddWithValue("@Sunday", this.Sunday);
                        cmd.Parameters.AddWithValue("@Monday", this.Monday);
                        cmd.Parameters.AddWithValue("@Tuesday", this.Tuesday);
                        cmd.Parameters.AddWithValue("@Wednesday", this.Wednesday);
                        cmd.Parameters.AddWithValue("@Thursday", this.Thursday);
                        cmd.Parameters.AddWithValue("@Friday", this.Friday);
                        cmd.Parameters.AddWithValue("@Saturday", this.Saturday);
                        cmd.Parameters.AddWithValue("@Key", this.Key);
                        cmd.Parameters.AddWithValue("@OwnerId", this.OwnerId);
                        // An absent author is written as NULL, as in the insert.
                        if (this._AuthorId == null || this._AuthorId == "")
                            cmd.Parameters.AddWithValue("@AuthorId", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("@AuthorId", this._AuthorId);
                        // Added last because @Id is the last placeholder in the statement.
                        cmd.Parameters.AddWithValue("@Id", this.Id);

                        tr = App.Connection.BeginTransaction();
						cmd.Transaction = tr;						
						// An update that touches no row means the Id is not in the table, which is
						// reported as an error.
						if (cmd.ExecuteNonQuery() == 0)
						{
							throw new LocalHandledException("Erro no salvamento da programação.");
						}
                        // As in the insert, only a loaded collection is saved, and each message is
                        // tied to this list's Id and saved in the transaction.
                        if (this.messages != null)
                        {
                            foreach (Message m in this.Messages.SourceCollection)
                            {
                                m.MessageListId = this.Id;
                                m.Save(tr);
                            }
                        }
						// The list's edit is committed and its flags cleared before the shared
						// cleanup below.
						this.ApplyEdit();
						MarkChildChanged(false);
						MarkDirty(false);
					}
					else if (this.IsDeleted && !this.IsNew)
					{
						// The delete path uses no transaction; a missing row is accepted and a row
						// that remains is an error.
						App.Connection.Open();
						sql = "Delete * From MessageLists Where Id=" + this.Id.ToString();
						OleDbCommand cmd = new OleDbCommand(sql, App.Connection);
						cmd.CommandType = CommandType.Text;
						if (cmd.ExecuteNonQuery() == 0)
						{
							sql = "Select * From MessageLists Where Id=" + this.Id.ToString();
							cmd.CommandText = sql;
							OleDbDataReader rdr = cmd.ExecuteReader();
							if (rdr.Read())
							{
								rdr.Close();
								throw new LocalHandledException("Erro na exclusão de programação.");
							}
							else
								rdr.Close();
						}
					}					
					// After the commit tr is cleared, so the finally block will not try to roll
					// back work that is already committed.
					if (tr != null) tr.Commit();
                    tr = null;
					// After a successful write of a list that is not deleted, the loaded messages
					// are cleaned up and any marked for stock are copied there.
					if (!this.IsDeleted && this.messages != null)
                    {
                        List<Message> newMessagesStockRelated = new List<Message>();
                        for (int i = 0; i < ((ObservableCollection<Message>)this.Messages.SourceCollection).Count; i++)
                        {
                            Message m = ((ObservableCollection<Message>)this.Messages.SourceCollection)[i];
                            // Messages marked deleted are dropped from the source now; for example
                            // with [A, B(deleted), C], B is removed at i = 1, i goes back to 0,
                            // and the loop goes on with C at index 1.
                            if (m.IsDeleted) 
                            {
                                ((ObservableCollection<Message>)this.Messages.SourceCollection).Remove(m);
                                i--;
                                continue;
                            }
                            // The remaining messages are now stored, so they are marked as neither
                            // new nor dirty.
                            m.MarkNew(false);
                            m.MarkDirty(false);
                            // SaveToStock is cleared at once and the message is collected for the
                            // stock copy below.
                            if (m.SaveToStock)
                            {
                                m.SaveToStock = false;
                                newMessagesStockRelated.Add(m);
                            }
                        }
                        // The shared connection is closed before the stock resources are saved one
                        // by one.
                        App.Connection.Close();
                        // Each collected message becomes a resource of the matching kind with its
                        // content copied, and the matching stock list is flagged; UpdateLists runs
                        // once after all of them.
                        foreach (Message m in newMessagesStockRelated)
                        {
                            ResourceBase r = null;
                            // The four MsgType cases cover all message types built in this class,
                            // and each one gives r a value before CategoryId is set.
                            switch (m.Type)
                            {
                                case MsgType.Text:
                                    r = new TextResource(null, false);
                                    ((TextResource)r).Message = ((Text)m).MessageText;
                                    Stock.Instance.UpdatesNeeded |= UpdateStockLists.TextResources;
                                    break;
                                case MsgType.Image:
                                    r = new ImageResource(null, false);
                                    ((ImageResource)r).ImageData = ((ValdeRix.ViewModels.Image)m).SourceBytes;
                                    Stock.Instance.UpdatesNeeded |= UpdateStockLists.ImageResources;
                                    break;
                                case MsgType.Sound:
                                    r = new SoundResource(null, false);
                                    ((SoundResource)r).SoundData = ((Sound)m).SoundBytes;
                                    ((SoundResource)r).Title = ((Sound)m).Title;
                                    ((SoundResource)r).TimesToReplay = ((Sound)m).TimesToReplay;
                                    ((SoundResource)r).AfterDelay = ((Sound)m).AfterDelay;
                                    ((SoundResource)r).BeforeDelay = ((Sound)m).BeforeDelay;
                                    ((SoundResource)r).PlaySoundReversed = ((Sound)m).PlaySoundReversed;
                                    ((SoundResource)r).SoundIsMp3 = ((Sound)m).SoundIsMp3;
                                    Stock.Instance.UpdatesNeeded |= UpdateStockLists.SoundResources;
                                    break;
                                case MsgType.Composite:
                                    r = new CompositeResource(null, false);
                                    ((CompositeResource)r).TextMessage1 = ((CompositeMessage)m).TextMessage1;
                                    ((CompositeResource)r).TextMessage2 = ((CompositeMessage)m).TextMessage2;
                                    ((CompositeResource)r).Image1Bytes = ((CompositeMessage)m).Image1Bytes;
                                    ((CompositeResource)r).Image2Bytes = ((CompositeMessage)m).Image2Bytes;
                                    ((CompositeResource)r).SoundBytes = ((CompositeMessage)m).SoundBytes;
                                    ((CompositeResource)r).PlaySoundReversed = ((CompositeMessage)m).PlaySoundReversed;
                                    ((CompositeResource)r).AssociationIcon = ((CompositeMessage)m).AssociationIcon;
                                    ((CompositeResource)r).SoundIsMp3 = ((CompositeMessage)m).SoundIsMp3;
                                    Stock.Instance.UpdatesNeeded |= UpdateStockLists.CompositeResources;
                                    break;
                            }
                            // The resource is filed in the same category as the message it came
                            // from.
                            r.CategoryId = m.CategoryId;
                            r.Save();
                            m.SaveToStock = false;
                        }
                        // With the messages cleaned up, the list's edit is committed and all its
                        // flags are cleared.
                        this.ApplyEdit();
                        this.MarkChildChanged(false);
                        this.MarkNew(false);
                        this.MarkDirty(false);
                        // Refreshes the stock lists flagged in UpdatesNeeded by the resources
                        // saved above.
                        Stock.Instance.UpdateLists();
                    }
					// When not closing, the user may keep editing, which opens a new edit
					// snapshot; otherwise, or when silent, the editor is cleared and
					// CloseNotification is raised. When closing, only the editor is cleared.
					if (!onClosing)
					{
                        if (!silent && Util.MessageBox("Programação foi salva com sucesso. Deseja continuar a editá-la?", App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
						{                            							
							this.BeginEdit();
						}
						else
						{
							this.MessageInEdition = null;
							this.CloseNotification.Raise();
						}
					}
					else
					{
						this.MessageInEdition = null;
					}					
				}
				else
				{
					// The validation failure is raised with the current line number from
					// StackFrame, then goes to the outer catch like any other error.
					Exception e = new Exception("Há dados inválidos na programação ou em alguma das suas mensagens e, por isto, ela não pode ser salva.");
					Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), e, MethodInfo.GetCurrentMethod());
				}
			}
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
			finally
			{                
				// The connection is still open only after an error, or when the cleanup above did
				// not run; a pending transaction is rolled back before closing.
				if (App.Connection.State == ConnectionState.Open)
				{
					if (tr != null) tr.Rollback();				
					App.Connection.Close();
				}
			}
        }
		#endregion
		
		#region Private/Protected Methods
		/// <summary>
		/// Runs after deserialization, when every NonSerialized member is null or default: the lock
		/// is renewed and MyInitializeThis rebuilds the commands, bindings and messages view.
		/// </summary>
		[OnDeserialized()]
		private new void OnDesserialized(StreamingContext context)
		{
			try
			{
				// The lock object is not serialized, so EndOfMessages needs a new one.
				objlock = new Object();
				MyInitializeThis();
			}
			catch (Exception ex)
			{
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Procedimentos de inicialização comuns a todos os construtores
		/// </summary>
		private void MyInitializeThis()
		{
			try
			{
                // The base class is set up first, then the interval is marked stale so the first
                // playback computes it from Settings.
                base.InitializeThis();
                this.NeedsUpdateMsgInterval = true;
                
                // Each RelayCommand pairs an execute method with its CanExecute method; all are
                // NonSerialized and are created again here after deserialization.
                this.commandMoveToLower = new RelayCommand(CommandMoveToLower_Executed, CanExecute_CommandMoveToLower);
                this.commandMoveToUpper = new RelayCommand(CommandMoveToUpper_Executed, CanExecute_CommandMoveToUpper);
                this.commandSetCategoryId = new RelayCommand(CommandSetCategoryId_Executed, CanExecute_CommandSetCategoryId);
                this.m_CommandSaveMessage = new RelayCommand(ExecutedCommandSaveMessage, CanExecuteCommandSaveMessage);
                this.m_CommandDeleteMessage = new RelayCommand(ExecutedCommandDeleteMessage, CanExecuteCommandDeleteMessage);
                this.m_CommandEditMessage = new RelayCommand(ExecutedCommandEditMessage, CanExecuteCommandEditMessage);
                this.m_CommandNewMessage = new RelayCommand(ExecutedCommandNewMessage, CanExecuteCommandNewMessage);
                this.m_CommandSaveMessageList = new RelayCommand(ExecutedCommandSaveMessageList, CanExecuteCommandSaveMessageList);
                this.commandCancelMessageEdition = new RelayCommand(CommandCancelMessageEdition_Executed, CanExecute_CommandCancelMessageEdition);
                this.commandTestMessage = new RelayCommand(CommandTestMessage_Executed, CanExecute_CommandTestMessage);
                this.commandClearMessageData = new RelayCommand(CommandClearMessageData_Executed, CanExecute_CommandClearMessageData);
                
                // Both binding collections are created anew; only the Paste routed command is
                // bound, and it calls PasteCommandExecuted and PasteCommandCanExecute.
                this.InputBindings = new InputBindingCollection();
                this.CommandBindings = new CommandBindingCollection();
                CommandBinding paste = new CommandBinding(ApplicationCommands.Paste, PasteCommandExecuted, PasteCommandCanExecute);			
			    this.CommandBindings.Add(paste);
				// A null title would make the Title rule's Trim throw, so it starts as an empty
				// string.
				if (this.title == null) 
				    this.title = "";            
                // After deserialization the view is rebuilt from the serialized array, in array
                // order; this path adds no SortDescription and attaches no collection or
                // current-item handlers.
                if (this.messagesSource != null)
                {
                    ObservableCollection<Message> l = new ObservableCollection<Message>();
                    for (int i = 0; i <= messagesSource.GetUpperBound(0); i++)
                    {
                        l.Add(messagesSource[i]);
                    }
                    this.Messages = new ListCollectionView(l);
                }
			}
			catch (Exception ex)
			{
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
        }
        
        #region Clipboard paste command
        /// <summary>
        /// Pastes from the clipboard: data in the Message format takes precedence over the Resource
        /// format, and either kind is added at the end of the list as a new, selected message.
        /// </summary>
        public void PasteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                bool m = Clipboard.ContainsData("Message");
                bool r = Clipboard.ContainsData("Resource");
                if (!(r || m))
                {
                    return;
                }
                if (m)
                {
                    // An invalid message is refused with a message box and nothing is added.
                    Message msg = Clipboard.GetData("Message") as Message;
                    if (!msg.IsValid)
                    {
                        Util.MessageBox("A mensagem possui dados inválidos e não pode ser adicionada à programação.", App.AppTitle);
                        return;
                    }
                    // The clone is marked new so the next list save inserts it instead of updating
                    // the row of the source message.
                    Message newMsg = msg.Clone<Message>();
                    newMsg.MarkNew(true);                    
                    // If the clipboard holds the instance now being edited, that edit is cancelled
                    // through the command before the copy is added.
                    if (this.MessageInEdition != null && msg == this.MessageInEdition)
                    {
                        this.CommandCancelMessageEdition.Execute(null);
                    }
                    // A fresh Key keeps the copy from matching its source in
                    // InsertMessageWithOrdinal or in any lookup by Key.
                    newMsg.Key = Guid.NewGuid().ToString().Replace("-", "");
                    // Ordinal = Count puts the copy after the last visible message.
                    newMsg.Ordinal = this.Messages.Count;
                    // A copy that was taken while in edition has its edit committed so it enters
                    // the list as a finished message.
                    if (newMsg.InEdition) newMsg.ApplyEdit();
                    this.AddMessage(newMsg, true);
                }
                else if (r)
                {
                    // Each resource kind becomes the matching message type with the resource's
                    // content copied in; an invalid resource is ignored without any message.
                    ResourceBase res = Clipboard.GetData("Resource") as ResourceBase;
                    if (res is TextResource)
                    {
                        if (!res.IsValid)
                        {
                            return;
                        }
                        Text t = new Text();
                        t.MessageText = ((TextResource)res).Message;
                        t.Ordinal = this.Messages.Count;
                        t.MarkNew(true);
                        this.AddMessage(t, true);
                    }
                    else if (res is ImageResource)
                    {
                        if (!res.IsValid)
                        {
                            return;
                        }
                        ValdeRix.ViewModels.Image i = new ValdeRix.ViewModels.Image();
                        i.SourceBytes = ((ImageResource)res).ImageData;
                        i.Ordinal = this.Messages.Count;
                        i.MarkNew(true);
                        this.AddMessage(i, true);
                    }
                    else if (res is SoundResource)
                    {
                        if (!res.IsValid)
                        {
                            return;
                        }
                        Sound s = new Sound();
                        s.Title = ((SoundResource)res).Title;
                        s.SoundBytes = ((SoundResource)res).SoundData;
                        s.PlaySoundReversed = ((SoundResource)res).PlaySoundReversed;
                        s.SoundIsMp3 = ((SoundResource)res).SoundIsMp3;
                        s.Ordinal = this.Messages.Count;
                        s.MarkNew(true);
                        this.AddMessage(s, true);
                    }
                    else if (res is CompositeResource)
                    {
                        if (!res.IsValid)
                        {
                            return;
                        }
                        CompositeMessage c = new CompositeMessage();
                        CompositeResource cr = res as CompositeResource;
                        c.TextMessage1 = cr.TextMessage1;
                        c.TextMessage2 = cr.TextMessage2;
                        c.Image1Bytes = cr.Image1Bytes;
                        c.Image2Bytes = cr.Image2Bytes;
                        c.AssociationIcon = cr.AssociationIcon;
                        c.SoundBytes = cr.SoundBytes;
                        c.PlaySoundReversed = cr.PlaySoundReversed;
                        c.SoundIsMp3 = cr.SoundIsMp3;
                        c.Ordinal = this.Messages.Count;
                        c.MarkNew(true);
                        this.AddMessage(c, true);
                    }
                    else if (res is DictionaryItemResource)
                    {
                        if (!res.IsValid)
                        {
                            return;
                        }
                        // A dictionary item becomes a composite message whose two texts are the
                        // word and its translation.
                        CompositeMessage c = new CompositeMessage();
                        c.TextMessage1 = ((DictionaryItemResource)res).Word;
                        c.TextMessage2 = ((DictionaryItemResource)res).Translation;
                        c.Ordinal = this.Messages.Count;
                        c.MarkNew(true);
                        this.AddMessage(c, true);
                    }
                }                                
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Enabled exactly when the clipboard holds data in the Message or the Resource format.
        /// </summary>
        private void PasteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool m = Clipboard.ContainsData("Message");
            bool r = Clipboard.ContainsData("Resource");
            if (!(m || r))
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;    
        }
        #endregion
        
		/// <summary>
        /// Sobrecarregado.
        /// Efetua serialização da coleção de mensagens, pois a mesma não é serializável
		/// </summary>
        public override void BeginEdit()
        {
			// Keeps the view's messages in the serializable array before the base edit starts;
			// reading Messages loads them first if needed, so the array reflects the database.
			try
			{
                if (this.Messages != null)
                {
                    // The array holds the same Message instances as the source collection, in
                    // source order, not copies of them.
                    this.messagesSource = new Message[((ObservableCollection<Message>)this.Messages.SourceCollection).Count];
                    for(int i=0; i<((ObservableCollection<Message>)this.Messages.SourceCollection).Count; i++)
                    {
                        this.messagesSource[i] = ((ObservableCollection<Message>)this.Messages.SourceCollection)[i];
                        // Messages caught while playing are reparented, set to not playing, and
                        // marked clean, so the snapshot does not carry the playing state.
                        if (this.messagesSource[i].Playing)
                        {
                            this.messagesSource[i].Parent = this;
                            this.messagesSource[i].Playing = false;
                            this.messagesSource[i].MarkDirty(false);
                        }
                    }
                }
                else
                    this.messagesSource = null;
                base.BeginEdit();
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
        }
		
		/// <summary>
		/// Ends an edit: base.CancelEdit runs first, then the view is rebuilt from messagesSource
		/// and sorted by Ordinal, and the editor field is cleared without raising PropertyChanged.
		/// </summary>
		public void CancelEdit(bool closing = false)
		{				
			try
			{
				base.CancelEdit();
				if (this.messagesSource != null)
				{
					ObservableCollection<Message> l = new ObservableCollection<Message>();
					for (int i = 0; i <= messagesSource.GetUpperBound(0); i++)
					{
						messagesSource[i].Parent = this;
						l.Add(messagesSource[i]);
					}
					this.Messages = new ListCollectionView(l);
					this.Messages.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
				}
				this.m_MessageInEdition = null;
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
		}


		/// <summary>
		/// Sobrecarregado.
		/// </summary>
		public override void CancelEdit()
		{
			try
			{
				if (this.IsNew) return;
				base.CancelEdit();
				ObservableCollection<Message> l = new ObservableCollection<Message>();
				for (int i = 0; i <= messagesSource.GetUpperBound(0); i++)
				{
                    messagesSource[i].Parent = this;
                    l.Add(messagesSource[i]);
				}
				this.Messages = new ListCollectionView(l);
				this.Messages.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
                // Unlike the bool overload, this one attaches CurrentChanged and CollectionChanged
                // to the rebuilt view, so command re-querying and child-change tracking go on
                // working.
                this.Messages.CurrentChanged += this.OnCurrentChanged;
			    l.CollectionChanged += this.OnCollectionViewChanged;
            }
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
			}
        }
                
        /// <summary>
        /// View filter set when a message is deleted: messages marked deleted are hidden, and
        /// anything that is not a Message is hidden too.
        /// </summary>
        private bool FilterDeletedMessages(object msg)
        {
            Message m = msg as Message;
            if (m != null)
                return !m.IsDeleted;
            else
                return false;
        }

		/// <summary>
		/// Adds to the base rules the rule that Title must not be blank; a title of only spaces
		/// fails after Trim.
		/// </summary>
		protected override List<Rule> CreateRules()
		{
			try
			{
				List<Rule> lr = base.CreateRules();
				lr.Add(new SimpleRule("Title", "Título não pode ser nulo.", () => { return (this.Title.Trim().Length != 0); }));
				return lr;
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
			}
		}
        #endregion 
		
        #region ComandIndependentMethods
         //Métodos dos comandos
        private void UpdateOrdinals(Message m, int newOrdinal)
        {
            try
            {
                // First every message's Ordinal is set to its current position in the sorted view,
                // so gaps or duplicates in ordinals do not break the one-step move.
                int oldOrdinal = m.Ordinal;
                //Ajusta valores inválidos de ordinais (antigas listas)
                for (int i = 0; i < this.Messages.Count; i++)
                {
                    ((Message)this.Messages.GetItemAt(i)).Ordinal = i;
                }
                //Eleva o valor do ordinal do que sobe e baixa o que ocupa o buraco deixado por ele.
                if (newOrdinal > oldOrdinal)
                {
                    // Only the direction of newOrdinal is used: the message always moves exactly
                    // one place, and newOrdinal is recomputed from the renumbered Ordinal.
                    oldOrdinal = m.Ordinal;
                    newOrdinal = oldOrdinal + 1;
                    // For example, with [A(0), B(1), C(2)] and B moving down, B becomes 2, and the
                    // loop below finds C in the range (1, 2] and lowers it to 1, giving A(0),
                    // C(1), B(2).
                    m.Ordinal++;
                }
                else
                {
                    oldOrdinal = m.Ordinal;
                    newOrdinal = oldOrdinal - 1;
                    // For example, with B at 1 moving up, B becomes 0, and the loop below finds A
                    // in the range [0, 1) and raises it to 1, giving B(0), A(1), C(2).
                    m.Ordinal--;
                }
                //Ajusta os demais Ordinais.
                foreach (Message msg in this.Messages)
                {
                    // The moved message is skipped, so only the one neighbour whose place it took
                    // is shifted back by one.
                    if (msg != m)
                    {
                        if (newOrdinal > oldOrdinal)
                        {
                            if (msg.Ordinal > oldOrdinal && msg.Ordinal <= newOrdinal)
                            {
                                msg.Ordinal = msg.Ordinal-1;                                
                            }
                        }
                        else
                        {
                            if (msg.Ordinal <oldOrdinal && msg.Ordinal >= newOrdinal)
                            {
                                msg.Ordinal = msg.Ordinal + 1;
                            }
                        }
                    }
                }
                //Aplica resort e mantém seleção.
                this.Messages.SortDescriptions.Clear();
                this.Messages.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
                // The moved message stays selected after the re-sort.
                m.IsSelected = true;
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
        }
        #endregion 

		#region Private Fields
		/// <summary>
		/// Guards the EndOfMessages accessors; NonSerialized, so OnDesserialized must create a new
		/// one.
		/// </summary>
		[NonSerialized()]
		private object objlock = new Object();
		[NonSerialized()]
        private bool m_Playing = false;
        /// <summary>
        /// Serialized, unlike the playing flag, so a deserialized list keeps its playback position.
        /// </summary>
        private int m_NextMessageIndex = 0;
        [NonSerialized()]
        private Message m_MessageInEdition = null;
        [NonSerialized()]
        private RelayCommand commandClearMessageData;
        [NonSerialized()]
        private RelayCommand commandTestMessage;
        [NonSerialized()]
        private RelayCommand m_CommandSaveMessage;
        [NonSerialized()]
        private RelayCommand m_CommandDeleteMessage;
        [NonSerialized()]
        private RelayCommand m_CommandNewMessage;
        [NonSerialized()]
        private RelayCommand m_CommandSaveMessageList;
        [NonSerialized()]
        private RelayCommand m_CommandEditMessage;
        [NonSerialized()]
        private RelayCommand commandCancelMessageEdition;
        [NonSerialized()]
        private RelayCommand commandSetCategoryId;
        private Int32 ordinal;
        private Int32 id;
        private string title;
        private Message[] messagesSource;
        [NonSerialized()]
		private ListCollectionView messages;
		private Boolean isSelected;
        /// <summary>
        /// A new list starts active on every day of the week.
        /// </summary>
        private bool active = true;
        private bool sunday = true;
		private bool monday = true;
		private bool tuesday = true;
		private bool wednesday = true;
		private bool thursday = true;
		private bool friday = true;
		private bool saturday = true;
        [NonSerialized()]
        private InputBindingCollection m_InputBindings;
        [NonSerialized()]
        private CommandBindingCollection commandBindings;
        private string m_Key; // Necessário para fixar correspondência de mensagens novas com suas cópias em casos de salvamento com transação aberta 
        private int ownerId;
        [NonSerialized()]
        private MainViewModel m_Parent;
        [NonSerialized()]
        private RelayCommand commandMoveToUpper;
        [NonSerialized()]
        private RelayCommand commandMoveToLower;
		#endregion
		#region Static Fields
		static int n = 0;
		#endregion
    }
}
