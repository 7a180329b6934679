/*
 * Code-behind for the main window, which runs the tray icon, the announcement and banner display,
 * window visibility and the saved zoom value. Window_Loaded builds a tray icon whose menu starts
 * or stops message playback, shows the window or exits, and keeps those items enabled to match the
 * exhibitor's PlayingMessageList flag. Binding validation errors bubbling up to the window are
 * turned into entries in a view model's UI error list. Closing only hides the window. After the
 * template is applied, a queued startup step restores the zoom slider, may start playback,
 * collapses the window and then may show it again, possibly after a password check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using ColorFont;
using ValdeRix.ViewModels;
using Microsoft.Win32;
using Forms = System.Windows.Forms;

namespace ValdeRix.Views
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		
		#region Propriedades

		/// <summary>
		/// Assigned in the constructor after InitializeComponent succeeds, so it refers to the most
		/// recently built window; it stays unchanged if initialization throws.
		/// </summary>
		public static MainWindow Instance { get; private set; }

		/// <summary>
		/// Set to true in this class when the window is collapsed for message list editing; while
		/// it is true, OnPropertyChanged keeps the tray "show window" item disabled even though the
		/// window is hidden.
		/// </summary>
		public static bool HiddenByMsgListEdit = false;

		/// <summary>
		/// The three tray menu items are stored as dependency properties defaulting to null; they
		/// stay null until Window_Loaded creates them, which is why OnPropertyChanged checks for
		/// null before using one.
		/// </summary>
		public System.Windows.Forms.MenuItem MenuStartPlayingMessages
		{
			get { return (System.Windows.Forms.MenuItem)GetValue(MenuStartPlayingMessagesProperty); }
			set { SetValue(MenuStartPlayingMessagesProperty, value); }
		}

		public System.Windows.Forms.MenuItem MenuStopPlayingMessages
		{
			get { return (System.Windows.Forms.MenuItem)GetValue(MenuStopPlayingMessagesProperty); }
			set { SetValue(MenuStopPlayingMessagesProperty, value); }
		}

		public System.Windows.Forms.MenuItem MenuShowMainWindow
		{
			get { return (System.Windows.Forms.MenuItem)GetValue(MenuShowMainWindowProperty); }
			set { SetValue(MenuShowMainWindowProperty, value); }
		}
		
		/// <summary>
		/// Created in Window_Loaded and disposed in Window_Closed; the setter only stores a value
		/// that differs from the current one.
		/// </summary>
		private Forms.NotifyIcon m_SystemTrayIcon = null;
		public Forms.NotifyIcon SystemTrayIcon
		{
			set
			{
				if (m_SystemTrayIcon != value)
				{
					m_SystemTrayIcon = value;
				}
			}

			get { return m_SystemTrayIcon; }
		}

		private TextBlock banner;
		public TextBlock Banner
		{
			get { return banner; }
			set { banner = value; }
		}

		#endregion

		#region inicializações
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MainWindow" /> class.
		/// </summary>
		public MainWindow()
		{
			try
			{
				// Initialize the component contained in the XAML file.
				InitializeComponent();

				// Set handlers
				this.Unloaded += new RoutedEventHandler(ControlBase_Unloaded);
				// ControlBase_Loaded registers the validation error handler, and
				// ControlBase_Unloaded removes it along with the exhibitor subscription.
				this.Loaded += new RoutedEventHandler(ControlBase_Loaded);

				Instance = this;
			}
			catch (Exception ex)
			{
				// Constructor failures are reported to the user instead of propagating, so the
				// window object still exists but may be incompletely built.
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		#endregion inicializações

		#region Visual Validation Processing

		/// <summary>
		/// Kept in a field so that Unloaded removes the same delegate instance that Loaded added.
		/// </summary>
		private RoutedEventHandler _objErrorEventRoutedEventHandler; 

		/// <summary>
		/// Event handler for Control.loaded event.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event arguments.</param>
		private void ControlBase_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Passing true as the last argument means the window receives Validation.Error
				// events even after a child element has marked them handled.
				_objErrorEventRoutedEventHandler = new RoutedEventHandler(ExceptionValidationErrorHandler);
				// Register Validation.Error attached event handler.
				this.AddHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler, true);
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Event handler for Control.Unloaded event.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event arguments.</param>
		private void ControlBase_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Detaching from MessageListsExhibitor matters because App.MainModel outlives the
				// window and would otherwise keep calling into it; any failure here is ignored.
				this.RemoveHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler);
				App.MainModel.MessageListsExhibitor.PropertyChanged -= MessageListsExhibitor_PropertyChangedEventHandler;
				_objErrorEventRoutedEventHandler = null;
			}
			catch
			{ }
		}

		///<summary>
		/// Event handler for Validation Error.
		///</summary>
		///<param name="sender">Event source.</param>
		///<param name="e">Event arguments.</param>
		private void ExceptionValidationErrorHandler(object sender, RoutedEventArgs e)
		{
			try
			{
				// Assumes every Validation.Error event carries ValidationErrorEventArgs; a
				// different type throws and is swallowed by the catch at the end.
				var validationEventArgs = (ValidationErrorEventArgs)e;
				ViewModelBase vm = DataContext as ViewModelBase;

				var errorBindingExpression = (BindingExpression)validationEventArgs.Error.BindingInError;
                string errorField;

                // Bindings with no data item are skipped, so they never add or remove UI errors.
                if (errorBindingExpression.DataItem == null) // não é para registrar errors quanto a esse binding
                    return;

                // The error key is the data item's ToString text paired with the friendly field
                // name; add and remove must produce the same pair to match.
                errorField = errorBindingExpression.DataItem.ToString();
                // The binding's own data item wins as the target view model when it is a
                // ViewModelBase; otherwise the window's DataContext is used.
                vm = errorBindingExpression.DataItem as ViewModelBase ?? vm;
                // The binding path, for example "Interval", is passed to GetPropertyFriendlyName
                // to get the label shown in messages.
                string friendlyFieldName = errorBindingExpression.ParentBinding.Path.Path;
                friendlyFieldName = vm.GetPropertyFriendlyName(friendlyFieldName);

				StringBuilder Message = new StringBuilder(1024);

				// Only errors from ExceptionValidationRule build a message; errors from any other
				// rule lead only to the removal below.
				if (validationEventArgs.Error.RuleInError is ExceptionValidationRule)
                {
                    if (vm != null)
                    {
                        // Every current exception-rule error on the source element adds one line
                        // of the form "<friendly name> tem erro <text>", using the inner
                        // exception's message when there is one and ErrorContent otherwise.
                        IEnumerable<ValidationError> errors = Validation.GetErrors((DependencyObject)validationEventArgs.OriginalSource);

                        foreach (ValidationError error in errors)
                        {
                            if (error.RuleInError is ExceptionValidationRule)
                            {
                                Message.AppendFormat("{0} tem erro ", friendlyFieldName);
                                if (error.Exception == null || error.Exception.InnerException == null)
                                    Message.AppendLine(error.ErrorContent.ToString());
                                else
                                    Message.AppendLine(error.Exception.InnerException.Message);
                            }
                        }

                        // Added stores the accumulated message, Removed drops the entry by key,
                        // and any other action value is reported through ThrowProcError, which the
                        // outer catch then swallows.
                        if (validationEventArgs.Action == ValidationErrorEventAction.Added)
                        {
                            vm.AddUIValidationError(new UIValidationError(errorField, friendlyFieldName, Message.ToString()));
                        }
                        else if (validationEventArgs.Action == ValidationErrorEventAction.Removed)
                        {
                            vm.RemoveUIValidationError(errorField, friendlyFieldName);
                        }
                        else
                        {
                            Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentOutOfRangeException("Action", validationEventArgs.Action, "Action value was not programmed."), MethodBase.GetCurrentMethod());
                        }
                    }
                }
                else
                {
                    // When a non-exception rule adds an error, any exception-based entry recorded
                    // for the same key is removed.
                    if (validationEventArgs.Action == ValidationErrorEventAction.Added)
                    {
                        vm.RemoveUIValidationError(errorField, friendlyFieldName);
                    }
                }
            }
            catch (Exception)
            { }
        }
		#endregion

		public TabControl MainTab
		{
			get { return (TabControl)GetValue(MainTabProperty); }
			set { SetValue(MainTabProperty, value); }
		}

		public static readonly DependencyProperty MenuStartPlayingMessagesProperty = DependencyProperty.Register("MenuStartPlayingMessages", typeof(Forms.MenuItem), typeof(MainWindow), new PropertyMetadata(null));
		public static readonly DependencyProperty MenuStopPlayingMessagesProperty = DependencyProperty.Register("MenuStopPlayingMessages", typeof(Forms.MenuItem), typeof(MainWindow), new PropertyMetadata(null));
		public static readonly DependencyProperty MenuShowMainWindowProperty = DependencyProperty.Register("MenuShowMainWindow", typeof(Forms.MenuItem), typeof(MainWindow), new PropertyMetadata(null));
		public static readonly DependencyProperty MainTabProperty = DependencyProperty.Register("MainTab", typeof(TabControl), typeof(MainWindow), new PropertyMetadata(null));

		#region Système Tray Icon and Controls

		/// <summary>
		/// Order matters: the menu items must exist before their Enabled flags are set from the
		/// current playback state further down.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				mnuUnresgiter.Click += mnuUnregister_Click;

				// === Symtem Tray Icon
				SystemTrayIcon = new Forms.NotifyIcon();
				SystemTrayIcon.DoubleClick += SystemTrayIcon_DoubleClick;

				SystemTrayIcon.ContextMenu = new Forms.ContextMenu();
				MenuStartPlayingMessages = new Forms.MenuItem("Iniciar exibição de mensagens", StartShowingMessages_Click);
				SystemTrayIcon.ContextMenu.MenuItems.Add(MenuStartPlayingMessages);
				MenuStopPlayingMessages = new Forms.MenuItem("Parar exibição de mensagens", StopShowingMessages_Click);
				SystemTrayIcon.ContextMenu.MenuItems.Add(MenuStopPlayingMessages);
				MenuShowMainWindow = new Forms.MenuItem("Exibir janela do ValdeRix ...", ExibirJanela_Click);
				SystemTrayIcon.ContextMenu.MenuItems.Add(MenuShowMainWindow);
				SystemTrayIcon.ContextMenu.MenuItems.Add(new Forms.MenuItem("Encerrar o ValdeRix", Exit_Click));

				// The icon is loaded from an embedded resource at 16 by 16 pixels.
				SystemTrayIcon.Icon = new System.Drawing.Icon(ValdeRix.Properties.Resources.SilentId, 16, 16);

				// Exibe no Tray, conforme configuração
				if (!Settings.Instance.StartInvisible)
				{
					SystemTrayIcon.Visible = true;
				}

				// This subscription is removed again in ControlBase_Unloaded.
				App.MainModel.MessageListsExhibitor.PropertyChanged += new PropertyChangedEventHandler(MessageListsExhibitor_PropertyChangedEventHandler);
				this.MenuStartPlayingMessages.Enabled = !App.MainModel.MessageListsExhibitor.PlayingMessageList;
				this.MenuStopPlayingMessages.Enabled = App.MainModel.MessageListsExhibitor.PlayingMessageList;
				// The "show window" item is enabled only while the window is not visible.
				this.MenuShowMainWindow.Enabled = (this.Visibility == Visibility.Visible ? false : true);

				// The announcement is queued on the dispatcher so its modal dialog opens after
				// loading has finished rather than inside the Loaded handler.
				if (!Settings.Instance.StartInvisible)
					Dispatcher.BeginInvoke(new Action<object>((o) => { MostraAnuncios(); }), new object[] { null });
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		

		
		/// <summary>
		/// An unregistered app with a non-empty AnnounceLinkNR always shows that page. Otherwise an
		/// announcement is shown only when both IdAnnounce and AnnounceLink are non-blank and the
		/// id is not already a line of announces.txt in a folder under local application data. The
		/// comparison is exact and untrimmed, and a missing file means the announcement is shown.
		/// </summary>
		private void MostraAnuncios()
		{
			try
			{
				if (!App.Registration.RegisteredApp && !string.IsNullOrEmpty(App.AnnounceLinkNR))
				{
					HtmlViewer frmViewer = new HtmlViewer()
					{
						IdAnnounce = String.Empty,
						URL = App.AnnounceLinkNR
					};
					frmViewer.ShowDialog();
				}
				else if (App.IdAnnounce != null && App.AnnounceLink != null && App.IdAnnounce.Trim().Length > 0 && App.AnnounceLink.Trim().Length > 0)
				{
					// Verifica se já foi exibido - o arquivo é sobreescrito quando uma nova chave é informada
					string fullFileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"Lorsavan\ValdeRix 4.0") + @"\announces.txt";
					if (File.Exists(fullFileName))
					{
						string[] ids = File.ReadAllLines(fullFileName);
						for (int i = 0; i < ids.Length; i++)
						{
							if (App.IdAnnounce == ids[i])
                                return;
						}
					}

					HtmlViewer frmViewer = new HtmlViewer();
					frmViewer.IdAnnounce = App.IdAnnounce;
					frmViewer.URL = App.AnnounceLink;
					frmViewer.ShowDialog();
				}
			}
			catch(Exception ex)
			{
				// Errors are passed on through ThrowProcError rather than shown here.
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// The first banner is chosen at random once, while BannerIndex is -1, and after that
		/// banners rotate in order. For example, with 3 banners and index 2, banner 2 is shown and
		/// the index wraps to 0. A null Banners array does nothing; an empty one makes the indexing
		/// throw, and that exception is swallowed.
		/// </summary>
		private void AddAdLinkTextblock()
		{
			try
			{
				if (App.Banners == null)
					return;
				
				if (App.BannerIndex == -1)
					App.BannerIndex = new Random((int)DateTime.Now.Ticks & 0x0000FFFF).Next(0, App.Banners.Length);

				// The old banner's click handler is removed first because banner Borders are
				// reused across calls, and re-adding one would otherwise attach the handler twice.
				// The inner catch ignores a child that is not a Border holding a TextBlock.
				if (AdPanel.Children.Count > 0)
				{
					try
					{
						((AdPanel.Children[0] as Border).Child as TextBlock).PreviewMouseLeftButtonDown -= AdLink_PreviewMouseLeftButtonDown;
					}
					catch
					{
					}
					AdPanel.Children.Clear();
				}

				// Each banner is expected to be a Border whose Child is a TextBlock carrying the
				// link in its Tag.
				AdPanel.Children.Add(App.Banners[App.BannerIndex]);
				(App.Banners[App.BannerIndex].Child as TextBlock).PreviewMouseLeftButtonDown += AdLink_PreviewMouseLeftButtonDown;

				if (App.BannerIndex < App.Banners.Length -1)
					App.BannerIndex++;
				else
					App.BannerIndex = 0;
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Only ExPropertyChangedEventArgs with SourceProperty set is acted on; plain
		/// PropertyChangedEventArgs are ignored.
		/// </summary>
		private void MessageListsExhibitor_PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				ExPropertyChangedEventArgs b = e as ExPropertyChangedEventArgs;
				if (b == null || !b.SourceProperty)
					return;

				if (e.PropertyName == "PlayingMessageList")
				{
					this.MenuStartPlayingMessages.Enabled = !App.MainModel.MessageListsExhibitor.PlayingMessageList;
					this.MenuStopPlayingMessages.Enabled = App.MainModel.MessageListsExhibitor.PlayingMessageList;
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// The base call comes first so WPF's own handling still runs. The null check covers
		/// visibility changes that happen before Window_Loaded has created the menu items.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			try
			{
				base.OnPropertyChanged(e);
				
				if (e.Property == Window.VisibilityProperty && this.MenuShowMainWindow != null)
					MenuShowMainWindow.Enabled = this.Visibility != Visibility.Visible && !HiddenByMsgListEdit;
			}
			catch (Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}

		private void SystemTrayIcon_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				MostrarJanela();
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		
		/// <summary>
		/// When a password is set, a blank answer cancels silently and a match shows the window
		/// maximized. A wrong answer shows a message and then asks the recovery question if one is
		/// set, or just shows the message if not. Without a password the window is shown directly.
		/// </summary>
		internal void MostrarJanela()
		{
			try
			{
				if (App.UserPassword != null)
				{
					string senha = App.MainModel.AskForProtectionPassword();

					if (senha.Trim().Length == 0)
						return;
					else if (senha == App.UserPassword.Password)
					{
						this.Visibility = Visibility.Visible;
						this.WindowState = System.Windows.WindowState.Maximized;
						this.Activate();

						// Queued at ApplicationIdle so the banner animation starts after the
						// window has been shown and laid out.
						Dispatcher.BeginInvoke(
							new Action<object>((o) =>
							{
								PlayBannerStoryBoard();
							}),
							DispatcherPriority.ApplicationIdle, new object[] { null });
					}
					else if (App.UserPassword.PasswordRecoveryQuestion.Trim().Length > 0)
					{
						Util.MessageBox("Senha informada incorreta. Caso a tenha esquecido, responda à pergunta a seguir para recuperá-la e tente novamente.", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);

						App.MainModel.AskPasswordRecoveryQuestion();
					}
					else
					{
						Util.MessageBox("Senha informada incorreta.", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
					}
				}
				else
				{
					this.Visibility = Visibility.Visible;
					this.WindowState = System.Windows.WindowState.Maximized;
					this.Activate();

					Dispatcher.BeginInvoke(
						new Action<object>((o) =>
						{
							PlayBannerStoryBoard();
						}),
						DispatcherPriority.ApplicationIdle, new object[] { null });
				}
			}
			catch(Exception ex)
			{
				Util.ThrowProcError(ex, MethodBase.GetCurrentMethod());
			}
		}
				
		/// <summary>
		/// Timeline on the banner TextBlock: Height grows from 0 to 25 during the first second, and
		/// Opacity runs from 25 down to 0 between 1 and 6 seconds, with most of the drop near the
		/// end. At 5.000 seconds Opacity is set to 1, and at 5.001 seconds Height goes to 0, which
		/// hides the bar. If no TextBlock is found, nothing runs; errors are swallowed.
		/// </summary>
		public void PlayBannerStoryBoard()
		{
			try
			{
				AddAdLinkTextblock();

				TextBlock txtBlockBanner = Util.FindChild<TextBlock>(AdPanel);

				if (txtBlockBanner == null)
					return;

				Storyboard StoryBoard;
				DoubleAnimation DblAni;

				StoryBoard = new Storyboard();
				DblAni = new DoubleAnimation();
				DblAni.From = 0;
				DblAni.To = 25;
				DblAni.Duration = TimeSpan.FromSeconds(1);
				Storyboard.SetTarget(DblAni, txtBlockBanner);
				Storyboard.SetTargetProperty(DblAni, new PropertyPath(TextBlock.HeightProperty));
				StoryBoard.Children.Add(DblAni);

				DblAni = new DoubleAnimation();
				// Starts at 1 second, once the height animation has finished.
				DblAni.BeginTime = new TimeSpan(0, 0, 0, 1);
				DblAni.From = 25;
				DblAni.To = 0.0;
				DblAni.Duration = TimeSpan.FromSeconds(5);
				DblAni.AccelerationRatio = 0.99;
				Storyboard.SetTarget(DblAni, txtBlockBanner);
				Storyboard.SetTargetProperty(DblAni, new PropertyPath(TextBlock.OpacityProperty));
				StoryBoard.Children.Add(DblAni);

				DblAni = new DoubleAnimation();
				// 5000 milliseconds, which is the 5 second mark.
				DblAni.BeginTime = new TimeSpan(0, 0, 0, 0, 5000);
				DblAni.To = 1.0;
				DblAni.Duration = TimeSpan.FromMilliseconds(1);
				Storyboard.SetTarget(DblAni, txtBlockBanner);
				Storyboard.SetTargetProperty(DblAni, new PropertyPath(TextBlock.OpacityProperty));
				StoryBoard.Children.Add(DblAni);

				// apaga a barra de propaganda
				DblAni = new DoubleAnimation();
				DblAni.BeginTime = new TimeSpan(0, 0, 0, 5, 1); // 5 segundos e 1 milisegundo
				DblAni.To = 0.0;
				DblAni.Duration = TimeSpan.FromMilliseconds(1);
				Storyboard.SetTarget(DblAni, txtBlockBanner);
				Storyboard.SetTargetProperty(DblAni, new PropertyPath(TextBlock.HeightProperty));
				StoryBoard.Children.Add(DblAni);

				StoryBoard.Begin();
			}
			catch
			{ }
		}

		

		#region tray icon menu

		private void ExibirJanela_Click(object sender, EventArgs e)
		{
			try
			{
				MostrarJanela();
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Both playback menu handlers call the same StartStopPlayingMessages and then read
		/// PlayingMessageList; only if playback actually stopped are this item disabled and Start
		/// enabled. The PropertyChanged handler may make the same change.
		/// </summary>
		private void StopShowingMessages_Click(object sender, EventArgs e)
		{
			try
			{
				App.MainModel.StartStopPlayingMessages();
				
				Forms.MenuItem objMenu = sender as Forms.MenuItem;
                if (objMenu != null && !App.MainModel.MessageListsExhibitor.PlayingMessageList)
				{
					objMenu.Enabled = false;
					MenuStartPlayingMessages.Enabled = true;
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Mirror of the Stop handler: the items are switched only if playback is now running.
		/// </summary>
		private void StartShowingMessages_Click(object sender, EventArgs e)
		{
			try
			{
				App.MainModel.StartStopPlayingMessages();

				Forms.MenuItem objMenu = sender as Forms.MenuItem;
                if (objMenu != null && App.MainModel.MessageListsExhibitor.PlayingMessageList)
				{
					objMenu.Enabled = false;
					MenuStopPlayingMessages.Enabled = true;
				}
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		#endregion tray icon menu

		#endregion Sistem Tray Icon and Controls
		
		

		#region Configurações

		/// <summary>
		/// The dialog opens with the current message font, and the setting is replaced only when
		/// the dialog returns true with a non-null font.
		/// </summary>
		private void btnDefaultFont_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ColorFontDialog objDialog = new ColorFontDialog();
				objDialog.Owner = this;
                objDialog.Font = Settings.Instance.MsgFont;
                
                if (objDialog.ShowDialog() == true)
                {
                    FontInfo font = objDialog.Font;
                    if (font != null)
                    {
                        Settings.Instance.MsgFont = font;
                    }
                }
            }
            catch (Exception ex)
            {
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

		
        
        /// <summary>
        /// The slider value is a percentage, so 150 gives a scale of 1.5 on both axes. Changes
        /// while MainContent is not visible are not applied.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (MainContent.IsVisible)
                {
                    ScaleTransform objScaleTransform =
                        new ScaleTransform(e.NewValue / 100, e.NewValue / 100);
                    MainContent.LayoutTransform = objScaleTransform;
                }
            }
            catch (Exception ex)
            {
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        private void btnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Settings.Instance.LoadDefaults();
            }
            catch (Exception ex)
            {
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

		#region Exit

		/// <summary>
		/// The screen saver monitor is stopped before the application shuts down.
		/// </summary>
		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ScreenSaverMonitor.StopMonitoring();
				Application.Current.Shutdown();
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

        /// <summary>
        /// The tray "exit" item runs btnExit's Command instead of calling btnExit_Click; if that
        /// button has no command, the resulting exception is shown as an error.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
			try
			{
				btnExit.Command.Execute(this);
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
        }

		#endregion Exit

		#region configurações gerais
		
        private void btnSaveGenConfigs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Save is called with null; a confirmation message follows only if it does not
                // throw.
                Settings.Instance.Save(null);

                var message = "As configurações foram salvas com sucesso!";
                Util.MessageBox(message, "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
            }
            catch (Exception ex)
            {
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }
        
		#endregion configurações gerais

		#endregion Configurações
		
        
        private void SerializeTextblock()
        {
        }
        private void RecriateTextblock()
        {
        }

        /// <summary>
        /// Closing is always cancelled and the window only collapses, so the window stays alive and
        /// the process ends only through Application.Current.Shutdown.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
			try
			{
				e.Cancel = true;
				this.Visibility = Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
        }

        /// <summary>
        /// Two steps are queued: HandleStartup at Normal priority, then
        /// InitilizeCanSetRulesNotFirstRun at ApplicationIdle. Normal is dispatched before
        /// ApplicationIdle, so the flag is set after startup work.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            try
            {
                MainTab = MainTabControl;

				Dispatcher.BeginInvoke(new Action<object>((o) => { HandleStartup(); }), DispatcherPriority.Normal, new object[] { null });

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action<object>(InitilizeCanSetRulesNotFirstRun), new object[] { null });
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
        }

        /// <summary>
        /// The zoom value is restored from ResizeSliderValues using the DataContext's type name as
        /// the key; any failure there, such as a null DataContext, is ignored.
        /// </summary>
        private void HandleStartup()
        {
            
            #region configura o slider de resize 

            try
            {
                string key = DataContext.GetType().Name;
                if (Settings.Instance.ResizeSliderValues.ContainsKey(key))
                {
					MainSlider.Value = Settings.Instance.ResizeSliderValues[key];
                }
            }
            catch { }

            #endregion configura o slider de resize 

            if (Settings.Instance.StartPlaying)
            {
				RegistryKey RunKey = null;

				try
				{
					// If starting playback fails, the error is shown, the window is hidden and the
					// application shuts down, skipping the rest of startup.
					App.MainModel.MessageListsExhibitor.PlayLists();
				}
				catch (Exception ex)
				{
					Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
					Visibility = Visibility.Collapsed;
					Application.Current.Shutdown();
					return;
				}
				finally
				{
					if (RunKey != null)
						RunKey.Close();
				}
			}

			// The window always ends startup collapsed; it becomes visible again only through
			// MostrarJanela.
			Visibility = Visibility.Collapsed;

			if(String.IsNullOrEmpty(App.StartupMode))
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action<object>((o) => { ExibirJanela_Click(null, null); }), DispatcherPriority.Normal, new object[] { null });
        }

        /// <summary>
        /// Throws, and reports the error, if DataContext is not a ViewModelBase.
        /// </summary>
        private void InitilizeCanSetRulesNotFirstRun(object dummy)
        {
            try
            {
                ((ViewModelBase) DataContext).CanSetRulesNotFirstRun = true;
            }
            catch (Exception ex)
            {
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Stops the monitor, disposes the tray icon and stores the slider value under the
        /// DataContext type name. Settings are marked dirty only for a new key or a changed value;
        /// for example, a stored 100 with the slider at 120 is replaced, while an equal value is
        /// left alone. Nothing is written to disk here.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
			try
			{
				ScreenSaverMonitor.StopMonitoring();

				if (SystemTrayIcon != null)
				{
					SystemTrayIcon.Dispose();
				}

				string key = DataContext.GetType().Name;
				if (Settings.Instance.ResizeSliderValues.ContainsKey(key))
				{
					if (Settings.Instance.ResizeSliderValues[key].CompareTo(MainSlider.Value) != 0)
					{
						// Remove followed by Add replaces the stored value for the key.
						Settings.Instance.ResizeSliderValues.Remove(key);
						Settings.Instance.ResizeSliderValues.Add(key, MainSlider.Value);
                        Settings.Instance.MarkDirty(true);
                    }
				}
				else
				{
					Settings.Instance.ResizeSliderValues.Add(key, MainSlider.Value);
					Settings.Instance.MarkDirty(true);
				}
            }
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
        }

		private void MenuAbout_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                frmAbout f = new frmAbout();
                f.ShowDialog();
            }
            catch (Exception ex)
            {
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// The clicked TextBlock's Tag is handed to Process.Start as a link; a null Tag throws and
		/// is shown as an error.
		/// </summary>
		private void AdLink_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
                Process.Start(new ProcessStartInfo((sender as TextBlock).Tag.ToString()));
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}

		/// <summary>
		/// No error handling: the flag is set before hiding, so OnPropertyChanged keeps the tray
		/// "show window" item disabled.
		/// </summary>
		private void btnNewMsgList_Click(object sender, RoutedEventArgs e)
		{
			ValdeRix.Views.MainWindow.HiddenByMsgListEdit = true;
			Visibility = Visibility.Collapsed;
		}
		
		// modal dialog
		private void mnuUnregister_Click(object sender, RoutedEventArgs e)
		{
			try
			{
                if (App.Registration.RegistrationName != null && App.Registration.RegistrationName.Length > 0 && 
                        App.Registration.RegistrationName.Trim().ToLower() != "sem registro")
                {
					if (MessageBox.Show("Tem certeza de que pretende desregistrar o programa, porque, após efetuar esta operação, sua chave de registro não poderá ser usada mais em nenhum computador para registrar o Valderix 4.0?", "Lorsavan - ValdeRix 4.0", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
						return;
                    
					App.Registration.Unregister();

					Desregistro frm = new Desregistro();
					frm.Key = App.Registration.Id;
					frm.ShowInTaskbar = true;
					frm.ShowDialog();
				}
				else
					Util.MessageBox("Este programa não está registrado.", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
			}
			catch (Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		}
	}
}
