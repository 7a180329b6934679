/*
 * Drives the main window of a message-display program: it builds the RelayCommands the view binds
 * to and runs each handler inside a try/catch that reports failures through
 * Util.ShowEventHandlerError. The message lists live in a lazily built ListCollectionView sorted
 * by Ordinal. That view is loaded from the shared App.Connection OleDb connection and rebuilt on
 * the next read whenever it is set back to null. Handlers that change data usually pause
 * MessageListsExhibitor playback first and restart it afterwards, and code that queries
 * App.Connection directly opens it and closes it again in a finally block. Author files are
 * written by copying a template database and inserting lists and serialized messages in one
 * transaction, and read back by merging their lists into the user database inside another.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using ValdeRix.Views;
using System.Diagnostics;
using ValdeRix.Commands;
using System.Windows.Input;
using System.ComponentModel;
using ValdeRix.Interactions;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Reflection;
using System.Data.OleDb;
using System.Linq;

namespace ValdeRix.ViewModels
{
	/// <summary>
	/// View model behind the main window: commands bound by the view, the sorted collection of
	/// message lists, and the coordination with the playback object held in MessageListsExhibitor.
	/// </summary>
	public class MainViewModel : ViewModelBase
	{
		#region Declarations

		private RelayCommand commandBrinde;
		private RelayCommand commandWhyMaintenance;
		private RelayCommand commandRapidReading;
		private RelayCommand commandAboutRapidReading;
		private RelayCommand commandNovidades;
		private RelayCommand commandCompactSystemDB;
		private RelayCommand commandCompactUserDB;
		private RelayCommand commandImportTextMessages;
		private RelayCommand commandImportOldMessages;
		private RelayCommand commandSaveMessageLists;
		private RelayCommand commandClearErrors;
		private RelayCommand commandClearErrorsInExercises;
		/// <summary>
		/// Playback object that shows the message lists; it is assigned from outside through the
		/// MessageListsExhibitor property and is used by most handlers that stop and resume
		/// playback.
		/// </summary>
		private MessageListsExhibitor m_MessageListsExhibitor;
		private RelayCommand commandPasswordRecoveryQuestion;
		/// <summary>
		/// Interaction request raised to ask the view to show the main tab control or hide the main
		/// window; created in the constructor.
		/// </summary>
		private GenericInteractionRequestObj m_MessageListsNotification;
		/// <summary>
		/// NonSerialized excludes the marked fields from binary serialization of this object; only
		/// some of the command fields carry it.
		/// </summary>
		[NonSerialized]
		private RelayCommand commandRegistration;
		[NonSerialized]
		private RelayCommand commandRestore;
		[NonSerialized]
		private RelayCommand commandBackup;
		[NonSerialized]
		private RelayCommand commandSaveAsAuthor;
		[NonSerialized]
		private RelayCommand commandImportAuthorData;
		[NonSerialized]
		private RelayCommand commandPassword;
		private RelayCommand commandMessageLists;
		private RelayCommand commandStock;
		/// <summary>
		/// Backing field for MessageLists: null until the first read of the property, and set back
		/// to null by restore and import so the next read reloads everything from the database.
		/// </summary>
		private ListCollectionView messageLists;
		[NonSerialized]
		private RelayCommand commandMoveToUpper;
		[NonSerialized]
		private RelayCommand commandMoveToLower;
		private RelayCommand commandStartStop;
		private RelayCommand commandNewMsgList;
		private RelayCommand commandEditMsgList;
		private RelayCommand commandDelMsgList;
		private RelayCommand commandClose;
		private RelayCommand commandExit;
		private RelayCommand commandCrossWordId;
		private RelayCommand commandCrossWordThemas;
		private RelayCommand commandTestsId;
		private RelayCommand commandTestsThemas;
		private RelayCommand commandHelp;
		private RelayCommand commandHelpAbout;
		private RelayCommand commandUsers;
		private RelayCommand commandVideosIniciando;
		private RelayCommand commandRegistrationAdvantages;
		private RelayCommand commandVideosNovasProgs;
		private RelayCommand commandVideosIdiomas;
		private RelayCommand commandEditCategories;
		private RelayCommand commandApplyTheme;
		private RelayCommand commandRemovePassword;
		#endregion //Declarations

		#region Constructor
		/// <summary>
		/// Class constructor
		/// </summary>
		public MainViewModel()
		{
			// Any exception while building the commands is passed to Util.ThrowProcError together
			// with the constructor's method information.
			try
			{
				// Monitoring starts as soon as the view model exists; CommandExit_Executed stops
				// it before the application shuts down.
				ScreenSaverMonitor.StartMonitoring();
				//Create commands

				commandBrinde = new RelayCommand(CommandBrinde_Executed, CanExecute_CommandBrinde);
				commandSaveMessageLists = new RelayCommand(CommandSaveMessageLists_Executed, CanExecute_CommandSaveMessageLists);
				commandRegistrationAdvantages = new RelayCommand(CommandRegistrationAdvantages_Executed, CanExecute_CommandRegistrationAdvantages);
				commandEditCategories = new RelayCommand(CommandEditCategories_Executed, CanExecute_CommandEditCategories);
				commandMoveToLower = new RelayCommand(CommandMoveToLower_Executed, CanExecute_CommandMoveToLower);
				commandMoveToUpper = new RelayCommand(CommandMoveToUpper_Executed, CanExecute_CommandMoveToUpper);
				commandClose = new RelayCommand(CommandClose_Executed);
				commandStartStop = new RelayCommand(CommandStartStop_Executed);
				commandNewMsgList = new RelayCommand(CommandNewMsgList_Executed);
				commandEditMsgList = new RelayCommand(CommandEditMsgList_Executed);
				commandDelMsgList = new RelayCommand(CommandDelMsgList_Executed);
				commandExit = new RelayCommand(CommandExit_Executed);
				commandHelp = new RelayCommand(CommandHelp_Executed);
				commandHelpAbout = new RelayCommand(CommandHelpAbout_Executed);
				commandCrossWordId = new RelayCommand(CommandCrossWordId_Executed);
				commandCrossWordThemas = new RelayCommand(CommandCrossWordThemas_Executed);
				commandTestsId = new RelayCommand(CommandTestsId_Executed);
				commandTestsThemas = new RelayCommand(CommandTestsThemas_Executed);
				commandUsers = new RelayCommand(CommandUsers_Executed);
				commandVideosIniciando = new RelayCommand(CommandVideosIniciando_Executed);
				commandVideosNovasProgs = new RelayCommand(CommandVideosNovasProgs_Executed);
				commandVideosIdiomas = new RelayCommand(CommandVideosIdiomas_Executed);
				commandStock = new RelayCommand(CommandStock_Executed, CanExecute_CommandStock);
				commandMessageLists = new RelayCommand(CommandMessageLists_Executed, CanExecute_CommandMessageLists);
				commandPassword = new RelayCommand(CommandPassword_Executed, CanExecute_CommandPassword);
				commandBackup = new RelayCommand(CommandBackup_Executed, CanExecute_CommandBackup);
				commandRestore = new RelayCommand(CommandRestore_Executed, CanExecute_CommandRestore);
				commandSaveAsAuthor = new RelayCommand(CommandSaveAsAuthor_Executed, CanExecute_CommandSaveAsAuthor);
				commandImportAuthorData = new RelayCommand(CommandImportAuthorData_Executed, CanExecute_CommandImportAuthorData);
				commandRegistration = new RelayCommand(CommandRegistration_Executed, CanExecute_CommandRegistration);
				commandClearErrors = new RelayCommand(CommandClearErrors_Executed, CanExecute_CommandClearErrors);
				commandClearErrorsInExercises = new RelayCommand(CommandClearErrorsInExercises_Executed);
				commandPasswordRecoveryQuestion = new RelayCommand(commandPasswordRecoveryQuestion_Executed, CanExecute_commandPasswordRecoveryQuestion);
				commandRemovePassword = new RelayCommand(CommandRemovePassword_Executed, CanExecute_CommandRemovePassword);
				commandApplyTheme = new RelayCommand(CommandApplyTheme_Executed, CanExecute_CommandApplyTheme);
				commandNovidades = new RelayCommand(CommandNovidades_Executed, CanExecute_CommandNovidades);
				commandImportOldMessages = new RelayCommand(CommandImportOldMessages_Executed, CanExecute_CommandommandImportOldMessages);
				commandImportTextMessages = new RelayCommand(CommandImportTextMessages_Executed, CanExecute_CommandImportTextMessages);
				commandCompactUserDB = new RelayCommand(CommandCompactUserDB_Executed, CanExecute_CommandCompactUserDB);
				commandCompactSystemDB = new RelayCommand(CommandCompactSystemDB_Executed, CanExecute_CommandCompactSystemDB);
				commandRapidReading = new RelayCommand(CommandRapidReading_Executed, CanExecute_CommandRapidReading);
				commandAboutRapidReading = new RelayCommand(CommandAboutRapidReading_Executed, CanExecute_CommandAboutRapidReading);
				commandWhyMaintenance = new RelayCommand(CommandWhyMaintenance_Executed, CanExecute_CommandWhyMaintenance);
				// Created after every command; if an earlier constructor step throws, this line is
				// skipped and the field stays null.
				m_MessageListsNotification = new GenericInteractionRequestObj();
			}
			catch (Exception exc)
			{
				Util.ThrowProcError(exc, MethodBase.GetCurrentMethod());
			}

		}
		#endregion //Constructor

		#region Properties

		/// <summary>
		/// Set to true only while CommandImportAuthorData_Executed runs an import, and cleared
		/// again in its finally block whether the import succeeds or fails.
		/// </summary>
		public bool ImportingData { get; set; }

		public RelayCommand CommandBrinde { get { return commandBrinde; } }

		public RelayCommand CommandWhyMaintenance { get { return commandWhyMaintenance; } }

		public RelayCommand CommandRapidReading
		{
			get { return commandRapidReading; }
		}


		public RelayCommand CommandAboutRapidReading
		{
			get { return commandAboutRapidReading; }
		}

		public RelayCommand CommandNovidades { get { return commandNovidades; } }


		public RelayCommand CommandCompactSystemDB
		{
			get { return commandCompactSystemDB; }
		}

		/// <summary>
		/// Compacts the stock database file: cancels a message being shown in test mode, stops list
		/// playback if it was running, compacts, then resumes playback only when it had been
		/// running before.
		/// </summary>
		void CommandCompactSystemDB_Executed(object args)
		{
			try
			{
				// A test-mode message is cancelled outright and is not restarted after compaction.
				if (MessageListsExhibitor.PlayingMessageInTest)
				{
					MessageListsExhibitor.CancelTest();
				}
				// Remembers whether lists were playing so only that case is resumed; lists the
				// user had already stopped stay stopped.
				bool FoiPausado = MessageListsExhibitor.PlayingMessageList;
				if (FoiPausado)
				{
					MessageListsExhibitor.StopPlayingLists(false);
				}
				// Compacts App.DBResFileName, the file the success message calls the stock data;
				// if this throws, the catch reports it and the lists are left stopped.
				Util.CompactAccessDatabase(App.DBResFileName, "<res-db-password>");
				Util.MessageBox("Arquivo de dados do estoque foi compactado com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.Cancel, MessageBoxOptions.None);
				if (FoiPausado)
				{
					MessageListsExhibitor.PlayLists();
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandCompactSystemDB(object args) { return true; }


		public RelayCommand CommandCompactUserDB
		{
			get { return commandCompactUserDB; }
		}

		/// <summary>
		/// Same pause, compact and resume sequence as CommandCompactSystemDB_Executed, applied to
		/// the user database App.DBFileName.
		/// </summary>
		void CommandCompactUserDB_Executed(object args)
		{
			try
			{
				if (MessageListsExhibitor.PlayingMessageInTest)
				{
					MessageListsExhibitor.CancelTest();
				}
				bool FoiPausado = MessageListsExhibitor.PlayingMessageList;
				if (FoiPausado)
				{
					MessageListsExhibitor.StopPlayingLists(false);
				}
				// The user database file is compacted while playback is stopped, so the exhibitor
				// is not reading it during the operation.
				Util.CompactAccessDatabase(App.DBFileName, "<user-db-password>");
				Util.MessageBox("Arquivo de dados do usuário foi compactado com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.Cancel, MessageBoxOptions.None);
				if (FoiPausado)
				{
					MessageListsExhibitor.PlayLists();
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandCompactUserDB(object args) { return true; }


		public RelayCommand CommandImportTextMessages
		{
			get { return commandImportTextMessages; }
		}

		public RelayCommand CommandImportOldMessages
		{
			get { return commandImportOldMessages; }
		}
		public RelayCommand CommandSaveMessageLists { get { return commandSaveMessageLists; } }

		public RelayCommand CommandClearErrors
		{
			get { return commandClearErrors; }
		}

		/// <summary>
		/// Setter only stores a different instance and raises no change notification, so bindings
		/// to this property do not see a replacement.
		/// </summary>
		public MessageListsExhibitor MessageListsExhibitor
		{
			get { return m_MessageListsExhibitor; }
			set
			{
				if (m_MessageListsExhibitor != value)
				{
					m_MessageListsExhibitor = value;
				}
			}
		}

		public RelayCommand CommandPasswordRecoveryQuestion
		{
			get { return commandPasswordRecoveryQuestion; }
		}

		/// <summary>
		/// Raises PropertyChanged so the view rebinds its interaction trigger when the request
		/// object is replaced.
		/// </summary>
		public GenericInteractionRequestObj MessageListsNotification
		{
			get { return m_MessageListsNotification; }
			set
			{
				if (m_MessageListsNotification != value)
				{
					m_MessageListsNotification = value;
					OnPropertyChanged("MessageListsNotification");
				}
			}
		}

		public RelayCommand CommandRegistration
		{
			get { return commandRegistration; }
		}

		public RelayCommand CommandRestore
		{
			get { return commandRestore; }
		}

		public RelayCommand CommandBackup
		{
			get { return commandBackup; }
		}

		public RelayCommand CommandSaveAsAuthor
		{
			get { return commandSaveAsAuthor; }
		}

		public RelayCommand CommandImportAuthorData
		{
			get { return commandImportAuthorData; }
		}

		public RelayCommand CommandPassword
		{
			get { return commandPassword; }
		}

		public RelayCommand CommandMessageLists
		{
			get { return commandMessageLists; }
		}

		public RelayCommand CommandStock
		{
			get { return commandStock; }
		}

		/// <summary>
		/// Lazy accessor: the first read calls LoadMessageLists, which assigns through the setter
		/// below, so the field is non-null before the load loop reads this property again. Setting
		/// null, as restore and import do, makes the next read reload from the database.
		/// </summary>
		public ListCollectionView MessageLists
		{
			get
			{
				if (messageLists == null)
				{
					LoadMessageLists();
				}
				return messageLists;
			}
			set
			{
				// The comparison avoids raising PropertyChanged when the same view is assigned
				// again.
				if (value != messageLists)
				{
					messageLists = value;
					OnPropertyChanged("MessageLists");
				}
			}
		}


		public RelayCommand CommandMoveToUpper
		{
			get { return commandMoveToUpper; }
		}

		public RelayCommand CommandMoveToLower
		{
			get { return commandMoveToLower; }
		}

		public RelayCommand CommandStartStop
		{
			get { return commandStartStop; }
		}

		public RelayCommand CommandNewMsgList { get { return commandNewMsgList; } }
		public RelayCommand CommandEditMsgList { get { return commandEditMsgList; } }
		public RelayCommand CommandDelMsgList { get { return commandDelMsgList; } }
		public RelayCommand CommandClose { get { return commandClose; } }
		public RelayCommand CommandExit { get { return commandExit; } }

		public RelayCommand CommandCrossWordId
		{
			get { return commandCrossWordId; }
		}
		public RelayCommand CommandCrossWordThemas { get { return commandCrossWordThemas; } }

		public RelayCommand CommandTestsId
		{
			get { return commandTestsId; }
		}
		public RelayCommand CommandTestsThemas { get { return commandTestsThemas; } }
		public RelayCommand CommandHelp { get { return commandHelp; } }
		public RelayCommand CommandHelpAbout { get { return commandHelpAbout; } }
		public RelayCommand CommandUsers { get { return commandUsers; } }
		public RelayCommand CommandVideosIniciando { get { return commandVideosIniciando; } }

		public RelayCommand CommandRegistrationAdvantages { get { return commandRegistrationAdvantages; } }
		public RelayCommand CommandVideosNovasProgs { get { return commandVideosNovasProgs; } }
		public RelayCommand CommandVideosIdiomas { get { return commandVideosIdiomas; } }

		public RelayCommand CommandEditCategories
		{
			get { return commandEditCategories; }
		}

		#endregion //Properties

		#region RelayCommands

		/// <summary>
		/// Shows the ads window modally; execution continues only after it closes.
		/// </summary>
		void CommandBrinde_Executed(object args)
		{
			try
			{
				AdsVw oW = new AdsVw();
				oW.ShowDialog();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		bool CanExecute_CommandBrinde(object args) { return true; }

		/// <summary>
		/// Saves every list in the view's sorted order with Save(true, false) while the hourglass
		/// cursor is shown. If one save throws, the remaining lists are not saved and the success
		/// message is not shown.
		/// </summary>
		void CommandSaveMessageLists_Executed(object args)
		{
			try
			{
				// Disposing the hourglass at the end of the using block ends the busy cursor even
				// when a save throws.
				using (WpfHourGlass hg = new WpfHourGlass())
				{
					foreach (MessageList ml in MessageLists)
					{
						ml.Save(true, false);
					}
				}
				Util.MessageBox("As alterações nas listas de mensagens foram salvas com sucesso.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandSaveMessageLists(object args) { return true; }

		/// <summary>
		/// Process.Start with a path opens the manual file through the shell with its associated
		/// program; a missing file or program ends in the catch below.
		/// </summary>
		void CommandAboutRapidReading_Executed(object args)
		{
			try
			{
				Process.Start(App.PathManualRapidReading);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandAboutRapidReading(object args) { return true; }

		/// <summary>
		/// Creates a new message list from a text file where each line is one message, asks for its
		/// title, saves it and places it at the top of the list view.
		/// </summary>
		void CommandImportTextMessages_Executed(object args)
		{
			try
			{
				// The user is told the expected format before the file dialog opens; nothing
				// checks the file's content against it.
				Util.MessageBox("Os arquivos a serem importados devem conter uma mensagem em cada linha e ter sido salvos com a extensão '.txt' no subformato 'UTF8'.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
				Microsoft.Win32.OpenFileDialog oOpenFileDlg = new Microsoft.Win32.OpenFileDialog();
				oOpenFileDlg.Title = App.AppTitle + " - Informe o arquivo a ser importado.";
				oOpenFileDlg.CheckFileExists = true;
				oOpenFileDlg.Filter = "Arquivos de texto(*.txt)|*.txt";
				oOpenFileDlg.FilterIndex = 1;
				bool? oResult = oOpenFileDlg.ShowDialog();
				if (oResult == true)
				{
					// Every line becomes a message, blank lines included; an empty file produces a
					// list with no messages.
					string[] mensagens = File.ReadAllLines(oOpenFileDlg.FileName);
					// The title is asked for only after the file has been read; cancelling or
					// giving a blank title leaves nothing created.
					InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, "Entre com um título para a programação que conterá as mensagens de texto.", "", "");
					if (oInputB.Result == InteractionMsgboxButton.Cancel)
					{
						return;
					}
					if (oInputB.Response.Trim() == "")
					{
						Util.MessageBox("Nenhum título foi informado para a programação a ser criada.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						return;
					}
					// Parent links the list back to this view model, as LoadMessageLists does for
					// lists read from the database.
					MessageList mlNova = new MessageList();
					mlNova.Title = oInputB.Response.Trim();
					mlNova.Parent = this;

					for (int i = 0; i < mensagens.Length; i++)
					{
						Text mmNova = new Text();
						mmNova.MessageText = mensagens[i];
						mmNova.Parent = mlNova;
						// The ordinal is the count before adding, so messages are numbered 0, 1, 2
						// and so on in file order.
						mmNova.Ordinal = mlNova.Messages.Count;
						mlNova.AddMessage(mmNova, false, false);
					}
					// The list is saved before it is added to the collection, so it is not shown
					// if saving throws.
					mlNova.Save(false, true);
					// Ordinal 0 plus the shift below puts the new list first in the view sorted by
					// Ordinal; for example existing ordinals 0, 1, 2 become 1, 2, 3 and the new
					// list takes 0.
					mlNova.Ordinal = 0;
					((ObservableCollection<MessageList>)MessageLists.SourceCollection).Add(mlNova);
					// Iterates through the field, which the MessageLists read just above has
					// loaded if it was still null.
					foreach (MessageList m in messageLists)
					{
						if (m != mlNova)
						{
							m.Ordinal += 1;
						}
					}
					Util.MessageBox("Dados importados com sucesso. A programação criada está no topo da lista de programações.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandImportTextMessages(object args) { return true; }

		/// <summary>
		/// Imports messages from a serialized message file of the older format: the file's bytes
		/// are deserialized into a CMessages collection and each entry's Text becomes a Text
		/// message in a new list placed at the top.
		/// </summary>
		void CommandImportOldMessages_Executed(object args)
		{
			try
			{
				Microsoft.Win32.OpenFileDialog oOpenFileDlg = new Microsoft.Win32.OpenFileDialog();
				oOpenFileDlg.Title = App.AppTitle + " - Informe o arquivo a ser importado.";
				oOpenFileDlg.CheckFileExists = true;
				oOpenFileDlg.Filter = "Arquivos de mensagens de texto(*.Sti)|*.sti";
				oOpenFileDlg.FilterIndex = 1;
				bool? oResult = oOpenFileDlg.ShowDialog();
				if (oResult == true)
				{
					WraperDeCom.CMessages mensagens = null;
					// The whole file is read into memory before deserialization.
					byte[] bytes = Util.GetFileBytes(oOpenFileDlg.FileName);
					try
					{
						// If deserialization throws, the assignment never happens, so mensagens is
						// still null in the catch and the import always ends with the explanatory
						// LocalHandledException.
						mensagens = Util.DesserializeObject<WraperDeCom.CMessages>(bytes);
					}
					catch
					{
						if (mensagens == null)
						{
							// Thrown to the outer catch, which reports it; no list has been
							// created at this point.
							throw new LocalHandledException("Erro na importação. O arquivo parece não ter sido gerado pela versão 3.2.3 do ValdeRix para Window 7.");
						}
					}
					// Same title prompt and blank-title handling as
					// CommandImportTextMessages_Executed.
					InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, "Entre com um título para a programação que conterá as mensagens de texto.", "", "");
					if (oInputB.Result == InteractionMsgboxButton.Cancel)
					{
						return;
					}
					if (oInputB.Response.Trim() == "")
					{
						Util.MessageBox("Nenhum título foi informado para a programação a ser criada.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						return;
					}
					MessageList mlNova = new MessageList();
					mlNova.Title = oInputB.Response.Trim();
					mlNova.Parent = this;

					// Each imported entry keeps its place in the source collection through the
					// running ordinal 0, 1, 2 and so on.
					foreach (WraperDeCom.CMessage mensagem in mensagens)
					{
						Text ml = new Text();
						ml.MessageText = mensagem.Text;
						ml.Parent = mlNova;
						ml.Ordinal = mlNova.Messages.Count;
						mlNova.AddMessage(ml, false, false);
					}
					// Saved before being inserted, then moved to the top by ordinal 0 and the
					// shift of the other lists below.
					mlNova.Save(false, true);
					mlNova.Ordinal = 0;
					((ObservableCollection<MessageList>)MessageLists.SourceCollection).Add(mlNova);
					// Every other list moves down by one ordinal to make room for the new list at
					// position 0.
					foreach (MessageList m in messageLists)
					{
						if (m != mlNova)
						{
							m.Ordinal += 1;
						}
					}
					Util.MessageBox("Dados importados com sucesso. A programação criada está no topo da lista de programações.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandommandImportOldMessages(object args) { return true; }

		/// <summary>
		/// Opens the category editor without blocking, bound to a fresh CategoryList.
		/// </summary>
		void CommandEditCategories_Executed(object args)
		{
			try
			{
				CategoryEditVw categoryEditVw = new CategoryEditVw();
				categoryEditVw.DataContext = new CategoryList();
				categoryEditVw.Show();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandEditCategories(object args) { return true; }

		/// <summary>
		/// Deletes the recorded errors of one exercise type. When a protection password exists it
		/// must be typed first. args selects the table: Crosswords clears EC and
		/// CompleteTheSentences clears ET, and any other ErrorType value does nothing.
		/// </summary>
		void CommandClearErrors_Executed(object args)
		{
			string sQry;
			OleDbDataReader oRS = null;

			try
			{
				// Password gate shared with other handlers: a cancelled or blank entry returns
				// silently, a wrong one shows a message and returns.
				if (App.UserPassword != null)
				{
					string pwd = App.MainModel.AskForProtectionPassword();
					if (pwd.Trim().Length == 0)
						return;
					if (pwd != App.UserPassword.Password)
					{
						Util.MessageBox("Senha informada incorreta.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						return;
					}
				}
				// Unboxing cast: args must be a boxed ErrorType; any other value, or null, throws
				// here and the outer catch reports it.
				ErrorType errorType = (ErrorType)args;
				if (errorType == ErrorType.Crosswords)
				{
					// Declining the confirmation returns before the connection is opened.
					if (Util.ShowMsgBox(this.GenericInteractionNotification, "Deseja eliminar todas as informações sobre erros cometidos nas palavras cruzadas?", App.AppTitle, InteractionMsgboxButton.YesNo, MessageBoxImage.Question, InteractionMsgboxButton.No, ModalityType.Global) == InteractionMsgboxButton.No)
					{
						return;
					}

					// Jet SQL accepts the asterisk in DELETE; every row of EC is removed.
					sQry = "Delete * From EC";
					App.Connection.Open();
					try
					{
						OleDbCommand oCommand = new OleDbCommand(sQry, App.Connection);
						oCommand.CommandType = CommandType.Text;
						int nRowsAffected = oCommand.ExecuteNonQuery();
						// Zero affected rows means either the table was already empty or nothing
						// could be deleted; the follow-up SELECT tells them apart, and only a
						// table that still has rows counts as an error.
						if (nRowsAffected == 0)
						{
							sQry = "Select * from EC";
							oCommand.CommandText = sQry;
							oRS = oCommand.ExecuteReader();
							if (oRS.Read())
							{
								oRS.Close();
								throw new LocalHandledException("Erro na remoção das informações sobre erros nas cruzadas.");
							}
							oRS.Close();
						}
						// The connection is closed before the message box so the database is not
						// held open while the user reads it.
						App.Connection.Close();
						Util.MessageBox("Informações sobre erros nas cruzadas removidas com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						// Playback is stopped and ErrorsMessages cleared so the exhibitor rebuilds
						// its error-based messages; it restarts only if the user had not stopped
						// the exhibition.
						this.MessageListsExhibitor.StopPlayingLists(false);
						this.MessageListsExhibitor.ErrorsMessages = null;
						if (!this.MessageListsExhibitor.ExhibitionStoppedByUser)
						{
							this.MessageListsExhibitor.PlayLists();
						}
					}
					catch (Exception exc)
					{
						// Errors after the connection was opened are reported here, and the
						// finally block below still closes the reader and connection.
						Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
					}
					finally
					{
						// Covers the early exits: the reader from the SELECT and the shared
						// App.Connection are closed on every path.
						if (oRS != null && !oRS.IsClosed)
						{
							oRS.Close();
						}
						if (App.Connection.State == ConnectionState.Open)
						{
							App.Connection.Close();
						}
					}
					return;
				}
				// Mirror of the crossword branch, working on table ET.
				if (errorType == ErrorType.CompleteTheSentences)
				{
					if (Util.ShowMsgBox(this.GenericInteractionNotification, "Deseja eliminar todas as informações sobre erros cometidos nos testes de completar frases?", App.AppTitle, InteractionMsgboxButton.YesNo, MessageBoxImage.Question, InteractionMsgboxButton.No, ModalityType.Global) == InteractionMsgboxButton.No)
					{
						return;
					}

					// Every row of ET is removed.
					sQry = "Delete * From ET";
					App.Connection.Open();
					try
					{
						OleDbCommand oCommand = new OleDbCommand(sQry, App.Connection);
						oCommand.CommandType = CommandType.Text;
						int nRowsAffected = oCommand.ExecuteNonQuery();
						// Same zero-rows check as the crossword branch: only rows left in ET count
						// as a failure.
						if (nRowsAffected == 0)
						{
							sQry = "Select * from ET";
							oCommand.CommandText = sQry;
							oRS = oCommand.ExecuteReader();
							if (oRS.Read())
							{
								oRS.Close();
								throw new LocalHandledException("Erro na remoção das informações sobre erros nos testes de completar frases.");
							}
							oRS.Close();
						}
						App.Connection.Close();
						Util.MessageBox("Informações sobre erros nos testes de completar frases removidas com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						// Same stop, clear and conditional restart sequence as the crossword
						// branch.
						this.MessageListsExhibitor.StopPlayingLists(false);
						this.MessageListsExhibitor.ErrorsMessages = null;
						if (!this.MessageListsExhibitor.ExhibitionStoppedByUser)
						{
							this.MessageListsExhibitor.PlayLists();
						}
					}
					catch (Exception exc)
					{
						Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
					}
					finally
					{
						if (oRS != null && !oRS.IsClosed)
						{
							oRS.Close();
						}
						if (App.Connection.State == ConnectionState.Open)
						{
							App.Connection.Close();
						}
					}
					return;
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandClearErrors(object args) { return true; }
		public RelayCommand CommandClearErrorsInExercises
		{
			get { return commandClearErrorsInExercises; }
		}

		/// <summary>
		/// Clears exercise errors through a dialog instead of direct SQL: after the same password
		/// gate, it raises a global dialog request carrying a ClearErrorsInExercises object built
		/// from the ErrorType in args.
		/// </summary>
		void CommandClearErrorsInExercises_Executed(object args)
		{
			try
			{
				if (App.UserPassword != null)
				{
					string pwd = App.MainModel.AskForProtectionPassword();
					if (pwd.Trim().Length == 0)
						return;
					if (pwd != App.UserPassword.Password)
					{
						Util.MessageBox("Senha informada incorreta.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						return;
					}
				}
				// The ErrorType cast has the same requirement as in CommandClearErrors_Executed:
				// args must be a boxed ErrorType.
				GenericInteractionNotification.Raise(new GenericInteractionRequestEventArgs(new ClearErrorsInExercises((ErrorType)args), ModalityType.Global, "", InteractionRequestType.Dialog));
				// The review messages are read again, so the cleared words stop being shown.
				this.MessageListsExhibitor.StopPlayingLists(false);
				// Cleared after the dialog request regardless of what the user chose in it.
				this.MessageListsExhibitor.ErrorsMessages = null;
				if (!this.MessageListsExhibitor.ExhibitionStoppedByUser)
				{
					this.MessageListsExhibitor.PlayLists();
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		public RelayCommand CommandApplyTheme
		{
			get { return commandApplyTheme; }
		}

		/// <summary>
		/// Asks for a customer name, generates a registration data file for it and then builds the
		/// matching e-mail text on the clipboard.
		/// </summary>
		void CommandNovidades_Executed(object args)
		{
			try
			{
				InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, "Informe o nome do cliente:", "", "");
				// Only a non-blank name continues; the name is passed on untrimmed.
				if (oInputB != null)
				{
					if (oInputB.Response.Trim().Length > 0)
					{
						RegData.GenerateRegdataFile(oInputB.Response);
						GenerateRegistrationEmail(oInputB.Response);
					}
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Builds a fixed Portuguese e-mail about installing the license file and puts it on the
		/// clipboard, with a salutation shaped by a one-letter answer.
		/// </summary>
		void GenerateRegistrationEmail(string Usuario)
		{
			try
			{
				string sexo = "";

				InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, "Informe \"a\" para mulher, \"o\" para homem:", "", "");
				if (oInputB != null)
				{
					if (oInputB.Response.Trim().Length > 0)
					{
						// The answer is lower-cased, so "O" behaves like "o".
						sexo = oInputB.Response.ToLower();
					}
					else
					{
						// A blank answer ends here; the catch below reports it and the clipboard
						// is left unchanged.
						throw new LocalHandledException("Tratamento não informado.");
					}
				}
				// The letter is spliced into the salutation: "o" gives "Prezado Sr." and "a" gives
				// "Prezada Sra."; any answer other than "o" gets the "a" suffix after "Sr".
				// Clipboard.SetText replaces whatever the clipboard held.
				Clipboard.SetText("Prezad" + sexo + " Sr" + (sexo == "o" ? "" : "a") + ". " + Usuario + "," + Environment.NewLine + Environment.NewLine +
						"estou lhe enviando em anexo o arquivo contendo a licença do ValdeRix 4.0. Baixe este arquivo para uma pasta no seu micro, entre no ValdeRix 4.0 e clique no menu \"Registro \\ Introduzir informações de registro\". Na janela que se abrir, localize o arquivo silentreg.srg e informe-o para que sua cópia seja registrada." + Environment.NewLine + Environment.NewLine +
						"Nesta nova versão, suas informações de registro e todas as mensagens que criar ficarão armazenadas em dois arquivos do sistema: ValdeRix.mdb e SilentRes.mdb. Sempre que quiser mudar para outro micro e levar suas informações de registro e de mensagens, faça uma cópia destes arquivos usando o menu \"Geral \\ Salvar cópia de segurança dos dados\"." + Environment.NewLine + Environment.NewLine +
						"Se mais de uma pessoa usar o ValdeRix no mesmo computador, para salvar os dados de cada usuário, será preciso que cada um faça login no Windows com seu perfil de usuário e salve suas cópias de segurança separadamente. É recomendável que estas cópias sejam feitas regularmente para evitar de perder seus dados por algum problema de mal funcionamento do computador ou mesmo ataque de vírus." + Environment.NewLine + Environment.NewLine +
						"Obrigado por registrar o ValdeRix 4.0." + Environment.NewLine + Environment.NewLine +
						"Atenciosamente," + Environment.NewLine + Environment.NewLine +
						"Marcos Oliveira" + Environment.NewLine +
						"http://www.valderix.example" + Environment.NewLine +
						"Fone (00)0000-0000, (00) 0000-0001");
				// Confirms only after the clipboard was set.
				Util.MessageBox("Mensagem está na área de transferência", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);

			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandNovidades(object args) { return true; }

		/// <summary>
		/// Applies the theme named by the command parameter and then stores that name in
		/// Settings.Instance; a failure while applying skips storing the name.
		/// </summary>
		void CommandApplyTheme_Executed(object args)
		{
			try
			{
				// args as string yields null for a parameter that is not a string, and that null
				// is what both calls receive.
				App.ApplyTheme(System.Windows.Application.Current, args as string);
				Settings.Instance.ThemeName = args as string;
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandApplyTheme(object args) { return true; }

		/// <summary>
		/// Shows the stored recovery question and, on a matching answer, displays the protection
		/// password. Errors go to Util.ThrowProcError; commandPasswordRecoveryQuestion_Executed is
		/// the handler that reports them.
		/// </summary>
		public void AskPasswordRecoveryQuestion()
		{
			try
			{
				// Without a defined password there is no question to ask, so only a notice is
				// shown.
				if (App.UserPassword == null)
				{
					Util.MessageBox("Não há senha de proteção dos dados definida no momento.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, App.UserPassword.PasswordRecoveryQuestion, "", App.AppTitle, true, ModalityType.Global);
				if (oInputB.Result == InteractionMsgboxButton.Cancel)
				{
					return;
				}
				// Both sides are trimmed and upper-cased, so " Rex " matches a stored "rex".
				if (oInputB.Response.Trim().ToUpper() == App.UserPassword.PasswordRecoveryAnswer.Trim().ToUpper())
				{
					Util.ShowMsgBox(this.GenericInteractionNotification, "A senha de proteção é: " + App.UserPassword.Password, App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
				}
				else
				{
					Util.ShowMsgBox(this.GenericInteractionNotification, "Resposta incorreta à pergunta para recuperação da senha de proteção.", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
				}
			}
			catch (Exception exc)
			{
				Util.ThrowProcError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Wraps AskPasswordRecoveryQuestion so its rethrown errors are shown to the user.
		/// </summary>
		void commandPasswordRecoveryQuestion_Executed(object args)
		{
			try
			{
				AskPasswordRecoveryQuestion();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_commandPasswordRecoveryQuestion(object args) { return true; }

		/// <summary>
		/// Shows a fixed explanation of why the databases should be compacted; nothing is changed.
		/// </summary>
		void CommandWhyMaintenance_Executed(object args)
		{
			try
			{
				Util.ShowMsgBox(this.GenericInteractionNotification, "É importante compactar periodicamente seus arquivos para que eles não cresçam muito e passem a ocupar memória excessiva degradando a performance do programa e do seu computador em geral. " +
					Environment.NewLine + Environment.NewLine + "Mesmo excluindo conteúdos, seus arquivos não terão redução de tamanho, porque o banco de dados não exclui fisicamente os dados, apenas os marca como excluídos. A compactação faz a exclusão física do que foi marcado como excluído.", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandWhyMaintenance(object args) { return true; }

		/// <summary>
		/// Installs a license file: the bytes are decrypted and read as a RegData, first by binary
		/// deserialization and then as XML. An accepted license is saved and becomes
		/// App.Registration. The finally block closes App.ResConnection if anything above left it
		/// open.
		/// </summary>
		void CommandRegistration_Executed(object args)
		{
			try
			{
				Microsoft.Win32.OpenFileDialog oOpenFileDlg = new Microsoft.Win32.OpenFileDialog();
				oOpenFileDlg.DefaultExt = ".srg";
				oOpenFileDlg.Title = "Informe o arquivo com a informação de registro.";
				oOpenFileDlg.Filter = "Chave de registro (*.srg) | *.srg";
				bool? oResult = oOpenFileDlg.ShowDialog();
				// A dialog result of null or false both mean nothing was chosen.
				if (oResult == null)
				{
					return;
				}
				if (oResult == false)
				{
					return;
				}
				byte[] bytes = Util.GetFileBytes(oOpenFileDlg.FileName);
				RegData oRegData = null;
				try
				{
					// Failures of the binary attempt are swallowed so the XML attempt can run.
					oRegData = Util.DesserializeObject<RegData>(Util.DecryptBytes(bytes, null));
				}
				catch
				{
				}
				if (oRegData == null)
				{
					try
					{
						oRegData = Util.ObjectFromXmlBytes(Util.DecryptBytes(bytes, null), typeof(RegData)) as RegData;
					}
					catch
					{
					}
					// Only when both formats fail is the file rejected, through the outer catch.
					if (oRegData == null)
					{
						throw new Exception("Erro: chave de licença inválida.");
					}
				}
				// A file whose Id equals the current registration is refused while the application
				// is unregistered: with current Id X unregistered, a file with Id X is rejected
				// and a file with Id Y is accepted.
				if (App.Registration.Id == oRegData.Id && !App.Registration.RegisteredApp)
				{
					Util.MessageBox("Estas informações de registro foram canceladas por uma operação de desregistro.", "Lorsavan - ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				else
				{
					// Saved before being assigned, so App.Registration is replaced only after Save
					// returns.
					oRegData.Save(true);
					App.Registration = oRegData;
					Util.MessageBox("Parabéns, registro completado com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
			finally
			{
				if (App.ResConnection.State == ConnectionState.Open)
				{
					// Leaves the shared resource connection closed for later users.
					App.ResConnection.Close();
				}
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandRegistration(object args) { return true; }

		/// <summary>
		/// Shows the registration-advantages window without blocking.
		/// </summary>
		void CommandRegistrationAdvantages_Executed(object args)
		{
			try
			{
				RegAdvantages regAdvantages = new RegAdvantages();
				regAdvantages.Show();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandRegistrationAdvantages(object args) { return true; }

		/// <summary>
		/// Replaces one of the two database files with a chosen copy. The file name decides which
		/// one: the user database is copied over App.DBFileName and the stock database over
		/// App.DBResFileName. Playback that was stopped here is not restarted afterwards.
		/// </summary>
		void CommandRestore_Executed(object args)
		{
			try
			{
				//Se estiver tocando a apresentação, pausa antes de mudar o banco
				//Isso é preciso, porque os dados de cada frase são criados na primeira vez que transcorre em cada sessão
				if (MessageListsExhibitor != null)
				{
					// Stops playback whether a test message or a list is showing; the exhibitor is
					// checked for null first.
					if (MessageListsExhibitor.PlayingMessageInTest || this.MessageListsExhibitor.PlayingMessageList)
					{
						MessageListsExhibitor.StopPlayingLists(false);
					}
				}
				Microsoft.Win32.OpenFileDialog oOpenFileDlg = new Microsoft.Win32.OpenFileDialog();
				oOpenFileDlg.DefaultExt = ".mdb";
				oOpenFileDlg.Title = "Informe o caminho do arquivo a restaurar";
				oOpenFileDlg.Filter = "Bancos de dados Access (.mdb)|*.mdb";
				bool? result = oOpenFileDlg.ShowDialog();
				// Null returns at once; false falls through the check below and does nothing.
				if (result is null) return;
				if (result == true)
				{
					string sOrigem = oOpenFileDlg.FileName;
					string sNomeArquivo = Path.GetFileName(sOrigem);
					// Only the file name is compared, case-insensitively, so a copy with the right
					// name is accepted from any folder.
					if (sNomeArquivo.ToLower() == "valderix.mdb") //faz a cópia se for o arquivo do usuário
					{
						// The third argument overwrites the current user database in place.
						File.Copy(sOrigem, App.DBFileName, true);
						// The restored file may lack the AuthorId column; adding it keeps the
						// SELECT in LoadMessageLists, which reads AuthorId as column 12, working.
						if (!App.FieldExists("MessageLists", "AuthorId"))
						{
							App.CreateField("MessageLists", "AuthorId", typeof(string), 32, null, false);
						}
						// Dropping the view makes the next MessageLists read reload the lists from
						// the restored file.
						this.MessageLists = null;
					}
					else
					{
						if (sNomeArquivo.ToLower() == "silentres.mdb") //faz a cópia se for o arquivo de estoque
						{
							File.Copy(sOrigem, App.DBResFileName, true);
							// Registration data lives in the stock database, so it is read again
							// from the restored file.
							App.Registration = RegData.LoadRegistrationInfo();
						}
						else
						{
							// Any other file name restores nothing and is reported by the catch
							// below.
							throw new LocalHandledException("Nenhum arquivo foi restaurado. Informe o arquivo ValdeRix.mdb ou SilentRes.mdb.");
						}
					}
					Util.MessageBox("Arquivo restaurado com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandRestore(object args) { return true; }

		/// <summary>
		/// Copies both database files, keeping their names, into a folder chosen with the Windows
		/// Forms folder browser. Each file is handled on its own: if it already exists in the
		/// folder the user is asked about overwriting, and refusing skips only that file.
		/// </summary>
		void CommandBackup_Executed(object args)
		{
			try
			{
				System.Windows.Forms.FolderBrowserDialog oPastaDlg = new System.Windows.Forms.FolderBrowserDialog();

				if (oPastaDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string sPath = oPastaDlg.SelectedPath;
					// Destination keeps the source file name, so a later restore recognises it by
					// name.
					string sDestino = Path.Combine(sPath, Path.GetFileName(App.DBFileName));
					if (File.Exists(sDestino))
					{
						// Yes overwrites; any other answer leaves the existing copy and reports
						// that it was not copied.
						if (Util.ShowMsgBox(this.GenericInteractionNotification, "Já existe um arquivo com o nome ValdeRix.mdb nesta pasta. Deseja sobregravá-lo?", App.AppTitle, InteractionMsgboxButton.YesNo, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global) == InteractionMsgboxButton.Yes)
						{
							File.Copy(App.DBFileName, sDestino, true);
							Util.ShowMsgBox(this.GenericInteractionNotification, "Arquivo ValdeRix.mdb copiado com sucesso!", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
						}
						else
						{
							Util.ShowMsgBox(this.GenericInteractionNotification, "O arquivo Valderix.mdb não foi copiado.", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
						}
					}
					else
					{
						// The overwrite flag is false because File.Exists just found no such file.
						File.Copy(App.DBFileName, sDestino, false);
						Util.ShowMsgBox(this.GenericInteractionNotification, "Arquivo ValdeRix.mdb copiado com sucesso!", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
					}
					// The stock database is handled second, after the user database step has
					// finished or been skipped.
					string sDestino2 = Path.Combine(sPath, Path.GetFileName(App.DBResFileName));
					if (File.Exists(sDestino2))
					{
						if (Util.ShowMsgBox(this.GenericInteractionNotification, "Já existe um arquivo com o nome Silentres.mdb nesta pasta. Deseja sobregravá-lo?", App.AppTitle, InteractionMsgboxButton.YesNo, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global) == InteractionMsgboxButton.Yes)
						{
							File.Copy(App.DBResFileName, sDestino2, true);
							Util.ShowMsgBox(this.GenericInteractionNotification, "Arquivo Silentres.mdb com sucesso!", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
						}
						else
						{
							Util.ShowMsgBox(this.GenericInteractionNotification, "O arquivo Silentres.mdb não foi copiado.", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
						}
					}
					else
					{
						// Same no-overwrite copy as for the user database, on a path checked as
						// absent just before.
						File.Copy(App.DBResFileName, sDestino2, false);
						Util.ShowMsgBox(this.GenericInteractionNotification, "Arquivo Silentres.mdb copiado com sucesso!", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
					}
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandBackup(object args) { return true; }

		/// <summary>
		/// Exports the lists marked with ExportAsAuthorData to an author file: a template database
		/// is copied to the chosen path and ExportMessageLists fills it. A Yes to the protection
		/// question makes the export stamp author ids on the lists.
		/// </summary>
		void CommandSaveAsAuthor_Executed(object args)
		{
			try
			{
				List<MessageList> itensporexportar = new List<MessageList>();
				// Walks the source collection by index, bounded by the view's Count, and keeps
				// only marked lists whose Messages is not null.
				for (int i = 0; i < this.MessageLists.Count; i++)
				{
					if (((ObservableCollection<MessageList>)MessageLists.SourceCollection)[i].ExportAsAuthorData && ((ObservableCollection<MessageList>)MessageLists.SourceCollection)[i].Messages != null)
					{
						itensporexportar.Add(((ObservableCollection<MessageList>)MessageLists.SourceCollection)[i]);
					}
				}
				// With nothing marked, no dialog is shown and no file is written.
				if (itensporexportar.Count == 0)
				{
					Util.MessageBox("Nenhuma programação está marcada para ser exportada.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				bool bComComIdAutor;
				bComComIdAutor = false;
				// The answer becomes the com_id_de_autor flag that ExportMessageLists uses to
				// choose each list's AuthorId.
				if (Util.ShowMsgBox(this.GenericInteractionNotification, "Deseja exportar os dados com proteção de autoria para evitar alterações?", App.AppTitle, InteractionMsgboxButton.YesNo, MessageBoxImage.Question, InteractionMsgboxButton.No, ModalityType.Global) == InteractionMsgboxButton.Yes)
				{
					bComComIdAutor = true;
				}
				Microsoft.Win32.SaveFileDialog oOpenFileDlg = new Microsoft.Win32.SaveFileDialog();
				oOpenFileDlg.Title = App.AppTitle + " - Salvar como...";
				oOpenFileDlg.OverwritePrompt = true;
				oOpenFileDlg.Filter = "Arquivos de autor(*.aut)|*.aut";
				oOpenFileDlg.FilterIndex = 1;
				bool? oResult = oOpenFileDlg.ShowDialog();
				// A cancelled dialog, whether null or false, ends at the "not done" message below.
				if (oResult != null)
				{
					if (oResult == true)
					{
						// Template database kept under the common application data folder; its
						// tables are the ones ExportMessageLists inserts into.
						string arquivoautor = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lorsavan\\ValdeRix 4.0\\Autor.mdb");
						string arquivodestino = oOpenFileDlg.FileName;
						// The template overwrites the chosen file; the dialog's OverwritePrompt
						// has already asked the user about an existing one.
						File.Copy(arquivoautor, arquivodestino, true);
						ExportMessageLists(arquivodestino, itensporexportar, bComComIdAutor);
						Util.MessageBox("As programações marcadas para exportar foram exportadas com sucesso.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						return;
					}
				}
				// Reached only when the save dialog did not return true.
				Util.ShowMsgBox(this.GenericInteractionNotification, "As exportações não foram feitas.", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandSaveAsAuthor(object args) { return true; }

		/// <summary>
		/// Writes the given lists and their messages into the author file in one transaction. For
		/// each list it inserts a MessageLists row and reads back the new Id by Key, then exports
		/// the messages under that Id. Exceptions propagate to the caller; the finally block rolls
		/// back whatever was not committed.
		/// </summary>
		void ExportMessageLists(string autorfile, List<MessageList> lista, bool com_id_de_autor)
		{
			OleDbConnection oConnDest = null;
			OleDbTransaction oTrans = null;
			OleDbDataReader oRS = null;

			var connectionStringBuilder = new System.Data.OleDb.OleDbConnectionStringBuilder();
			// Opens the author file through the Jet 4.0 OLE DB provider, the same provider
			// ImportMessageLists uses to read it back.
			connectionStringBuilder.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + autorfile + ";Jet OLEDB:Database Password=<user-db-password>;";
			try
			{
				oConnDest = new OleDbConnection(connectionStringBuilder.ConnectionString);
				oConnDest.Open();
				// All inserts share one transaction, so a failure on any list leaves the author
				// file without any of the lists.
				oTrans = oConnDest.BeginTransaction();
				// OleDb binds these parameters by position, not by name; the AddWithValue calls
				// below must follow this Values order exactly.
				string qry = "Insert Into MessageLists (Title,Ordinal, Active,Sunday, Monday, Tuesday, Wednesday, Thursday,Friday, Saturday, [Key],OwnerId, AuthorId) Values (@Title, @Ordinal, @Active, @Sunday, @Monday,@Tuesday,@Wednesday,@Thursday,@Friday,@Saturday,@Key,@OwnerId, @AuthorId)";
				for (int i = 0; i < lista.Count; i++)
				{
					MessageList item = lista[i];
					OleDbCommand oCommand = new OleDbCommand(qry, oConnDest, oTrans);
					oCommand.CommandType = CommandType.Text;
					oCommand.Parameters.AddWithValue("@Title", item.Title);
					oCommand.Parameters.AddWithValue("@Ordinal", item.Ordinal);
					oCommand.Parameters.AddWithValue("@Active", item.Active);
					oCommand.Parameters.AddWithValue("@Sunday", item.Sunday);
					oCommand.Parameters.AddWithValue("@Monday", item.Monday);
					oCommand.Parameters.AddWithValue("@Tuesday", item.Tuesday);
					oCommand.Parameters.AddWithValue("@Wednesday", item.Wednesday);
					oCommand.Parameters.AddWithValue("@Thursday", item.Thursday);
					oCommand.Parameters.AddWithValue("@Friday", item.Friday);
					oCommand.Parameters.AddWithValue("@Saturday", item.Saturday);
					oCommand.Parameters.AddWithValue("@Key", item.Key);
					oCommand.Parameters.AddWithValue("@OwnerId", item.OwnerId);
					// AuthorId rule: with no author on the list, protection stamps the current
					// author id and no protection writes NULL. A list that has an author keeps it,
					// unless protection is off and the author is the current user, in which case
					// NULL is written. Only one's own lists can therefore lose their author.
					if (string.IsNullOrEmpty(((IAuthorData)item).AuthorId))
					{
						if (!com_id_de_autor)
						{
							oCommand.Parameters.AddWithValue("@AuthorId", DBNull.Value);
						}
						else
						{
							oCommand.Parameters.AddWithValue("@AuthorId", ((IAuthorData)Settings.Instance).AuthorId);
						}
					}
					else
					{
						if (!com_id_de_autor)
						{
							if (((IAuthorData)Settings.Instance).AuthorId == ((IAuthorData)item).AuthorId)
							{
								oCommand.Parameters.AddWithValue("@AuthorId", DBNull.Value);
							}
							else
							{
								oCommand.Parameters.AddWithValue("@AuthorId", ((IAuthorData)item).AuthorId);
							}
						}
						else
						{
							oCommand.Parameters.AddWithValue("@AuthorId", ((IAuthorData)item).AuthorId);
						}
					}
					// Zero inserted rows aborts the whole export through the rollback in finally.
					int nRowsAffected = oCommand.ExecuteNonQuery();
					if (nRowsAffected == 0)
					{
						throw new LocalHandledException("Erro no salvamento da programação.");
					}

					// The same command is reused on the same transaction; parameters are cleared
					// because the old positional ones would bind to the new placeholder.
					oCommand.CommandText = "Select Id From MessageLists Where [Key]=@Key";
					oCommand.Parameters.Clear();
					oCommand.Parameters.AddWithValue("@Key", item.Key);
					oRS = oCommand.ExecuteReader();
					//Salva estado atual APÓS salvar uma variação
					bool bEstadoIsDirty = item.IsDirty;
					int nIdAtual = item.Id;
					if (oRS.Read())
					{
						// The list briefly carries the author file's Id, because ExportMessages
						// writes ml.Id as each message's MessageListId.
						item.Id = oRS.GetInt32(0);
						oRS.Close();

						// Lists without messages get only their MessageLists row.
						if (item.Messages != null && item.Messages.Count > 0)
						{
							ExportMessages(oConnDest, oTrans, item);
						}
						// Puts back the user-database Id and the original dirty flag after the
						// messages are written.
						item.Id = nIdAtual;
						item.MarkDirty(bEstadoIsDirty);
					}
					else
					{
						item.Id = nIdAtual;
						item.MarkDirty(bEstadoIsDirty);
						oRS.Close();
						// Without the Id the messages cannot be linked, so the export aborts
						// before any message of this list is inserted.
						throw new LocalHandledException("Erro na inclusão da programação. Nenhuma mensagem foi incluída.");
					}
				}
				// Committed only after every list; oTrans is cleared so the finally block does not
				// roll back a committed transaction.
				oTrans.Commit();
				oTrans = null;
				oConnDest.Close();
			}
			finally
			{
				// Closes the reader, rolls back an uncommitted transaction and closes the author
				// connection on every exit.
				if (oRS != null && !oRS.IsClosed)
				{
					oRS.Close();
				}
				if (oTrans != null)
				{
					oTrans.Rollback();
				}
				if (oConnDest.State == ConnectionState.Open)
				{
					oConnDest.Close();
				}
			}

		}

		/// <summary>
		/// Inserts each message of the list into the author file on the caller's connection and
		/// transaction, with the message object serialized into Data. The object is adjusted only
		/// for the duration of serialization and restored afterwards. Each insert is checked by
		/// reading the row back by Key.
		/// </summary>
		void ExportMessages(OleDbConnection conn, OleDbTransaction trans, MessageList ml)
		{
			OleDbDataReader oRS = null;
			try
			{
				foreach (Message m in ml.Messages.SourceCollection)
				{
					// Parameter order MessageListId, Type, Data, Key must match the Values list
					// because OleDb binds by position.
					string qry = "Insert Into Messages (MessageListId, Type, Data, [Key]) Values (@MessageListId, @Type, @Data, @Key)";
					OleDbCommand oCommand = new OleDbCommand(qry, conn, trans);
					oCommand.Parameters.AddWithValue("@MessageListId", ml.Id);
					oCommand.Parameters.AddWithValue("@Type", m.Type);
					//Anula propriedade que não deve ser serializada
					string sTempFile = "";
					// The temporary sound file name is cleared while serializing and kept in
					// sTempFile so it can be put back afterwards; Sound and CompositeMessage are
					// checked separately.
					if (m is Sound)
					{
						sTempFile = ((Sound)m).TempSoundFilename;
						((Sound)m).TempSoundFilename = "";
					}
					if (m is CompositeMessage)
					{
						sTempFile = ((CompositeMessage)m).TempSoundFilename;
						((CompositeMessage)m).TempSoundFilename = "";
					}
					// Dirty flag and Id are kept so the changes made for serialization can be
					// undone.
					bool bIsDirty = m.IsDirty;
					int nId = m.Id;
					// The serialized payload carries Id 0; the author file's own row Id comes from
					// the insert.
					m.Id = 0;
					//Salva estado atual antes de salvar o serializado
					if (!m.SaveToStock)
					{
						oCommand.Parameters.AddWithValue("@Data", Util.SerializeObject(m));
					}
					else
					{
						m.SaveToStock = false;
						oCommand.Parameters.AddWithValue("@Data", Util.SerializeObject(m));
						m.SaveToStock = true;
					}
					//Restaura estado atual
					m.Id = nId;
					// The earlier dirty state is reapplied so these temporary changes leave the
					// message as it was.
					m.MarkDirty(bIsDirty);
					//Restaura propriedade
					if (m is Sound)
					{
						((Sound)m).TempSoundFilename = sTempFile;
					}
					if (m is CompositeMessage)
					{
						((CompositeMessage)m).TempSoundFilename = sTempFile;
					}
					// Key goes last to match the fourth placeholder.
					oCommand.Parameters.AddWithValue("@Key", m.Key);

					// Zero rows aborts the export; the caller's finally block rolls back the
					// transaction.
					int nRowsAffected = oCommand.ExecuteNonQuery();
					if (nRowsAffected == 0)
					{
						throw new LocalHandledException("Erro na exportação de mensagem de programação.");
					}
					// Confirms the inserted message can be found by Key inside the transaction.
					qry = "Select Id From Messages Where [Key]=@Key";
					oCommand.CommandText = qry;
					oCommand.Parameters.Clear();
					oCommand.Parameters.AddWithValue("@Key", m.Key);
					oRS = oCommand.ExecuteReader();
					if (!oRS.Read())
					{
						oRS.Close();
						throw new LocalHandledException("Erro na exportação de mensagem.");
					}
					oRS.Close();

				}
			}
			finally
			{
				// Only the reader is closed here; the connection and transaction belong to
				// ExportMessageLists.
				if (oRS != null && !oRS.IsClosed)
				{
					oRS.Close();
				}
			}
		}


		/// <summary>
		/// Imports lists from an author file into the user database. Playback is stopped first, and
		/// ImportingData stays true while ImportMessageLists runs and is cleared in finally on
		/// every path.
		/// </summary>
		void CommandImportAuthorData_Executed(object args)
		{
			try
			{
				//Se estiver tocando a apresentação, pausa antes de mudar o banco
				//Isso é preciso, porque os dados de cada frase são criados na primeira vez que transcorre em cada sessão
				if (MessageListsExhibitor != null)
				{
					if (MessageListsExhibitor.PlayingMessageInTest || this.MessageListsExhibitor.PlayingMessageList)
					{
						MessageListsExhibitor.StopPlayingLists(false);
					}
				}
				Microsoft.Win32.OpenFileDialog oOpenFileDlg = new Microsoft.Win32.OpenFileDialog();
				oOpenFileDlg.DefaultExt = ".aut";
				oOpenFileDlg.Title = "Informe o caminho do arquivo a importar";
				oOpenFileDlg.Filter = "Dados de autor (.aut)|*.aut";
				bool? result = oOpenFileDlg.ShowDialog();
				// Null returns at once; false does nothing.
				if (result is null) return;
				if (result == true)
				{
					this.ImportingData = true;
					string sOrigem = oOpenFileDlg.FileName;
					ImportMessageLists(sOrigem);
					Util.MessageBox("Arquivo importado com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
			finally
			{
				this.ImportingData = false;
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandImportAuthorData(object args) { return true; }

		/// <summary>
		/// Merges the author file's lists into the user database. For each list a matching Key or
		/// Title in the user database may be replaced after a prompt, and the list plus its
		/// deserialized messages are inserted as new objects. Finally ordinals are renumbered,
		/// every list is saved and the view is dropped for reload.
		/// </summary>
		void ImportMessageLists(string autorfile)
		{
			OleDbDataReader oRSAut = null;
			OleDbDataReader oRS = null;
			OleDbConnection oConnAut = null;
			OleDbTransaction oTrans = null;

			OleDbConnectionStringBuilder connectionStringBuilder = new System.Data.OleDb.OleDbConnectionStringBuilder();
			// Same provider and connection form ExportMessageLists uses to create the author file.
			connectionStringBuilder.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + autorfile + ";Jet OLEDB:Database Password=<user-db-password>;";
			try
			{
				oConnAut = new OleDbConnection(connectionStringBuilder.ConnectionString);
				oConnAut.Open();
				// Lists are read from the author file in descending Ordinal, and each accepted one
				// is inserted at index 0 of the source collection.
				OleDbCommand oCommand = new OleDbCommand("Select Id, Title, Ordinal, Active, [Key], Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, OwnerId,  AuthorId From MessageLists ORDER BY Ordinal DESC", oConnAut);
				oRSAut = oCommand.ExecuteReader();
				App.Connection.Open();
				// Deletions of replaced lists run inside this transaction on the user database and
				// stay pending until the commit below.
				oTrans = App.Connection.BeginTransaction();
				while (oRSAut.Read())
				{
					// Key and Title are read with GetString, so these columns must hold values in
					// the author file.
					string key = oRSAut.GetString(oRSAut.GetOrdinal("Key"));
					string title = oRSAut.GetString(oRSAut.GetOrdinal("Title"));
					int nIdMsgList = oRSAut.GetInt32(oRSAut.GetOrdinal("Id"));

					// A user list counts as a match when either its Key or its Title equals the
					// imported one.
					OleDbCommand oCommand2 = new OleDbCommand("Select Id from MessageLists where [Key]=@Key or Title=@Title", App.Connection, oTrans);
					oCommand2.Parameters.AddWithValue("@Key", key);
					oCommand2.Parameters.AddWithValue("@Title", title);
					oRS = oCommand2.ExecuteReader();
					bool bImportar = true;
					// One prompt per matching row; bImportar ends with the answer for the last
					// match. With two matches answered Yes then No, the first is deleted and the
					// list is not imported.
					while (oRS.Read())
					{
						if (Util.MessageBox("Já existe uma programação com o título '" + title + "' ou derivada dela na sua lista de programações. Deseja substitui-la pela importada?", "Lorsavan - ValdeRix 4.0", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None) == MessageBoxResult.No)
						{
							bImportar = false;
						}
						else
						{
							int nId = oRS.GetInt32(oRS.GetOrdinal("Id"));
							// Messages are deleted before their list row, both inside the pending
							// transaction.
							OleDbCommand delcommand1 = new OleDbCommand("DELETE * FROM Messages where MessageListId=" + nId.ToString(), App.Connection, oTrans);
							int nRowsAffected = delcommand1.ExecuteNonQuery();

							OleDbCommand delcommand2 = new OleDbCommand("DELETE * FROM MessageLists where Id=" + nId.ToString(), App.Connection, oTrans);
							nRowsAffected = delcommand2.ExecuteNonQuery();

							bImportar = true;
						}
					}
					oRS.Close();
					if (bImportar)
					{
						// A null OwnerId becomes 0.
						int nOwnerIdObj = oRSAut.GetOrdinal("OwnerId");
						int nOwnerId;
						if (oRSAut.IsDBNull(nOwnerIdObj))
						{
							nOwnerId = 0;
						}
						else
						{
							nOwnerId = oRSAut.GetInt32(nOwnerIdObj);
						}
						// AuthorId stays null when the author file has no author for this list.
						string authorid = null;
						if (!oRSAut.IsDBNull(oRSAut.GetOrdinal("AuthorId")))
						{
							authorid = oRSAut.GetString(oRSAut.GetOrdinal("AuthorId"));
						}
						// Id 0 makes this a fresh list for the user database; the key and title
						// come from the author file.
						MessageList oMsgListNova = new MessageList(0, title, oRSAut.GetInt32(oRSAut.GetOrdinal("Ordinal")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Active")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Monday")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Tuesday")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Wednesday")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Thursday")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Friday")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Saturday")), oRSAut.GetBoolean(oRSAut.GetOrdinal("Sunday")), key, nOwnerId, authorid);
						// Flagged new and dirty before the Save(true, false) pass near the end of
						// this method.
						oMsgListNova.MarkNew(true);
						oMsgListNova.MarkDirty(true);

						// Messages are read from the author file using that file's own list Id, on
						// the author connection outside the transaction.
						OleDbCommand oCommand3 = new OleDbCommand("Select Data, Id, MessageListId, Type From Messages Where MessageListId = " + nIdMsgList.ToString(), oConnAut);
						oRS = oCommand3.ExecuteReader();
						while (oRS.Read())
						{
							// Column 0 is Data, the serialized message written by ExportMessages.
							Message msg = Util.DesserializeObject<Message>((OleDbDataReader)oRS, 0);

							// Id and MessageListId are reset to 0 so the user database assigns new
							// ones when the list is saved.
							msg.Id = 0;
							msg.Parent = oMsgListNova;
							msg.MarkNew(true);
							msg.MarkDirty(true);
							msg.MessageListId = 0;
							((ObservableCollection<Message>)oMsgListNova.Messages.SourceCollection).Add(msg);
						}
						oRS.Close();
						//Exclui itens preservando ordinais exclui Id desta programação
						MessageList oItemExist = ((ObservableCollection<MessageList>)MessageLists.SourceCollection).FirstOrDefault(o => o.Key == key || o.Title == title);
						if (oItemExist != null)
						{
							((ObservableCollection<MessageList>)MessageLists.SourceCollection).Remove(oItemExist);
						}
						((ObservableCollection<MessageList>)MessageLists.SourceCollection).Insert(0, oMsgListNova);
					}
				}
				// The author connection is closed before the user-database transaction is
				// committed.
				oConnAut.Close();
				// Commits the deletions; oTrans is cleared so the finally block does not roll
				// back.
				oTrans.Commit();
				oTrans = null;
				App.Connection.Close();
				// Ordinals are rewritten to each item's position in the sorted view, giving 0 to
				// n-1 without gaps or ties; view ordinals 0, 0, 1, 2 become 0, 1, 2, 3.
				for (int i = 0; i < MessageLists.Count; i++)
				{
					((MessageList)MessageLists.GetItemAt(i)).Ordinal = i;
				}
				using (WpfHourGlass hg = new WpfHourGlass())
				{
					foreach (MessageList ml in MessageLists)
					{
						// Every list is saved, the imported new ones and the renumbered existing
						// ones alike.
						ml.Save(true, false);
					}
				}
				// Dropping the view makes the next read reload the lists with the Ids the database
				// assigned.
				this.MessageLists = null;
			}
			finally
			{
				// Each reader and connection is closed on every exit; an uncommitted transaction
				// is rolled back so pending deletions are undone.
				if (oRSAut != null && !oRSAut.IsClosed)
				{
					oRSAut.Close();
				}
				if (oRS != null && !oRS.IsClosed)
				{
					oRS.Close();
				}
				if (oTrans != null)
				{
					oTrans.Rollback();
				}
				if (oConnAut != null && oConnAut.State == ConnectionState.Open)
				{
					oConnAut.Close();
				}
				if (App.Connection != null && App.Connection.State == ConnectionState.Open)
				{
					App.Connection.Close();
				}
			}
		}

		/// <summary>
		/// Opens the password dialog through a global dialog request, passing the current
		/// UserPassword object itself or a new one when none is defined.
		/// </summary>
		void CommandPassword_Executed(object args)
		{
			try
			{
				UserPassword oNovaPassword;
				if (App.UserPassword == null)
				{
					oNovaPassword = new UserPassword();
				}
				else
				{
					oNovaPassword = App.UserPassword;
				}
				GenericInteractionRequestEventArgs interactionRequestArgs = new GenericInteractionRequestEventArgs(oNovaPassword, ModalityType.Global, "", InteractionRequestType.Dialog);
				GenericInteractionNotification.Raise(interactionRequestArgs);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandPassword(object args) { return true; }

		/// <summary>
		/// Asks for the protection password through a masked input box; returns "" on Cancel, which
		/// callers treat as giving up.
		/// </summary>
		public string AskForProtectionPassword()
		{
			try
			{
				InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, "Informe a senha de proteção:", "", App.AppTitle, true, ModalityType.Global);
				if (oInputB.Result == InteractionMsgboxButton.Cancel)
				{
					return "";
				}
				else
				{
					return oInputB.Response;
				}
			}
			catch (Exception exc)
			{
				Util.ThrowProcError(exc, MethodBase.GetCurrentMethod());
				return null;
			}
		}
		/// <summary>
		/// Asks the view to show the main tab control. When a protection password exists the typed
		/// text must equal it exactly, with no trimming; a wrong entry shows a hint about password
		/// recovery.
		/// </summary>
		void CommandMessageLists_Executed(object args)
		{
			try
			{
				if (App.UserPassword != null)
				{
					InteractionInputBox oInputB = Util.ShowInputBox(this.GenericInteractionNotification, "Informe a senha de proteção:", "", App.AppTitle, true, ModalityType.Global);
					if (oInputB.Result == InteractionMsgboxButton.Cancel)
					{
						return;
					}
					else
					{
						if (oInputB.Response == App.UserPassword.Password)
						{
							// ModalityType.None with the ShowMainTabControl request type; the view
							// decides how to react to it.
							GenericInteractionRequestEventArgs interactionRequestArgs = new GenericInteractionRequestEventArgs(null, ModalityType.None, "", InteractionRequestType.ShowMainTabControl);
							MessageListsNotification.Raise(interactionRequestArgs);
						}
						else
						{
							Util.ShowMsgBox(this.GenericInteractionNotification, "Senha informada incorreta. Caso a tenha esquecido, clique no menu \"Geral\\Recuperar senha de proteção\"", App.AppTitle, InteractionMsgboxButton.OK, MessageBoxImage.Asterisk, InteractionMsgboxButton.OK, ModalityType.Global);
						}
					}
				}
				else
				{
					// Without a password the request is raised at once.
					GenericInteractionRequestEventArgs interactionRequestArgs = new GenericInteractionRequestEventArgs(null, ModalityType.None, "", InteractionRequestType.ShowMainTabControl);
					MessageListsNotification.Raise(interactionRequestArgs);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		bool CanExecute_CommandMessageLists(object args) { return true; }

		void CommandStock_Executed(object args)
		{
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandStock(object args) { return true; }

		/// <summary>
		/// Toggles playback through StartStopPlayingMessages and reports any error it rethrows.
		/// </summary>
		void CommandStartStop_Executed(object e)
		{
			try
			{
				StartStopPlayingMessages();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}

		}

		/// <summary>
		/// Toggles playback: a playing exhibitor is stopped with StopPlayingLists(true). Otherwise
		/// starting is refused while a test list exists, and an unregistered copy first shows a
		/// notice about its limits and then plays. Errors go to Util.ThrowProcError for the caller
		/// to report.
		/// </summary>
		public void StartStopPlayingMessages()
		{
			try
			{

				if (this.MessageListsExhibitor.PlayingMessageList)
				{
					this.MessageListsExhibitor.StopPlayingLists(true);
				}
				else
				{
					if (this.MessageListsExhibitor.TestList != null)
					{
						// Thrown to the catch below, which passes it on to the caller.
						throw new LocalHandledException("Espere o fim da exibição de mensagem em modo teste ou cancele os testes antes de comandar exibição de programações.");
					}
					if (!App.Registration.RegisteredApp)
					{
						// Only informs; playback still starts afterwards.
						Util.MessageBox("Em cópias não registradas, apenas a primeira programação ativa é exibida. Você pode mover uma programação para cima selecionando-a e usando os botões de seta à direita da lista de programações.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					}
					this.MessageListsExhibitor.PlayLists();
				}
			}
			catch (Exception exc)
			{
				Util.ThrowProcError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Creates a list and edits it in a modal dialog. Once the editor has saved it, shown by
		/// IsNew being false, the list is put at the top with ordinal 0 while every other list
		/// moves down one. On an unregistered copy the new list also becomes the exhibitor's active
		/// list.
		/// </summary>
		void CommandNewMsgList_Executed(object e)
		{
			try
			{
				MsgListEdit mle = new MsgListEdit();
				MessageList ml = new MessageList();
				ml.Parent = this;
				// Starts with the ordinal after the last list; it is changed to 0 only if the list
				// gets saved.
				ml.Ordinal = MessageLists.Count;
				// Starts clean so the editor sees only the user's own changes as edits.
				ml.MarkDirty(false);
				mle.DataContext = ml;
				mle.ShowDialog();
				// A dialog closed without saving leaves IsNew true, and the list is discarded.
				if (!ml.IsNew)
				{
					ml.Ordinal = 0;
					// The new list is not in the collection yet, so this shifts only the existing
					// lists: 0, 1, 2 become 1, 2, 3.
					foreach (MessageList item in messageLists)
					{
						if (item != ml)
						{
							item.Ordinal += 1;
						}
					}
					((ObservableCollection<MessageList>)MessageLists.SourceCollection).Insert(0, ml);
					// Each sub-case ends with the new list active; playback is stopped and
					// restarted only when it was running.
					if (!App.Registration.RegisteredApp)
					{
						if (this.MessageListsExhibitor != null)
						{
							if (this.MessageListsExhibitor.ActiveMessageList != null)
							{
								if (this.MessageListsExhibitor.PlayingMessageList)
								{
									this.MessageListsExhibitor.StopPlayingLists(false);
									this.MessageListsExhibitor.ActiveMessageList = ml;
									this.MessageListsExhibitor.PlayLists();
								}
								else
								{
									this.MessageListsExhibitor.ActiveMessageList = ml;
								}
							}
							else
							{
								this.MessageListsExhibitor.ActiveMessageList = ml;
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Edits the selected list in a modal dialog. A list already in edition is refused, and
		/// playback is paused around the dialog and resumed afterwards. The child-changed and dirty
		/// flags are cleared both before and after the dialog.
		/// </summary>
		void CommandEditMsgList_Executed(object e)
		{
			try
			{
				if (MessageLists.CurrentItem != null)
				{
					if (((MessageList)MessageLists.CurrentItem).InEdition)
					{
						Util.MessageBox("Esta mensagem já está sendo editada.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
						return;
					}
					// Resuming after the dialog depends on this value; the second
					// StartStopPlayingMessages call starts playback because the first one stopped
					// it.
					bool bPlayList = this.MessageListsExhibitor.PlayingMessageList;
					if (bPlayList)
					{
						StartStopPlayingMessages();
					}
					MsgListEdit mle = new MsgListEdit();
					((MessageList)MessageLists.CurrentItem).BeginEdit();
					mle.DataContext = MessageLists.CurrentItem;
					((MessageList)MessageLists.CurrentItem).MarkChildChanged(false);
					((MessageList)MessageLists.CurrentItem).MarkDirty(false);
					// Blocks until the editor closes.
					mle.ShowDialog();
					((MessageList)MessageLists.CurrentItem).MarkChildChanged(false);
					((MessageList)MessageLists.CurrentItem).MarkDirty(false);
					if (bPlayList)
					{
						StartStopPlayingMessages();
					}
				}
				else
				{
					Util.MessageBox("Faltando selecionar uma programação da lista.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
				}

			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		void CommandDelMsgList_Executed(object e)
		{
			try
			{
				// The current item of the view is the selection; nothing selected shows a message
				// and returns.
				MessageList ml = MessageLists.CurrentItem as MessageList;
				if (ml == null)
				{
					Util.MessageBox("Faltando selecionar uma programação da lista.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				// Only an explicit No cancels; the checks for edition and playback come after the
				// confirmation.
				if (Util.MessageBox("Tem certeza de que deseja excluir a programação selecionada?", App.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None) == MessageBoxResult.No)
				{
					return;
				}
				if (ml.InEdition)
				{
					Util.MessageBox("Esta mensagem está sendo editada. Cancele a sua edição antes de exclui-la.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				if (ml.Playing)
				{
					Util.MessageBox("Esta mensagem está sendo exibida. Interrompa a exibição de mensagens antes de exclui-la.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				// Deletes the list row by Id from the user database.
				string qry = "Delete * From MessageLists Where Id=" + ml.Id.ToString();
				App.Connection.Open();
				OleDbCommand oCommand = new OleDbCommand(qry, App.Connection);
				oCommand.CommandType = CommandType.Text;
				int nRowsAffected = oCommand.ExecuteNonQuery();
				// Zero rows is an error only if the row still exists; a row already gone counts as
				// deleted.
				if (nRowsAffected == 0)
				{
					qry = "Select * From MessageLists Where Id=" + ml.Id.ToString();
					oCommand.CommandText = qry;
					OleDbDataReader oRS = oCommand.ExecuteReader();
					if (oRS.Read())
					{
						oRS.Close();
						throw new LocalHandledException("Erro na exclusão de programação.");
					}
					oRS.Close();
				}
				// Removing through the view removes the list from its source collection.
				MessageLists.Remove(ml);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
			finally
			{
				// Closes the shared connection whatever the outcome.
				if (App.Connection.State == ConnectionState.Open)
				{
					App.Connection.Close();
				}
			}
		}

		/// <summary>
		/// Asks the view to hide the main window, passing this view model in the request.
		/// </summary>
		void CommandClose_Executed(object e)
		{
			try
			{
				GenericInteractionRequestEventArgs interactionRequestArgs = new GenericInteractionRequestEventArgs(this, ModalityType.None, "", InteractionRequestType.HideMainWindow);
				MessageListsNotification.Raise(interactionRequestArgs);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Stops the screen-saver monitor and any playing lists, then shuts the application down
		/// with exit code 0. The finally block requests shutdown again so the application still
		/// exits when an earlier step threw.
		/// </summary>
		void CommandExit_Executed(object e)
		{
			try
			{
				ScreenSaverMonitor.StopMonitoring();
				if (this.MessageListsExhibitor.PlayingMessageList)
				{
					this.MessageListsExhibitor.StopPlayingLists(false);
				}
				App.Current.Shutdown(0);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
			finally
			{
				Application.Current.Shutdown(0);
			}

		}
		/// <summary>
		/// Builds the reader window under the busy cursor, places it at the top-left corner and
		/// shows it modally after the cursor has been restored.
		/// </summary>
		void CommandRapidReading_Executed(object args)
		{
			try
			{
				ReaderVw oW;
				using (WpfHourGlass hg = new WpfHourGlass())
				{
					oW = new ReaderVw();
					oW.Left = 0;
					oW.Top = 0;
				}
				oW.ShowDialog();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandRapidReading(object args) { return true; }

		/// <summary>
		/// Opens the manual file through the shell, like CommandAboutRapidReading_Executed.
		/// </summary>
		void CommandHelp_Executed(object e)
		{
			try
			{
				Process.Start(App.PathManual);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		void CommandHelpAbout_Executed(object e)
		{
		}

		public RelayCommand CommandRemovePassword
		{
			get { return commandRemovePassword; }
		}

		/// <summary>
		/// Removes the protection password: there must be one, the user must type it and confirm,
		/// and then every row of table Psw is deleted. App.UserPassword is cleared only after the
		/// deletion has been verified.
		/// </summary>
		void CommandRemovePassword_Executed(object args)
		{
			OleDbDataReader oSubRS = null;
			try
			{
				if (App.UserPassword == null)
				{
					Util.MessageBox("Não há senha de proteção dos dados definida no momento.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				// Same gate as elsewhere: cancel or blank returns quietly, a wrong password shows
				// a message.
				string pwd = App.MainModel.AskForProtectionPassword();
				if (pwd.Trim().Length == 0)
					return;
				if (pwd != App.UserPassword.Password)
				{
					Util.MessageBox("Senha informada incorreta.", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					return;
				}
				if (Util.ShowMsgBox(GenericInteractionNotification, "Confirma que deseja remover a senha de proteção dos dados?", App.AppTitle, InteractionMsgboxButton.YesNo, MessageBoxImage.Question, InteractionMsgboxButton.No, ModalityType.Global) == InteractionMsgboxButton.No)
				{
					return;
				}
				string qry = "Delete * From Psw";
				App.Connection.Open();
				OleDbCommand oCommand = new OleDbCommand(qry, App.Connection);
				oCommand.CommandType = CommandType.Text;
				int nRowsAffected = oCommand.ExecuteNonQuery();
				// Zero rows counts as a failure only if Psw still holds a row.
				if (nRowsAffected == 0)
				{
					qry = "Select * from Psw";
					oCommand.CommandText = qry;
					oSubRS = oCommand.ExecuteReader();
					if (oSubRS.Read())
					{
						oSubRS.Close();
						throw new LocalHandledException("Erro na remoção de senha de proteção dos dados.");
					}
					oSubRS.Close();
				}
				// Clearing the in-memory password disables the password gates in the other
				// handlers.
				App.UserPassword = null;
				Util.MessageBox("Senha de proteção dos dados removida com sucesso!", App.StdMsgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
			finally
			{
				// Closes the verification reader and the shared connection on every path.
				if (oSubRS != null && !oSubRS.IsClosed)
				{
					oSubRS.Close();
				}
				if (App.Connection.State == ConnectionState.Open)
				{
					App.Connection.Close();
				}
			}
		}
		/// <summary>
		/// Always enabled.
		/// </summary>
		bool CanExecute_CommandRemovePassword(object args) { return true; }

		/// <summary>
		/// Hosts a language crossword generator in a generic window, using it as both DataContext
		/// and Content, and shows it without blocking at the top-left corner.
		/// </summary>
		void CommandCrossWordId_Executed(object e)
		{
			try
			{
				DataTemplateVw dataTemplateVw = new DataTemplateVw();
				CrossWordGenerator crossWordGenerator = new CrossWordGenerator(CrowssWordType.Languages);
				dataTemplateVw.DataContext = crossWordGenerator;
				dataTemplateVw.Content = crossWordGenerator;
				dataTemplateVw.WindowState = WindowState.Normal;
				dataTemplateVw.Left = 0;
				dataTemplateVw.Top = 0;
				dataTemplateVw.Show();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		void CommandCrossWordThemas_Executed(object e)
		{
		}

		/// <summary>
		/// Opens the idiom tests window without blocking.
		/// </summary>
		void CommandTestsId_Executed(object e)
		{
			try
			{
				IdiomsTests grid = new IdiomsTests();
				grid.Show();
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		void CommandTestsThemas_Executed(object e)
		{
		}

		void CommandVideosIniciando_Executed(object e)
		{
		}

		void CommandVideosNovasProgs_Executed(object e)
		{
		}

		void CommandVideosIdiomas_Executed(object e)
		{
		}

		void CommandUsers_Executed(object e)
		{
		}

		/// <summary>
		/// Builds the view over a new collection source and fills it from the MessageLists table in
		/// Ordinal order. Each list is marked clean and not new; the view is sorted by Ordinal and
		/// selection changes refresh command states. Errors go to Util.ThrowProcError, and the
		/// finally block closes the connection.
		/// </summary>
		private void LoadMessageLists()
		{
			try
			{
				MyCollectionViewSource<MessageList> datasource = new MyCollectionViewSource<MessageList>();
				// Assigning first sets the field, so the MessageLists reads in the loop below do
				// not start another load.
				MessageLists = new ListCollectionView(datasource.Source);

				string qry = "Select Id, Title, Ordinal, Active, [Key], Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, AuthorId From MessageLists ORDER BY Ordinal";
				App.Connection.Open();
				// Read with the shared App.Connection opened just above.
				OleDbDataReader oRS = Util.GetDataReader(qry);
				while (oRS.Read())
				{
					MessageList ml = new MessageList();
					// Column indices follow the SELECT list: 0 Id, 1 Title, 2 Ordinal, 3 Active, 4
					// Key, 5 to 11 Monday to Sunday, 12 AuthorId.
					ml.Id = oRS.GetInt32(0);
					ml.Title = oRS.GetString(1);
					ml.Ordinal = oRS.GetInt32(2);
					ml.Active = oRS.GetBoolean(3);
					ml.Key = oRS.GetString(4);
					ml.Monday = oRS.GetBoolean(5);
					ml.Tuesday = oRS.GetBoolean(6);
					ml.Wednesday = oRS.GetBoolean(7);
					ml.Thursday = oRS.GetBoolean(8);
					ml.Friday = oRS.GetBoolean(9);
					ml.Saturday = oRS.GetBoolean(10);
					ml.Sunday = oRS.GetBoolean(11);
					//Load data
					if (!oRS.IsDBNull(12))
						((IAuthorData)ml).AuthorId = oRS.GetString(12);
					// Flags are reset after all properties are set, so a freshly loaded list is
					// neither dirty nor new.
					ml.Parent = this;
					ml.MarkDirty(false);
					ml.MarkNew(false);
					((ObservableCollection<MessageList>)MessageLists.SourceCollection).Add(ml);
				}
				oRS.Close();
				App.Connection.Close();
				// Hooked here once per built view; a view dropped and rebuilt gets its own
				// handler.
				MessageLists.CurrentChanged += new EventHandler(OnCurrentChanged);
				MessageLists.SortDescriptions.Clear();
				// The view orders by Ordinal, so changes to Ordinal decide where a list appears
				// after the next re-sort.
				MessageLists.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
			}
			catch (Exception exc)
			{
				Util.ThrowProcError(exc, MethodBase.GetCurrentMethod());
			}
			finally
			{
				if (App.Connection.State == ConnectionState.Open)
				{
					App.Connection.Close();
				}
			}
		}
		void OnCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Makes WPF re-query CanExecute, so the move-up and move-down buttons follow the selected
		/// list.
		/// </summary>
		void OnCurrentChanged(object sender, EventArgs e)
		{
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Moves one list one step up or down. All lists are renumbered 0 to n-1 by their view
		/// position, m's ordinal moves by one, and the neighbour it passes moves the other way. The
		/// sort is then reapplied and m reselected. newOrdinal only tells the direction; the step
		/// is always one.
		/// </summary>
		private void UpdateOrdinals(MessageList m, int newOrdinal)
		{
			try
			{
				//Determina números de ordinal a partir de 0 na coleção
				int nOldOrdinal = m.Ordinal;
				// Renumbering first removes gaps or ties, so the arithmetic below works on
				// positions 0 to n-1.
				for (int i = 0; i < MessageLists.Count; i++)
				{
					((MessageList)MessageLists.GetItemAt(i)).Ordinal = i;
				}
				// Direction comes from comparing the requested ordinal with the one m had before
				// renumbering.
				if (newOrdinal > nOldOrdinal) //mandou descer
				{
					nOldOrdinal = m.Ordinal;
					// Recomputed from m's renumbered position: with lists A 0, B 1, C 2 and B
					// moving down, old is 1 and new is 2.
					newOrdinal = nOldOrdinal + 1;
					//Após descer, o ordinal aumenta em um
					m.Ordinal += 1;
				}
				else //mandou subir
				{
					nOldOrdinal = m.Ordinal;
					newOrdinal = nOldOrdinal - 1;
					//Após subir, o ordinal diminui um    
					m.Ordinal -= 1;
				}
				//Atualiza os demais ordinais
				foreach (MessageList m1 in MessageLists)
				{
					if (m1 != m)
					{
						if (newOrdinal > nOldOrdinal) //mandou descer
						{
							if (m1.Ordinal > nOldOrdinal && m1.Ordinal <= newOrdinal)
							{
								m1.Ordinal -= 1;
							}
						}
						else
						{
							if (m1.Ordinal < nOldOrdinal && m1.Ordinal >= newOrdinal)
							{
								m1.Ordinal += 1;
							}
						}
					}
				}
				// Resetting the sort description makes the view re-sort by the new Ordinal values.
				MessageLists.SortDescriptions.Clear();
				MessageLists.SortDescriptions.Add(new SortDescription("Ordinal", ListSortDirection.Ascending));
				// Keeps the moved list selected after the re-sort.
				m.IsSelected = true;
			}
			catch (Exception exc)
			{
				Util.ThrowProcError(exc, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Moves the selected list one place down; the last list, ordinal Count - 1, stays where it
		/// is.
		/// </summary>
		void CommandMoveToLower_Executed(object args)
		{
			try
			{
				MessageList m = MessageLists.CurrentItem as MessageList;
				if (m != null && m.Ordinal < MessageLists.Count - 1)
				{
					UpdateOrdinals(m, m.Ordinal + 1);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Enabled only for a selected list that is not last; with 3 lists, ordinals 0 and 1
		/// qualify and 2 does not.
		/// </summary>
		bool CanExecute_CommandMoveToLower(object args)
		{
			try
			{
				MessageList m = MessageLists.CurrentItem as MessageList;
				if (m != null)
				{
					if (m.Ordinal < MessageLists.Count - 1)
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
				return false;
			}
		}

		/// <summary>
		/// Moves the selected list one place up and scrolls it into view. args is expected to be
		/// the ListView showing the lists.
		/// </summary>
		void CommandMoveToUpper_Executed(object args)
		{
			try
			{
				ListView oLv = args as ListView;
				MessageList m = MessageLists.CurrentItem as MessageList;
				if (m != null && m.Ordinal > 0)
				{
					UpdateOrdinals(m, m.Ordinal - 1);
					oLv.ScrollIntoView(m);
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}
		/// <summary>
		/// Enabled only for a selected list that is not already first, that is with Ordinal above
		/// 0.
		/// </summary>
		bool CanExecute_CommandMoveToUpper(object args)
		{
			try
			{
				MessageList m = MessageLists.CurrentItem as MessageList;
				if (m != null)
				{
					if (m.Ordinal > 0)
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
				return false;
			}
		}
		#endregion //RelayCommands
	}
}
