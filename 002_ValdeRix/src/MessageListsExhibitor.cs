/*
 * Runs a loop that rotates message lists on screen, optionally mixed with error messages loaded
 * from the database. PlayLists picks the next usable list, either in sequence or through a
 * shuffled order. It then hands one message at a time to an Exhibitor. When a message has been
 * shown, SingleMessageShownHandler starts dtMsgInterval, and the timer's tick calls PlayLists
 * again, so the cycle is show, wait, pick the next one. Events from Settings, registration, the
 * screen saver monitor, the list collection and the lists themselves stop and restart this loop,
 * and StopPlayingLists clears PlayingMessageList to end it. A test mode plays a copy of one
 * message three times and then resumes the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValdeRix.ViewModels;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.Reflection;
using ValdeRix.Commands;
using System.Windows;
using System.Data.OleDb;

namespace ValdeRix
{
	public class MessageListsExhibitor : INotifyPropertyChanged
	{
		/// <summary>
		/// Error messages are reloaded only after at least this span (30 minutes) has passed since
		/// LastErrorsMessagesUpdate.
		/// </summary>
		TimeSpan ErrorsMessagesUpdateInterval = new TimeSpan(0, 30, 0);

		/// <summary>
		/// Exists only while the copy is unregistered; Registration_PropertyChanged stops it and
		/// discards it once the app becomes registered.
		/// </summary>
		DispatcherTimer dtCheckRegistration;  // Usado para checar o registro do app periodicamente pq se não registrado, para um registro na troca de exibição de lista.

		/// <summary>
		/// Guards only adding and removing PropertyChangedHandlers; OnPropertyChanged reads the
		/// delegate without taking this lock.
		/// </summary>
		object objlock = new object();
		/// <summary>
		/// Starts true, so nothing plays until PlayLists clears it; StopPlayingLists(true) sets it,
		/// and automatic restarts check it first.
		/// </summary>
		bool m_ExhibitionStoppedByUser = true;
		/// <summary>
		/// Paces messages: it is started after each message is shown, and its tick stops it and
		/// calls PlayLists for the next one.
		/// </summary>
		DispatcherTimer dtMsgInterval;
		/// <summary>
		/// Set when the MsgInterval setting changes; the new span is applied at the next
		/// StartMsgIntervalTimer, not to the wait already running.
		/// </summary>
		bool NeedsUpdateMsgInterval;
		TimeSpan MsgIntervalTimeSpan;

		[NonSerialized]
		private PropertyChangedEventHandler PropertyChangedHandlers;
		/// <summary>
		/// A permutation of 0..n-1 over the list collection; lookups use IndexOf(position) to find
		/// which list sits at a playing-order position.
		/// </summary>
		List<int> m_RandomOrder;
		bool stoppedByScreenSaver;
		Exhibitor m_MessageExhibitor;
		bool m_PlayingMessageInTest;
		MessageList m_TestList;
		bool m_PlayingMessageList;
		RelayCommand commandCancelTest;  // Para a exibição em teste
		RelayCommand commandPlayInTest;
		DateTime m_LastErrorsMessagesUpdate;
		/// <summary>
		/// Built by LoadErrorsMessages; when it is non-null and has messages, its messages
		/// alternate with those of the active list.
		/// </summary>
		MessageList m_ErrorsMessages;
		int m_LastErrorsMessageIndex;
		/// <summary>
		/// Position in the playing order (shuffled positions when random order is on) of the
		/// current list; UpdateActiveMessageList advances it.
		/// </summary>
		int m_PresentMessageListIndex = 0;
		MessageList m_ActiveMessageList;
		/// <summary>
		/// Toggled by PlayNextCommonMessage and PlayNextErrorMessage so that PlayWithErrors
		/// alternates between the two kinds.
		/// </summary>
		bool m_LastMessageWasErrorMessage = false;

		/// <summary>
		/// Custom accessors so that subscribing and unsubscribing go through objlock.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add { lock (objlock) { PropertyChangedHandlers += value; } }
			remove { lock (objlock) { PropertyChangedHandlers -= value; } }
		}


		/// <summary>
		/// Hooks settings, registration, screen saver and collection events, plus PropertyChanged
		/// on every list already present, then prepares the two commands and the interval timer.
		/// </summary>
		public MessageListsExhibitor()
		{
			try
			{
				Settings.Instance.PropertyChanged += Settings_PropertyChanged;
				App.PropertyChanged += Registration_PropertyChanged;
				ScreenSaverMonitor.ScreenSaverActivated += ScreenSaverActivated;
				((ObservableCollection<MessageList>)App.MainModel.MessageLists.SourceCollection).CollectionChanged += MessageListsCollectionViewChanged;
				foreach (MessageList m in App.MainModel.MessageLists)
				{
					m.PropertyChanged += MessageList_PropertyChanged;
				}
				commandPlayInTest = new RelayCommand(CommandPlayInTest_Executed, CanExecute_CommandPlayInTest);
				commandCancelTest = new RelayCommand(CommandCancelTest_Executed, CanExecute_CommandCancelTest);
				// Must run before the timer is built, because the timer takes MsgIntervalTimeSpan
				// as its interval.
				CalcMsgIntervalTimeSpan();
				dtMsgInterval = new DispatcherTimer(MsgIntervalTimeSpan, DispatcherPriority.Normal, dtMsgInterval_Tick, Dispatcher.CurrentDispatcher);
				// This DispatcherTimer constructor starts the timer, so it is stopped at once; it
				// should run only after a message has been shown.
				dtMsgInterval.Stop();
				if (!App.Registration.RegisteredApp)
				{
					// This constructor starts the timer, so an unregistered copy counts 30 minutes
					// from construction.
					dtCheckRegistration = new DispatcherTimer(new TimeSpan(0, 0, 30, 0, 0), DispatcherPriority.Normal, dtCheckRegistration_tick, Dispatcher.CurrentDispatcher);
				}
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		public bool ExhibitionStoppedByUser
		{
			get { return m_ExhibitionStoppedByUser; }
			// No change notification is raised for this property.
			set { if (m_ExhibitionStoppedByUser != value) m_ExhibitionStoppedByUser = value; }
		}

		public List<int> RandomOrder
		{
			get
			{
				return m_RandomOrder;
			}
			private set
			{
				m_RandomOrder = value;
			}
		}
		public bool StoppedByScreenSaver
		{
			get { return stoppedByScreenSaver; }
			set
			{
				if (stoppedByScreenSaver != value)
				{
					stoppedByScreenSaver = value;
					OnPropertyChanged("StoppedByScreenSaver");
				}
			}
		}
		/// <summary>
		/// Created lazily on first access.
		/// </summary>
		public Exhibitor MessageExhibitor
		{
			get
			{
				if (m_MessageExhibitor == null)
					m_MessageExhibitor = new Exhibitor();
				return m_MessageExhibitor;
			}
			set { if (m_MessageExhibitor != value) m_MessageExhibitor = value; }
		}
		public bool PlayingMessageInTest
		{
			get { return m_PlayingMessageInTest; }
			set { if (m_PlayingMessageInTest != value) { m_PlayingMessageInTest = value; OnPropertyChanged("PlayingMessageInTest"); } }
		}

		public ValdeRix.ViewModels.MessageList TestList
		{
			get { return m_TestList; }
			set { if (m_TestList != value) m_TestList = value; }
		}
		public bool PlayingMessageList
		{
			get { return m_PlayingMessageList; }
			set { if (m_PlayingMessageList != value) { m_PlayingMessageList = value; OnPropertyChanged("PlayingMessageList"); } }
		}

		#region Command para cancelar a exibição em teste
		public RelayCommand CommandCancelTest
		{
			get { return commandCancelTest; }
		}
		/// <summary>
		/// Clears PlayingMessageInTest in finally so test mode ends even if stopping fails; unlike
		/// CancelTest, it leaves TestList set and does not restart the lists.
		/// </summary>
		private void CommandCancelTest_Executed(object args)
		{
			try
			{
				if (TestList != null)
					TestList.StopPlaying();
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
			finally
			{
				PlayingMessageInTest = false;
			}
		}
		private bool CanExecute_CommandCancelTest(object args)
		{
			return true;
		}
		#endregion
		#region Command para exibir uma mensagem em teste
		public RelayCommand CommandPlayInTest
		{
			get { return commandPlayInTest; }
		}
		#endregion

		public DateTime LastErrorsMessagesUpdate
		{
			get { return m_LastErrorsMessagesUpdate; }
			set
			{
				if (m_LastErrorsMessagesUpdate != value)
				{
					m_LastErrorsMessagesUpdate = value;
				}
			}
		}

		public MessageList ErrorsMessages
		{
			get { return m_ErrorsMessages; }
			set { if (m_ErrorsMessages != value) { m_ErrorsMessages = value; } }
		}

		public int LastErrorsMessageIndex
		{
			get { return m_LastErrorsMessageIndex; }
			set { if (m_LastErrorsMessageIndex != value) { m_LastErrorsMessageIndex = value; } }
		}

		public int PresentMessageListIndex
		{
			get { return m_PresentMessageListIndex; }
			set { if (m_PresentMessageListIndex != value) { m_PresentMessageListIndex = value; } }
		}

		/// <summary>
		/// Moves the PropertyChanged and EndOfMessages subscriptions from the old list to the new
		/// one, so only the current list reports to EndOfMessagesHandler and
		/// ActiveMessageList_PropertyChanged.
		/// </summary>
		public MessageList ActiveMessageList
		{
			get { return m_ActiveMessageList; }
			set
			{
				if (m_ActiveMessageList != value)
				{
					try
					{
						// Errors while detaching are swallowed so the new list is still assigned.
						if (m_ActiveMessageList != null)
						{
							m_ActiveMessageList.PropertyChanged -= ActiveMessageList_PropertyChanged;
							m_ActiveMessageList.EndOfMessages -= EndOfMessagesHandler;
						}
					}
					catch { }

					m_ActiveMessageList = value;
					if (value != null)
					{
						m_ActiveMessageList.PropertyChanged += ActiveMessageList_PropertyChanged;
						m_ActiveMessageList.EndOfMessages += EndOfMessagesHandler;
					}

				}
			}
		}

		public bool LastMessageWasErrorMessage
		{
			get
			{
				return m_LastMessageWasErrorMessage;
			}
			set { m_LastMessageWasErrorMessage = value; }
		}

		#region Métodos

		/// <summary>
		/// The argument is cast with as, so a non-Message reaches PlayThisMessageInTest as null;
		/// any exception is shown rather than rethrown.
		/// </summary>
		private void CommandPlayInTest_Executed(object args)
		{
			try
			{
				PlayThisMessageInTest(args as Message);
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}
		private bool CanExecute_CommandPlayInTest(object args)
		{
			return true;
		}

		/// <summary>
		/// Stops the timer and playback in an unregistered copy; the notice appears only when lists
		/// were actually playing, and the user must restart them.
		/// </summary>
		private void dtCheckRegistration_tick(object sender, EventArgs e)
		{
			try
			{
				dtCheckRegistration.Stop();
				bool playing = PlayingMessageList && App.MainModel.MessageLists.Count > 0;
				StopPlayingLists();
				if (playing)
				{
					Util.MessageBox(
					"Em cópias não registradas, há cada 30 minutos você precisa comandar o reinício das exibições.",
					"Lorsavan ValdeRix 4.0",
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk,
					MessageBoxResult.Cancel);
				}
			}
			catch (Exception ex)
			{
				try
				{
					StopPlayingLists();
				}
				catch { }
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Raises PropertyChanged once for every public property of this type and sets
		/// SourceProperty true only for the named one. For example, setting PlayingMessageList
		/// raises one event per property, and only the "PlayingMessageList" event carries true.
		/// Handlers that ignore non-source events rely on this flag. Exceptions from handlers are
		/// swallowed.
		/// </summary>
		private void OnPropertyChanged(string PropertyName)
		{
			try
			{
				PropertyChangedEventHandler handler = this.PropertyChangedHandlers;
				if (handler != null)
				{
					PropertyInfo[] pflist = this.GetType().GetProperties();
					for (int i = 0; i < pflist.Length; i++)
					{
						if (PropertyName != pflist[i].Name)
							handler(this, new ExPropertyChangedEventArgs(pflist[i].Name, false));
						else
							handler(this, new ExPropertyChangedEventArgs(pflist[i].Name, true));
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Rejects invalid messages before touching playback, stops the lists, then plays a deep
		/// copy of the message three times in a fresh TestList; EndOfMessagesHandler sees
		/// PlayingMessageInTest and resumes the lists afterwards.
		/// </summary>
		public void PlayThisMessageInTest(Message m)
		{
			try
			{
				if (!m.IsValid)
					throw new LocalHandledException("A mensagem contém informações inválidas para ser testada. Corrija-a antes de testá-la.");
				StopPlayingLists();  // No caso de uma exibição em progresso

				TestList = new MessageList();
				PlayingMessageInTest = true;
				Message TestMessage = Util.DeepCopy<Message>(m);
				TestMessage.ApplyEdit();
				TestList.AddMessage(TestMessage, false, true);
				TestList.AddMessage(TestMessage, false, true);
				TestList.AddMessage(TestMessage, false, true);
				// Subscribed directly, not through ActiveMessageList, so the end of the test goes
				// through the PlayingMessageInTest branch of the handler.
				TestList.EndOfMessages += EndOfMessagesHandler;
				TestList.PlayList();
			}
			catch (Exception ex)
			{
				PlayingMessageInTest = false;
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Handles the end of the test list, the active list or the error list. In test mode it
		/// clears the test and resumes only if neither the user nor the screen saver stopped
		/// playback and a list was active. Otherwise, while lists are playing, it drops the active
		/// list and queues PlayLists to pick the next one. On an abnormal end the user is asked
		/// whether to continue, and "No" returns without resuming.
		/// </summary>
		private void EndOfMessagesHandler(object sender, EventArgs e)
		{
			try
			{
				MessageShownEventArgs MsgShownEventArgs = e as MessageShownEventArgs;
				if (PlayingMessageInTest)
				{
					PlayingMessageInTest = false;
					TestList = null;
					if (!StoppedByScreenSaver && !ExhibitionStoppedByUser && ActiveMessageList != null)
					{
						if (MsgShownEventArgs != null)
						{
							if (!VerifyAbnormalEnd(MsgShownEventArgs))
								return;
						}

						// BeginInvoke queues PlayLists, so it runs after this handler and the list
						// that raised the event have returned.
						Dispatcher.CurrentDispatcher.BeginInvoke(new Action<object>(delegate(object o)
						{
							PlayLists();
						}), new object[] { 0 });
					}
				}

				else if ((!StoppedByScreenSaver) && PlayingMessageList)
				{
					if (MsgShownEventArgs != null)
					{
						// ActiveMessageList is checked first because VerifyAbnormalEnd puts its
						// Title in the prompt.
						if (ActiveMessageList != null && !VerifyAbnormalEnd(MsgShownEventArgs))
							return;
					}
					ActiveMessageList = null;
					Dispatcher.CurrentDispatcher.BeginInvoke(new Action<object>(delegate(object o)
					{
						PlayLists();
					}), new object[] { 0 });
				}
			}
			catch (Exception ex)
			{
				try
				{
					StopPlayingLists();
				}
				catch { }
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Returns false only when the end was abnormal and the user answers No; a normal end, or
		/// any other answer, returns true.
		/// </summary>
		private bool VerifyAbnormalEnd(MessageShownEventArgs e2)
		{
			if (e2.AbnormalEnd)
			{
				if (Util.MessageBox(
					"Ocorreu um término anormal de exibição da lista de mensagens '"
					+ ActiveMessageList.Title + "'" + Environment.NewLine
					+ "Deseja continuar?",
					App.AppTitle,
					MessageBoxButton.YesNo,
					MessageBoxImage.Asterisk,
					MessageBoxResult.Cancel) == MessageBoxResult.No)
				{
					return false;
				}
				return true;
			}
			else
			{ return true; }
		}
		/// <summary>
		/// Unlike the command handler, this also clears TestList and restarts the lists unless the
		/// user or the screen saver stopped them.
		/// </summary>
		public void CancelTest()
		{
			try
			{
				if (TestList != null)
				{
					TestList.StopPlaying();
					TestList = null;
				}
				PlayingMessageInTest = false;

				if (ExhibitionStoppedByUser == false && StoppedByScreenSaver == false)
					PlayLists();
			}
			catch (Exception ex)
			{
				PlayingMessageInTest = false;
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Chooses and shows the next message. It is called when playback starts, from each
		/// dtMsgInterval tick and after any event that invalidates the current list. It does
		/// nothing while data is being imported.
		/// </summary>
		public void PlayLists()
		{
			try
			{
				if (App.MainModel.ImportingData)
					return;

				// In an unregistered copy, ensures the 30-minute timer runs; when starting from
				// idle after a user stop, turning IsEnabled off and on again restarts the
				// countdown from zero.
				if (!App.Registration.RegisteredApp)
				{
					if (!PlayingMessageList) // A primeira mensagem sempre será exibida, mas inicia-se outro timer para parar em 30 min a exibição.
					{
						if (dtCheckRegistration == null)
						{
							dtCheckRegistration = new DispatcherTimer(new TimeSpan(0, 0, 30, 0, 0), DispatcherPriority.Normal, dtCheckRegistration_tick, Dispatcher.CurrentDispatcher);
							dtCheckRegistration.IsEnabled = true;
						}
						else
						{
							if (ExhibitionStoppedByUser)
							{
								dtCheckRegistration.IsEnabled = false;
								dtCheckRegistration.IsEnabled = true;
							}
							else
								if (!dtCheckRegistration.IsEnabled)
									dtCheckRegistration.IsEnabled = true;
						}
					}
					else
					{
						if (dtCheckRegistration == null)
						{
							dtCheckRegistration = new DispatcherTimer(new TimeSpan(0, 0, 30, 0, 0), DispatcherPriority.Normal, dtCheckRegistration_tick, Dispatcher.CurrentDispatcher);
							dtCheckRegistration.IsEnabled = true;
						}
						else
							if (!dtCheckRegistration.IsEnabled)
								dtCheckRegistration.IsEnabled = true;
					}
				}

				// Any running show is stopped before the next list is picked, so each pass starts
				// from a stopped state.
				if (PlayingMessageList)
					StopPlayingLists();
				

				if (TestList != null)
				{
					TestList.StopPlaying();
					TestList = null;
				}
				// Starting playback clears an earlier user stop, which re-enables the automatic
				// restarts that check this flag.
				ExhibitionStoppedByUser = false;

				if (ActiveMessageList != null)
				{
					// A list under edition is dropped, and another list is picked in its place.
					if (ActiveMessageList.InEdition)
					{
						// Setting null first detaches the edited list's handlers before the next
						// list is chosen; otherwise both branches just call
						// UpdateActiveMessageList.
						ActiveMessageList = null;
						UpdateActiveMessageList();
					}
					else
					{
						UpdateActiveMessageList();
					}
				}
				else
				{
					UpdateActiveMessageList();
				}


				if (ActiveMessageList != null)
				{
					if (Settings.Instance.ErrorsToMessages)
					{
						// LastErrorsMessagesUpdate starts at DateTime.MinValue, so the first call
						// always loads; after that, a reload happens once 30 minutes have passed
						// since the last load.
						DateTime TestDateTime = LastErrorsMessagesUpdate;
						TestDateTime = TestDateTime.Add(ErrorsMessagesUpdateInterval);
						if (TestDateTime.CompareTo(DateTime.Now) <= 0)
							LoadErrorsMessages();
						// A non-empty error set makes common and error messages alternate;
						// otherwise the active list plays on its own.
						if (ErrorsMessages != null && ErrorsMessages.Messages.Count > 0)
						{
							PlayWithErrors();
						}
						else
						{
							PlayWithoutErrors();
						}
					}
					else
					{
						PlayWithoutErrors();
					}
				}
				else
				{  // Não há lista ativa.
					// With no usable list, only error messages can play; if there are none either,
					// playback is marked stopped and no timer is restarted.
					if (Settings.Instance.ErrorsToMessages)
					{
						DateTime TestDateTime = LastErrorsMessagesUpdate;
						TestDateTime = TestDateTime.Add(ErrorsMessagesUpdateInterval);
						if (TestDateTime.CompareTo(DateTime.Now) <= 0)
							LoadErrorsMessages();
						if (ErrorsMessages != null && ErrorsMessages.Messages.Count > 0)
						{
							PlayWithErrors();
						}
						else
							PlayingMessageList = false;
					}
					else
						PlayingMessageList = false;
				}
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Alternates on LastMessageWasErrorMessage. After an error message, a common one is shown
		/// if the active list has messages, and otherwise another error. After a common message, or
		/// at start, an error message is shown. The sequence from a fresh start is error, common,
		/// error, common.
		/// </summary>
		private void PlayWithErrors()
		{
			try
			{
				if (LastMessageWasErrorMessage)
				{ // Exibe mensagem comum, reiniciando o índice se preciso, e exibe mensagem de erro em seguida                                                               
					if (ActiveMessageList != null && ActiveMessageList.Messages.Count > 0)
					{
						PlayNextCommonMessage();
					}
					else
					{
						PlayNextErrorMessage();
					}

				}
				else
				{ // Exibe mensagem de erro, reiniciando o índice se preciso, e exibe mensagem comum em seguida
					PlayNextErrorMessage();
				}
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Here the list plays itself through PlayList, and its end comes back through
		/// EndOfMessages, which the ActiveMessageList setter wired to EndOfMessagesHandler.
		/// </summary>
		private void PlayWithoutErrors()
		{
			try
			{
				if (App.MainModel.MessageLists.Count == 0)
				{
					PlayingMessageList = false;
					return;
				}

				PlayingMessageList = true;
				if (ActiveMessageList != null)
				{
					ActiveMessageList.PlayList();
				}
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Picks the next list and stores its playing-order position in PresentMessageListIndex.
		/// Unregistered copies consider only position 0 and drop that list if it is not active
		/// today. Registered copies search from the position after the current one and wrap to 0 at
		/// the last position; with 4 lists and PresentMessageListIndex 3, the search starts at 0.
		/// If nothing qualifies, ActiveMessageList becomes null.
		/// </summary>
		private void UpdateActiveMessageList()
		{
			int? iActive = null;
			int iCount = ((ObservableCollection<MessageList>)App.MainModel.MessageLists.SourceCollection).Count;
			if (!App.Registration.RegisteredApp)
			{
				PresentMessageListIndex = 0;
				if (iCount > 0)
					iActive = 0;
			}
			else
			{
				if (PresentMessageListIndex >= 0 && (PresentMessageListIndex < iCount - 1))
				{
					iActive = GetNextActiveMessageIndex(PresentMessageListIndex + 1);
				}
				else
				{
					if (iCount > 0)
					{
						PresentMessageListIndex = 0;
						iActive = GetNextActiveMessageIndex(0);
					}
				}
			}
			if (iActive != null)
			{
				PresentMessageListIndex = (int)iActive;
				if (!App.Registration.RegisteredApp)
				{
					ActiveMessageList = App.MainModel.MessageLists.GetItemAt(PresentMessageListIndex) as MessageList;
					if (!VerifyIfMessageListIsActiveToday(ActiveMessageList))
						ActiveMessageList = null;
				}
				else
				{
					if (Settings.Instance.MsgListExibitionOrder == MsgListExibitionOrders.Ramdomly)
					{
						// Translates the position back to a list the same way
						// GetNextActiveMessageIndex does; with RandomOrder [2,0,1], position 0
						// gives IndexOf(0) = 1, so list 1 plays.
						ActiveMessageList = App.MainModel.MessageLists.GetItemAt(RandomOrder.IndexOf(PresentMessageListIndex)) as MessageList;

					}
					else
					{
						ActiveMessageList = App.MainModel.MessageLists.GetItemAt(PresentMessageListIndex) as MessageList;
					}
				}

				if (ActiveMessageList != null)
				{
					// A cursor past the end, for example after messages were removed, is reset so
					// the list plays from its first message.
					if (ActiveMessageList.NextMessageIndex >= ActiveMessageList.Messages.Count)
					{
						ActiveMessageList.NextMessageIndex = 0;
					}
				}
			}
			else
			{
				PresentMessageListIndex = 0;
				ActiveMessageList = null;
			}
		}

		/// <summary>
		/// Registered copies show the message at the active list's cursor and advance it, picking
		/// the next list first once the cursor has passed the end. If no list is left, nothing is
		/// shown and the interval timer is not restarted. Unregistered copies show the first
		/// message.
		/// </summary>
		private void PlayNextCommonMessage()
		{
			Message m = null;
			if (App.Registration.RegisteredApp)
			{
				if (ActiveMessageList.NextMessageIndex >= ActiveMessageList.Messages.Count)
					UpdateActiveMessageList();
				if (ActiveMessageList != null)
				{
					m = ActiveMessageList.Messages.GetItemAt(ActiveMessageList.NextMessageIndex) as Message;
					ActiveMessageList.NextMessageIndex++;
				}
				else
					return;
			}
			else
			{
				m = ActiveMessageList.Messages.GetItemAt(0) as Message;
				ActiveMessageList.NextMessageIndex = 0;
			}
			PlayingMessageList = true;
			LastMessageWasErrorMessage = false;
			// Uses the common-message duration; SingleMessageShownHandler then starts the interval
			// timer.
			MessageExhibitor.Show(m, SingleMessageShownHandler, Settings.Instance.MsgDuration);
		}

		/// <summary>
		/// Cycles through the error messages in order and wraps at the end; with 3 messages and
		/// NextMessageIndex 3, the index resets to 0, message 0 is shown and the index becomes 1.
		/// Callers check first that ErrorsMessages is non-null.
		/// </summary>
		private void PlayNextErrorMessage()
		{
			if (ErrorsMessages.NextMessageIndex >= ErrorsMessages.Messages.Count)
				ErrorsMessages.NextMessageIndex = 0;
			Message m = ((ObservableCollection<Message>)ErrorsMessages.Messages.SourceCollection)[ErrorsMessages.NextMessageIndex];
			ErrorsMessages.NextMessageIndex++;

			PlayingMessageList = true;
			LastMessageWasErrorMessage = true;
			MessageExhibitor.Show(m, SingleMessageShownHandler, Settings.Instance.ErrorMsgDuration);
		}

		/// <summary>
		/// Records a user stop before anything else, but does the stopping work only while
		/// PlayingMessageList is set; a user stop also disables the registration timer so it cannot
		/// fire while idle, and other stops leave it running.
		/// </summary>
		public void StopPlayingLists(bool stopedbyuser = false)
		{
			if (stopedbyuser)
				ExhibitionStoppedByUser = true;

			if (PlayingMessageList)
			{
				PlayingMessageList = false;

				if (!App.Registration.RegisteredApp)
					if (dtCheckRegistration != null)
					{
						if (stopedbyuser)
							dtCheckRegistration.IsEnabled = false;
					}

				if (dtMsgInterval != null)
				{
					dtMsgInterval.Stop();
					App.MainModel.MessageListsExhibitor.MessageExhibitor.StopShowing();
				}

				if (ActiveMessageList != null)
					ActiveMessageList.StopPlaying();
			}
		}
		/// <summary>
		/// Keeps RandomOrder the same length as the list collection. New indices are inserted at
		/// random positions, which keeps the relative order of existing entries. When the
		/// collection shrinks, entries are removed until the counts match.
		/// </summary>
		public void UpdateRandomOrder()
		{
			try
			{
				int NewSize = App.MainModel.MessageLists.Count;
				if (RandomOrder != null)
				{
					if (RandomOrder.Count > NewSize)
					{
						while (RandomOrder.Count > NewSize)
							RandomOrder.Remove(RandomOrder.Count - 1);
					}
					else if (RandomOrder.Count < NewSize)
					{
						// Seeded with the low 16 bits of the current tick count.
						Random rnd = new Random(((int)DateTime.Now.Ticks & 0x0000FFFF));
						for (int i = RandomOrder.Count; i < NewSize; i++)
						{
							// Insertion positions range over 0..Count-1; on an empty list n is
							// raised to 1, so Next(0, 1) puts the first value at 0.
							int n = RandomOrder.Count;
							if (n == 0)
								n = 1;
							int val = rnd.Next(0, n);
							RandomOrder.Insert(val, i);
						}
					}
				}
				else
					CreateRandomOrder();
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Once the app reports itself registered, the 30-minute check timer is stopped and
		/// discarded, so it no longer interrupts playback; non-source events are ignored.
		/// </summary>
		private void Registration_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ExPropertyChangedEventArgs epc = e as ExPropertyChangedEventArgs;
			if (epc == null || epc.SourceProperty == false)
				return;

			string po = e.PropertyName;
			if (po == "Registration")
			{
				if (App.Registration.RegisteredApp && dtCheckRegistration != null)
				{
					dtCheckRegistration.Stop();
					dtCheckRegistration = null;
				}
			}
		}
		/// <summary>
		/// Acts only on events flagged as the source property. Switching error messages on reloads
		/// them when they are missing or stale. In either direction, a running show is restarted
		/// only when there are error messages to add or remove. A change to MsgInterval is only
		/// flagged and applied later.
		/// </summary>
		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ExPropertyChangedEventArgs epc = e as ExPropertyChangedEventArgs;
			if (epc == null || epc.SourceProperty == false)
				return;
			try
			{
				switch (e.PropertyName)
				{
					case "MsgListExibitionOrder": UpdateRandomOrder(); break;
					case "ErrorsToMessages":
						if (Settings.Instance.ErrorsToMessages)
						{
							// Reloads when there is no error list or the last load is at least 30
							// minutes old.
							if (!(ErrorsMessages != null && LastErrorsMessagesUpdate.Add(ErrorsMessagesUpdateInterval).CompareTo(DateTime.Now)
								> 0))
								LoadErrorsMessages();

							if (PlayingMessageList && ErrorsMessages != null && ErrorsMessages.Messages.Count > 0)
							{
								StopPlayingLists();
								PlayLists();
							}
						}
						else
						{
							if (PlayingMessageList && ErrorsMessages != null && ErrorsMessages.Messages.Count > 0)
							{
								StopPlayingLists();
								PlayLists();
							}
						}
						break;
					case "MsgInterval": NeedsUpdateMsgInterval = true; break;
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Builds a new permutation of 0..n-1 by inserting each index at a random position. With 3
		/// lists: 0 goes to position 0 to give [0]; 1 goes to Next(0,1) = 0 to give [1,0]; 2 goes
		/// to position 0 or 1, for example 1, to give [1,2,0].
		/// </summary>
		private void CreateRandomOrder()
		{
			RandomOrder = new List<int>();
			int NewSize = App.MainModel.MessageLists.Count;
			Random rnd = new Random(((int)DateTime.Now.Ticks & 0x0000FFFF));
			for (int i = 0; i < NewSize; i++)
			{
				int n = RandomOrder.Count;
				if (n == 0)
					n = 1;
				int val = rnd.Next(0, n);
				RandomOrder.Insert(val, i);
			}
		}

		#region Handlers
		/// <summary>
		/// Runs after each single message. A non-empty error text asks whether to continue, and
		/// "No" counts as a user stop. Otherwise, while playing, it starts the interval timer,
		/// whose tick calls PlayLists.
		/// </summary>
		private void SingleMessageShownHandler(MessageShownEventArgs args)
		{
			try
			{
				if (args.ErrorMessage.Trim().Length > 0)
				{
					if (Util.MessageBox(args.ErrorMessage + Environment.NewLine
						+ "Deseja continuar exibindo mensagens?",
						App.AppTitle,
						MessageBoxButton.YesNo,
						MessageBoxImage.Asterisk,
						MessageBoxResult.Cancel) == MessageBoxResult.No)
					{
						StopPlayingLists(true);
						return;
					}
				}
				if (PlayingMessageList)
				{
					StartMsgIntervalTimer();
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}
		#endregion


		/// <summary>
		/// Returns the playing-order position of the first usable list at or after startIndex,
		/// wrapping around once; a list is usable when it is not in edition, has messages and is
		/// active today. Returns null when none qualifies.
		/// </summary>
		private int? GetNextActiveMessageIndex(int startIndex)
		{
			int? NextActiveIdx = null;

			// Na atualização de uma exibição Reordenada aleatoriamente, é preciso atualizar a base antes da ordem aleatória,
			// uma vez que esta depende do tamanho da base e os índices utilizados (já estūo na ordem aletória)
			if (Settings.Instance.MsgListExibitionOrder == MsgListExibitionOrders.Ramdomly)
				UpdateRandomOrder(); // Um pouco fora de lugar aqui, mas não custa refazer em caso de a base ter atualizado o tamanho.

			MessageList ml;
			int iCount = ((ObservableCollection<MessageList>)App.MainModel.MessageLists.SourceCollection).Count;
			if (iCount == 1)
			{ // Única lista. Se não estiver sendo editada e tiver 1 ou mais mensagens, retorna-a.
				ml = App.MainModel.MessageLists.GetItemAt(0) as MessageList;
				if (!ml.InEdition && ml.Messages.Count > 0 && VerifyIfMessageListIsActiveToday(ml))
					NextActiveIdx = 0;
				return NextActiveIdx;
			}
			else if (iCount == 0)
				// Não há lista.
				return NextActiveIdx;

			// Mais de 1 lista.
			int start;
			// A start beyond the last position wraps to 0.
			if (startIndex >= iCount)
				start = 0;
			else
				start = startIndex;

			int TestingIdx;
			for (int i = start; i < iCount; i++)
			{
				if (Settings.Instance.MsgListExibitionOrder == MsgListExibitionOrders.Ramdomly && App.Registration.RegisteredApp == true)
				{ // A instrução if é fundamental para voltar às listas sem F8 após seu registro.
					TestingIdx = RandomOrder.IndexOf(i);
				}
				else
				{
					TestingIdx = i;
				}
				ml = App.MainModel.MessageLists.GetItemAt(TestingIdx) as MessageList;
				if (!ml.InEdition && ml.Messages.Count > 0 && VerifyIfMessageListIsActiveToday(ml))
				{
					NextActiveIdx = i;
					break;
				}
				else
				{
					// When a scan from a non-zero start reaches the end, i is reset so the loop
					// resumes at 0, and iCount shrinks to start so only the earlier positions are
					// checked. With 5 lists and start 3, positions 3, 4, 0, 1 and 2 are checked,
					// then the scan stops.
					if (start > 0)
						if (i == iCount - 1)
						{
							i = -1; // Porque ele trabalha com i = 0
							iCount = start; // para só ir mais uma vez até o índice
							start = 0;
						}
				}
			}
			return NextActiveIdx;
		}

		/// <summary>
		/// A list is playable only if Active is set and the flag for today's local weekday is set;
		/// an inactive list returns false whatever its day flags.
		/// </summary>
		private bool VerifyIfMessageListIsActiveToday(MessageList m)
		{
			DayOfWeek dow = System.DateTime.Now.DayOfWeek;
			if (m.Active)
			{
				switch (dow)
				{
					case DayOfWeek.Sunday:
						return m.Sunday;
					case DayOfWeek.Monday:
						return m.Monday;
					case DayOfWeek.Tuesday:
						return m.Tuesday;
					case DayOfWeek.Wednesday:
						return m.Wednesday;
					case DayOfWeek.Thursday:
						return m.Thursday;
					case DayOfWeek.Friday:
						return m.Friday;
					case DayOfWeek.Saturday:
						return m.Saturday;
				}
			}
			else
			{ return false; }
			return true;
		}

		/// <summary>
		/// Applies a pending MsgInterval change before starting, stopping the timer first so the
		/// new interval covers this wait.
		/// </summary>
		private void StartMsgIntervalTimer()
		{
			if (NeedsUpdateMsgInterval)
			{
				CalcMsgIntervalTimeSpan();
				dtMsgInterval.Stop();
				dtMsgInterval.Interval = MsgIntervalTimeSpan;
			}
			dtMsgInterval.Start();
		}
		/// <summary>
		/// Splits the setting, in seconds, into whole seconds and milliseconds; 2.75 gives 2 s and
		/// 750 ms, and fractions below a millisecond are truncated. Clears the pending flag.
		/// </summary>
		private void CalcMsgIntervalTimeSpan()
		{
			int secs = 0, msecs = 0;
			float interval = Settings.Instance.MsgInterval;
			secs = (int)interval;
			msecs = (int)((interval - secs) * 1000f);
			MsgIntervalTimeSpan = new TimeSpan(0, 0, 0, secs, msecs);
			NeedsUpdateMsgInterval = false;
		}

		/// <summary>
		/// Works as a one-shot: each tick disables the timer, so the next wait begins only after
		/// the next message is shown; the check covers stops made while the timer was running.
		/// </summary>
		private void dtMsgInterval_Tick(object sender, EventArgs e)
		{
			try
			{
				dtMsgInterval.IsEnabled = false;
				if (!PlayingMessageList)  // É preciso verificar porque se o user clica em setings o timer está rodando e PlayingMessageList = false
					return;

				this.PlayLists();
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
				// Playback is stopped after a failure so the loop ends instead of trying again on
				// the next tick.
				StopPlayingLists();
			}
		}

		/// <summary>
		/// Handles only the first item of OldItems or NewItems. Removing the active list stops it
		/// and, unless the user stopped the show, picks another list. Removed lists lose the
		/// property handler, and added lists get it. In random order, an addition also extends
		/// RandomOrder.
		/// </summary>
		public void MessageListsCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				MessageList m;
				if (e.Action == NotifyCollectionChangedAction.Remove)
				{
					m = e.OldItems[0] as MessageList;
					if (m == this.ActiveMessageList)
					{
						if (ActiveMessageList.Playing)
							ActiveMessageList.StopPlaying();
						ActiveMessageList = null;
						if (!ExhibitionStoppedByUser)
							PlayLists();
					}
					try
					{
						m.PropertyChanged -= MessageList_PropertyChanged;
					}
					catch { }
				}
				else if (e.Action == NotifyCollectionChangedAction.Add)
				{
					if (Settings.Instance.MsgListExibitionOrder == MsgListExibitionOrders.Ramdomly)
						UpdateRandomOrder();

					m = e.NewItems[0] as MessageList;
					m.PropertyChanged += MessageList_PropertyChanged;
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Reacts to InEdition. When the active list enters edition during playback, the restart
		/// makes PlayLists drop it and choose another. When any list leaves edition, a running test
		/// is cancelled, which resumes the lists; if no test is running, the lists start unless the
		/// user stopped them.
		/// </summary>
		public void MessageList_PropertyChanged(object ml, PropertyChangedEventArgs args)
		{
			try
			{
				ExPropertyChangedEventArgs epc = args as ExPropertyChangedEventArgs;
				if (epc == null || epc.SourceProperty == false)
					return;

				MessageList m = ml as MessageList;
				string p = args.PropertyName;
				if (p == "InEdition")
				{
					if (m.InEdition == true && this.ActiveMessageList != null && m == this.ActiveMessageList)
					{
						if (PlayingMessageList)
						{
							StopPlayingLists();
							PlayLists();
						}
					}
					else if (!m.InEdition)
					{
						if (TestList != null)
							CancelTest();
						else if (!ExhibitionStoppedByUser)
							PlayLists();
					}
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Clearing Active or any weekday flag of the active list, even a day other than today,
		/// calls HandleActiveMessageListDesactivations; setting a flag has no effect here.
		/// </summary>
		public void ActiveMessageList_PropertyChanged(object ml, PropertyChangedEventArgs args)
		{
			ExPropertyChangedEventArgs epc = args as ExPropertyChangedEventArgs;
			if (epc == null || epc.SourceProperty == false)
				return;
			try
			{
				switch (args.PropertyName)
				{
					case "Active":
						if (!ActiveMessageList.Active)
							HandleActiveMessageListDesactivations();
						break;
					case "Sunday":
						if (!ActiveMessageList.Sunday)
							HandleActiveMessageListDesactivations();
						break;
					case "Monday":
						if (!ActiveMessageList.Monday)
							HandleActiveMessageListDesactivations();
						break;
					case "Tuesday":
						if (!ActiveMessageList.Tuesday)
							HandleActiveMessageListDesactivations();
						break;
					case "Wednesday":
						if (!ActiveMessageList.Wednesday)
							HandleActiveMessageListDesactivations();
						break;
					case "Thursday":
						if (!ActiveMessageList.Thursday)
							HandleActiveMessageListDesactivations();
						break;
					case "Friday":
						if (!ActiveMessageList.Friday)
							HandleActiveMessageListDesactivations();
						break;
					case "Saturday":
						if (!ActiveMessageList.Saturday)
							HandleActiveMessageListDesactivations();
						break;
				}
			}
			catch (Exception ex)
			{
				StopPlayingLists();
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Detaches the active list; if lists are playing, it also stops that list and lets
		/// PlayLists choose the next one.
		/// </summary>
		void HandleActiveMessageListDesactivations()
		{
			if (PlayingMessageList)
			{
				ActiveMessageList.StopPlaying();
				ActiveMessageList = null;
				PlayLists();
			}
			else
				ActiveMessageList = null;
		}

		/// <summary>
		/// Rebuilds ErrorsMessages from two databases. It first counts rows of the EC table on
		/// App.Connection, and a zero count sets ErrorsMessages to null so callers skip error mode.
		/// Otherwise, on App.ResConnection, it reads error counts per (IdL, IdR) pair and takes
		/// that many messages from each pair's table until 20 have been loaded. Groups of 8, 9 and
		/// 6 load 8, 9 and 3. The finally block closes whatever is still open.
		/// </summary>
		public void LoadErrorsMessages()
		{
			OleDbDataReader rd = null;
			try
			{
				// Created once, with Active set and EndOfMessages routed to EndOfMessagesHandler;
				// later reloads reuse it and clear its messages.
				if (ErrorsMessages == null)
				{
					ErrorsMessages = new MessageList();
					ErrorsMessages.Active = true;
					ErrorsMessages.EndOfMessages += EndOfMessagesHandler;
				}
				else
				{
					((ObservableCollection<Message>)ErrorsMessages.Messages.SourceCollection).Clear();
				}

				string sqlcmd = "Select Count(idii) As Contagem From EC";
				App.Connection.Open();
				rd = Util.GetDataReader(sqlcmd);
				rd.Read();
				int TotErroMsgs = rd.GetInt32(0);
				rd.Close();
				App.Connection.Close();
				// Stamped even when the count is zero, so PlayLists does not query again for 30
				// minutes.
				LastErrorsMessagesUpdate = DateTime.Now;

				if (TotErroMsgs == 0)
				{
					ErrorsMessages = null;
					return;
				}

				App.ResConnection.Open();

				#region Getting all messages with erros in 1 single select to the total reserved of 20 messages
				// Each row is one (IdL, IdR) pair with its count of error entries; the EC table of
				// the other database file is attached inline in the FROM clause.
				rd = Util.GetResDataReader(
					"Select ii.IdL, ii.IdR, Count(E.Idii) as Contagem From "
					+ "[;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].EC as E"
					+ " INNER JOIN ii ON E.Idii = ii.Id"
					+ " GROUP By ii.IdL, ii.IdR "
					+ "ORDER BY rnd(INT(NOW* ii.IdL )-NOW* ii.IdL)");
				int TotalMsgsLoad = 0;
				while (rd.Read())
				{
					// Once the 20-message quota is reached, the remaining groups are skipped.
					if (TotalMsgsLoad >= 20) // É o total reservado das mensagens com erro
						break;

					int IdLRegistros = rd.GetInt32(2);
					// The last group is trimmed to what is left of the quota; with 17 already
					// loaded and 6 in this group, only 3 are taken.
					if ((TotalMsgsLoad + IdLRegistros) > 20)
						IdLRegistros = 20 - TotalMsgsLoad;
					TotalMsgsLoad = TotalMsgsLoad + IdLRegistros;

					int IdR = rd.GetInt32(1);
					// Each pair has its own table, named from the two ids read in this row.
					string TblName = "vv" + rd.GetInt32(0).ToString() + "_" + IdR.ToString();

					OleDbDataReader rdMsgs = Util.GetResDataReader(
						"SELECT Top " + IdLRegistros.ToString() + " v.vv, v.vv2 FROM [" + TblName + "] as v "
						+ "Inner Join [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].EC On (v.Id = EC.Idvv) "
						+ "ORDER BY rnd(INT(NOW * v.Id )-NOW * v.Id)");

					// LoadErrorsMessagesFromReader closes rdMsgs, whether or not reading succeeds.
					LoadErrorsMessagesFromReader(rdMsgs);
				}
				rd.Close();
				#endregion
				App.ResConnection.Close();
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
			finally
			{
				if (rd != null && !rd.IsClosed)
					rd.Close();
				if (App.Connection.State == System.Data.ConnectionState.Open)
					App.Connection.Close();
				if (App.ResConnection.State == System.Data.ConnectionState.Open)
					App.ResConnection.Close();
			}
		}

		/// <summary>
		/// Turns each row into a CompositeMessage, taking the first column as text and passing the
		/// second, a long binary value, through Util.DecryptUTF8Bytes; the reader is closed on both
		/// success and error.
		/// </summary>
		private void LoadErrorsMessagesFromReader(OleDbDataReader rd)
		{
			try
			{
				while (rd.Read())
				{
					CompositeMessage cm = new CompositeMessage();
					cm.TextMessage1 = rd.GetString(0);
					cm.TextMessage2 = Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(rd, 1));

					((ObservableCollection<Message>)ErrorsMessages.Messages.SourceCollection).Add(cm);
				}
				rd.Close();
			}
			catch (Exception ex)
			{
				if (rd != null && !rd.IsClosed)
					rd.Close();
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Invoke marshals the screen saver notification onto the UI dispatcher and blocks until it
		/// has been handled, because the handler changes the main window and the timers.
		/// </summary>
		private void ScreenSaverActivated(object sender, ScreenSaverActivatedEventArgs args)
		{
			Application.Current.Dispatcher.Invoke(new Action<object>(delegate(object o)
			{
				ProcessScreenSaverActivated(args.activated);
			}), new object[] { 0 });
		}

		/// <summary>
		/// Activation hides the main window and, when configured, stops playback as a screen saver
		/// stop. Deactivation resumes only a screen saver stop, never a user stop. If a user
		/// password exists it must be entered correctly first. A wrong entry leaves playback
		/// stopped and offers the recovery question when one is set.
		/// </summary>
		private void ProcessScreenSaverActivated(bool activated)
		{
			if (activated)
			{
				App.MainWindow.Visibility = Visibility.Collapsed;
				if (Settings.Instance.StopOnScreenSaver == true)
				{
					StoppedByScreenSaver = true;
					StopPlayingLists();
				}
			}
			else
			{
				if (this.ExhibitionStoppedByUser == true)
					return;
				if (StoppedByScreenSaver == false)
					return;

				if (App.UserPassword != null)
				{
					if (App.MainModel.AskForProtectionPassword() == App.UserPassword.Password)
					{
						if (ExhibitionStoppedByUser == false)
						{
							StoppedByScreenSaver = false;
							PlayLists();
						}
					}
					else
					{ // Senha incorreta
						if (App.UserPassword.PasswordRecoveryQuestion.Trim().Length > 0)
						{
							Util.MessageBox(
								"Senha informada incorreta. Caso a tenha esquecido, responda à pergunta a seguir para recuperá-la e tente novamente.",
								"Lorsavan ValdeRix 4.0",
								MessageBoxButton.OK,
								MessageBoxImage.Asterisk,
								MessageBoxResult.Cancel);
							App.MainModel.AskPasswordRecoveryQuestion();
						}
						else
						{
							Util.MessageBox(
								"Senha informada incorreta.",
								"Lorsavan ValdeRix 4.0",
								MessageBoxButton.OK,
								MessageBoxImage.Asterisk,
								MessageBoxResult.Cancel);

						}
						return;
					}
				}
				else
				{
					StoppedByScreenSaver = false;
					PlayLists();
				}
			}
		}

		#endregion
	}
}
