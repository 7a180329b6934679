/*
 * Holds the application's shared static state and drives its lifetime. Main lets only the first
 * instance run. OnStartup prepares data files and connection strings, checks or adds schema, and
 * loads registration, password and theme. It then builds the main view model and window, and may
 * start a web request whose XML reply ConsumeData turns into registration changes, announce links
 * and banner bytes. Connection and ResConnection are single lazily built connections that the data
 * routines open and close around each use, so they must be closed when one starts. Private
 * routines rewrite, split, key or compare resource tables, and OnExit offers to save changes.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Net;
using System.Collections.Generic;
using System.Collections;
using ValdeRix.ViewModels;
using System.ComponentModel;
using Microsoft.Shell;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Windows.Ink;
using System.Drawing.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using ValdeRix.Views;

namespace ValdeRix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Lock object shared by the add and remove accessors of PropertyChanged, so two threads
        /// subscribing at once cannot each combine onto the same old delegate and lose one of the
        /// handlers.
        /// </summary>
        static object objlock = new object();

        /// <summary>
        /// Multicast delegate behind the static PropertyChanged event; null while nobody is
        /// subscribed. Combine and Remove return new delegates, so the field is replaced rather
        /// than changed in place, which is what lets RaisePropertyChanged work from a copy without
        /// taking the lock.
        /// </summary>
        static PropertyChangedEventHandler PropertyChangedHandlers = null;
        /// <summary>
        /// Static change notification for App's static properties, raised by the Registration
        /// setter. Handlers receive a null sender, since no instance is involved, and an
        /// ExPropertyChangedEventArgs carrying the property name.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                lock (objlock)
                {
                    PropertyChangedHandlers = (PropertyChangedEventHandler)System.Delegate.Combine(PropertyChangedHandlers, value);
                }
            }
            remove
            {
                lock (objlock)
                {
                    PropertyChangedHandlers = (PropertyChangedEventHandler)System.Delegate.Remove(PropertyChangedHandlers, value);
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with a null sender. Any exception thrown by a handler is
        /// swallowed here, so a failing subscriber never reaches the setter that raised the event;
        /// with a multicast delegate, though, the handlers after the failing one in the list are
        /// not called for that change.
        /// </summary>
        protected static void RaisePropertyChanged(string PropertyName, bool fromProperty)
        {
            try
            {
                PropertyChangedEventHandler ph;
                // Copying the field first means a concurrent remove that sets it to null between
                // the check and the call cannot cause a NullReferenceException; the copy keeps the
                // invocation list as it was at this moment.
                ph = PropertyChangedHandlers;
                if ((ph != null))
                {
                    // Both branches build the same event args apart from the flag, so the flag
                    // passed on is exactly fromProperty.
                    if ((fromProperty == false))
                    {
                        ph(null, new ExPropertyChangedEventArgs(PropertyName, false));
                    }
                    else
                    {
                        ph(null, new ExPropertyChangedEventArgs(PropertyName, true));
                    }

                }

            }
            catch
            {
            }
        }


        public static string AuthorId { get; set; }
        /// <summary>
        /// Public backing field: writing it directly skips the notification that the Registration
        /// setter raises.
        /// </summary>
        public static RegData registration = null;
        /// <summary>
        /// Assigned in OnStartup from RegData.LoadRegistrationInfo; the internal setter raises
        /// PropertyChanged with the name Registration and fromProperty true, even when the same
        /// object is assigned again.
        /// </summary>
        public static RegData Registration
        {
            get
            {
                return registration;
            }
            internal set
            {
                registration = value;
                App.RaisePropertyChanged("Registration", true);
            }
        }

        /// <summary>
        /// Set by OnStartup; DBFileName lives in the per-user local data folder, while WorkDBFile
        /// and DBResFileName live in the shared common data folder.
        /// </summary>
        public static string WorkDBFile { get; set; }
        public static string DBFileName { get; set; }
        public static string DBResFileName { get; set; }
        public static string WorkConnectionString { get; set; }
        /// <summary>
        /// ConnectionString and ResConnectionString are each read once, when Connection or
        /// ResConnection is first built; changing them afterwards does not affect the connection
        /// object already created.
        /// </summary>
        public static string ConnectionString { get; set; }
        public static string ResConnectionString { get; set; }

        /// <summary>
        /// Loaded at startup by UserPassword.Load. When it is not null, a second launch of the
        /// program must supply this password before the main window is brought back.
        /// </summary>
        public static UserPassword UserPassword { get; set; }

        public static UserData User { get; set; }
        
        /// <summary>
        /// First command-line argument given to the first instance, or null when it was started
        /// with none; arguments passed to later launches are not stored here.
        /// </summary>
        public static string StartupMode { get; set; }

        /// <summary>
        /// Raw bytes decoded from the Banners element of the server reply. PegaBanners expects them
        /// to be a serialized List of byte arrays, each itself a serialized AdTextBlockConfig, the
        /// same layout CriaPacoteDeBanners writes.
        /// </summary>
        public static byte[] BannersData;

        /// <summary>
        /// Created in OnStartup only when the about form is shown; stays null when the program
        /// starts invisible.
        /// </summary>
        public static HttpWebRequest_BeginGetResponse BeginGetResponse;

        private static Border[] m_Banners;
        /// <summary>
        /// Built from BannersData on first read. When PegaBanners yields null, nothing is cached
        /// and the next read tries again, for example after ConsumeData has stored the bytes; once
        /// an array is cached it is kept even if BannersData changes later, unless the setter
        /// replaces or clears it.
        /// </summary>
        public static Border[] Banners
        {
            get
            {
                if (m_Banners == null)
                {
                    m_Banners = PegaBanners(BannersData);
                }
                return m_Banners;
            }
            set
            {
                if (m_Banners != value)
                {
                    m_Banners = value;
                }
            }
        }

        static ValdeRix.ViewModels.MainViewModel m_MainModel;
        /// <summary>
        /// Created once in OnStartup and used by OnExit and SignalExternalCommandLineArgs. The
        /// setter ignores the same reference and raises no notification.
        /// </summary>
        public static ValdeRix.ViewModels.MainViewModel MainModel
        {
            get
            {
                return m_MainModel;
            }
            set
            {
                if ((m_MainModel != value))
                {
                    m_MainModel = value;
                }
            }
        }

        static ValdeRix.Views.MainWindow m_MainWindow;
        /// <summary>
        /// Inside App the bare name MainWindow binds to this static property, which hides the
        /// inherited instance property of the same name. ReadCallBack uses it for its Dispatcher,
        /// while SignalExternalCommandLineArgs goes through Application.Current.MainWindow instead.
        /// </summary>
        public static ValdeRix.Views.MainWindow MainWindow
        {
            get
            {
                return m_MainWindow;
            }
            set
            {
                if ((m_MainWindow != value))
                {
                    m_MainWindow = value;
                }
            }
        }

        /// <summary>
        /// Set when the about form is shown at startup; the web request callbacks set it back to
        /// null when the reply has been read or the request failed. Clearing the reference does not
        /// close the window.
        /// </summary>
        public static Views.frmAbout FrmAbout = null;

        /// <summary>
        /// Replaces the application's merged dictionaries with the named theme followed by the
        /// general Resources.xaml. Later merged dictionaries win on duplicate keys, so a key
        /// defined in both resolves to the general one. When ThemeManager finds no dictionary for
        /// the name, nothing changes, although the general file has already been loaded.
        /// </summary>
        public static void ApplyTheme(Application app, string theme)
        {
            ResourceDictionary themed = ValdeRix.Controls.ThemeManager.GetThemeResourceDictionary(theme);


            ResourceDictionary general = Application.LoadComponent(new System.Uri(string.Format("/ValdeRix;component/Resources/Resources.xaml",theme), UriKind.Relative)) as ResourceDictionary;

            if (themed != null)
            {
                // Clearing first keeps a repeated call, such as a theme switch, from stacking old
                // theme dictionaries under the new ones.
                app.Resources.MergedDictionaries.Clear();
                app.Resources.MergedDictionaries.Add(themed);
                app.Resources.MergedDictionaries.Add(general);

            }
        }

        /// <summary>
        /// Gives one control its own copy of the theme dictionary without the general resources;
        /// the control's resources take precedence over the application's for that control and its
        /// children. An unknown theme name leaves the control unchanged.
        /// </summary>
        public static void ApplyTheme(ContentControl control, string theme)
        {
            ResourceDictionary themed = ValdeRix.Controls.ThemeManager.GetThemeResourceDictionary(theme);


            if (themed != null)
            {
                control.Resources.MergedDictionaries.Clear();
                control.Resources.MergedDictionaries.Add(themed);
            }
        }

        static OleDbConnection connection = null;
        /// <summary>
        /// One shared connection to the per-user database, built on first access with the
        /// ConnectionString of that moment but never opened here. FieldExists, ExecuteSQL and
        /// CreateField call Open themselves, so the connection has to be closed when they are
        /// called, and each closes it again in a finally block.
        /// </summary>
        public static OleDbConnection Connection
        {
            get
            {
                if ((connection == null))
                {
                    connection = new OleDbConnection();
                    connection.ConnectionString = ConnectionString;
                }
                return connection;
            }
        }

        /// <summary>
        /// The manual paths point into the shared common data folder and are set in OnStartup.
        /// </summary>
        static string pathManualRapidReading = "";
        public static string PathManualRapidReading
        {
            get
            {
                return pathManualRapidReading;
            }
            set
            {
                pathManualRapidReading = value;
            }
        }

        static string pathManual = "";
        public static string PathManual
        {
            get
            {
                return pathManual;
            }
            set
            {
                pathManual = value;
            }
        }

        static OleDbConnection resConnection = null;
        /// <summary>
        /// Shared connection to the resource database, built lazily from ResConnectionString. Like
        /// Connection it is left closed between uses; OnStartup and the table routines below open
        /// it and close it again.
        /// </summary>
        public static OleDbConnection ResConnection
        {
            get
            {
                if ((resConnection == null))
                {
                    resConnection = new OleDbConnection();
                    resConnection.ConnectionString = ResConnectionString;
                }
                return resConnection;
            }
        }

        static string appTitle = "";
        public static string AppTitle
        {
            get
            {
                if ((Util.IsInDesignerMode == false) && appTitle.Length == 0)
                {
                    AppName = ((AssemblyProductAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    appTitle = App.AppName + " " + version.Major.ToString() +"."+ version.Minor.ToString();
                }
                return appTitle;
            }
        }

        public static string StdMsgBoxTitle { get { return AppTitle; } }

        /// <summary>
        /// The announce values start empty and are filled by ConsumeData from the IdAnnounce,
        /// AnnounceLink and AnnounceLinkNR elements of the registration reply, when present.
        /// </summary>
        static string m_AnnounceLinkNR = "";
        public static string AnnounceLinkNR
        {
            get
            {
                return m_AnnounceLinkNR;
            }
            set
            {
                if (m_AnnounceLinkNR != value)
                {
                    m_AnnounceLinkNR = value;
                }
            }
        }

        static string m_AnnounceLink = "";
        public static string AnnounceLink
        {
            get
            {
                return m_AnnounceLink;
            }
            set
            {
                if (m_AnnounceLink != value)
                {
                    m_AnnounceLink = value;
                }
            }
        }

        static string m_IdAnnounce = "";
        public static string IdAnnounce
        {
            get
            {
                return m_IdAnnounce;
            }
            set
            {
                if (m_IdAnnounce != value)
                {
                    m_IdAnnounce = value;
                }
            }
        }

        static string appName = "";
        /// <summary>
        /// Read from the entry assembly's product attribute on first use. Setting it to an empty
        /// string makes the next read fetch the attribute again; any other value is returned as
        /// set.
        /// </summary>
        public static string AppName
        {
            get
            {
                if (appName.Length == 0)
                {
                    appName = ((AssemblyProductAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
                }
                return appName;
            }
            set
            {
                appName = value;
            }
        }

        /// <summary>
        /// Identifier that SingleInstance uses to detect a running copy; every launch passes the
        /// same string, so changing it lets a copy built with the old value run alongside a new
        /// one.
        /// </summary>
        private const string Unique = "Lorsavan_ValdeRix4.0";
        
        /// <summary>
        /// Process entry point; WPF needs the single-threaded apartment. Only the first instance
        /// builds and runs the App; a later launch gets false from InitializeAsFirstInstance and
        /// exits, its arguments going to the running instance's SignalExternalCommandLineArgs. Run
        /// blocks until the application shuts down, and Cleanup is skipped when Run throws, because
        /// the catch only reports the error.
        /// </summary>
        [STAThread()]
        public static void Main()
        {
            try
            {
                if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
                {
                    var application = new App();

                    application.InitializeComponent();
                    application.Run();

                    // Allow single instance code to perform cleanup operations
                    SingleInstance<App>.Cleanup();
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Starts at -1, a value that is not an index into any array.
        /// </summary>
        static int m_BannerIndex = -1;
        public static int BannerIndex
        {
            get
            {
                return m_BannerIndex;
            }
            set
            {
                m_BannerIndex = value;
            }
        }

        /// <summary>
        /// Lets the user pick one or more .dat files, reads each into a byte array and serializes
        /// the whole list into one file at a fixed path, which is the layout PegaBanners reads
        /// back. The list follows sorted file-name order, so PegaBanners returns banners in that
        /// order.
        /// </summary>
        private void CriaPacoteDeBanners()
        {
            try
            {

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and default file extension 
                dlg.CheckFileExists = true;
                dlg.Filter = "Arquivos de dados(*.Dat)|*.dat";
                dlg.FilterIndex = 1;
                dlg.Multiselect = true;
                // Display OpenFileDialog by calling ShowDialog method 
                Nullable<bool> result = dlg.ShowDialog();

                // Get the selected file name and display in a TextBox 
                if (result == true)
                {
                    List<byte[]> bytesContainer = new List<byte[]>();

                    //Vai pegar os nomes e organizar por nome pra garantir a ordem natural quando botar as propriedades na MainWindow
                    //A ordem natural não é mantida pelo Linq se vc organizar por Nome antes do Select que pega os dados em bytes, por isso precisa ser feito depois do Select
                    List<string> filenames = dlg.FileNames.ToList();
                    // List.Sort compares the names as strings, not as numbers: banner10.dat sorts
                    // before banner2.dat, so keeping numeric order needs padded names such as
                    // banner02.dat.
                    filenames.Sort();
                    for (int i = 0; i < filenames.Count;i++)
                    {
                        byte[] d = Util.GetFileBytes(filenames[i]);
                        bytesContainer.Add(d);
                    }
                    
                    byte[] data = Util.SerializeObject(bytesContainer);

                    // FileMode.Create overwrites any earlier package. BinaryWriter.Write with a
                    // byte array writes the bytes with no length prefix, so the file holds exactly
                    // the serialized list.
                    System.IO.FileStream fs = new FileStream("c:\\awork\\adlinks.dat", FileMode.Create);
                    BinaryWriter bw = new BinaryWriter(fs);
                    bw.Write(data);
                    bw.Close();
                    fs.Close();

                    Util.MessageBox("Pacote criado com sucesso!", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Deserializes the outer list, then each entry into an AdTextBlockConfig, and builds a
        /// Border per entry with the configured brush and thickness around the TextBlock made from
        /// the entry's Name. Exceptions are swallowed and whatever was built is returned: with
        /// three entries and GetTextBlock failing on the third, slots 0 and 1 are complete and slot
        /// 2 is a Border without a child.
        /// </summary>
        public static Border[] PegaBanners(byte[] data)
        {
            Border[] banners = null;

            try
            {
                // All configs are deserialized before any Border exists, so a bad entry stops the
                // method before the array is allocated and the result is null.
                List<byte[]> bytesContainer = Util.DesserializeObject<List<byte[]>>(data);
                AdTextBlockConfig[] adtexts = new AdTextBlockConfig[bytesContainer.Count];
                for (int i = 0; i < bytesContainer.Count; i++)
                {
                    adtexts[i] = Util.DesserializeObject<AdTextBlockConfig>(bytesContainer[i]);
                }
                banners = new Border[bytesContainer.Count];
                for (int i = 0; i < adtexts.Length; i++)
                {
                    banners[i] = new Border();
                    banners[i].BorderBrush = new SolidColorBrush(adtexts[i].BorderColor);
                    banners[i].BorderThickness = adtexts[i].BorderThickness;
                    TextBlock txtb = adtexts[i].GetTextBlock(adtexts[i].Name);
                    banners[i].Child = txtb;
                }

                return banners;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                return banners;
            }
        }

        /// <summary>
        /// Called in the running instance when the program is launched again; the arguments
        /// themselves are not read. Without a protection password the main window is made visible
        /// and maximized. With one, the window is only restored on an exact match; on a mismatch a
        /// message is shown, plus the recovery question when one is set, and the method returns
        /// early. Every path returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // handle command line arguments of second instance
            //Irá chamar algum método na SystemTray (NotifyIcon) que faça com que apareça a MainWindow
            
            if (UserPassword != null)
            {
                // Plain string equality: the entry must match the stored password exactly,
                // including case and any surrounding spaces.
                if (MainModel.AskForProtectionPassword() == UserPassword.Password)
                {
                    Application.Current.MainWindow.Visibility = Visibility.Visible;
                    // Going through Minimized and pumping pending messages with Util.DoEvents
                    // before Maximized makes the last assignment a real state change even when the
                    // window was already maximized.
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                    Util.DoEvents();
                    Application.Current.MainWindow.WindowState = WindowState.Maximized;
                }
                else
                {
                    // Trim means a question made only of spaces counts as no question, and only
                    // the short message is shown.
                    if (UserPassword.PasswordRecoveryQuestion.Trim().Length > 0)
                    {
                        Util.MessageBox("Senha informada incorreta. Caso a tenha esquecido, responda à pergunta a seguir para recuperá-la e tente novamente.", "Lorsavan ValdeRix 4.0");

                        MainModel.AskPasswordRecoveryQuestion();
                    }
                    else
                    {
                        Util.MessageBox("Senha informada incorreta.", "Lorsavan ValdeRix 4.0");
                    }
                    return true;
                }
            }
            else
            {
                Application.Current.MainWindow.Visibility = Visibility.Visible;
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                Util.DoEvents();
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
            }

            Views.MainWindow mw = Application.Current.MainWindow as Views.MainWindow;

            // The banner animation is queued at ApplicationIdle so it starts after the layout and
            // rendering work caused by the window state changes above has been processed.
            Dispatcher.BeginInvoke((Action<object>)(o =>
            {
                mw.PlayBannerStoryBoard();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { null });

            return true;
        }

        /// <summary>
        /// Fills a DataSet with the given resource table, stores Util.EncryptUTF8Text of vv2 into
        /// vv2bytes, gives each row a fresh key and sets sys to true, then writes the rows back
        /// with one UPDATE per row. If an exception occurs while rows are being changed, Update has
        /// not run and the table is untouched; if it occurs during Update, rows already sent stay
        /// changed, since no transaction is used.
        /// </summary>
        private void EncriptaVVsUTF8(string tabela)
        {
            try
            {                
                OleDbConnection con = ResConnection;
                con.Open();
                // tabela is spliced into the SQL text, so it must be a plain table name; the same
                // holds for every routine below that takes a table name.
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id, vv, vv2, vv2bytes, [key], sys From " + tabela, con);
                // OleDb binds parameters by position, not by name, so the Add calls below must
                // follow the order of the placeholders in this statement: vv2bytes, key, sys, then
                // Id. Reordering either side silently writes values into the wrong columns.
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET vv2bytes=@vv2bytes, [key]=@key, sys=@sys WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                // The last argument maps the parameter to the DataRow column of that name, which
                // is how adapter.Update fills it for each row; 2000000 is the largest byte count
                // the parameter accepts.
                OleDbParameter param = new OleDbParameter("@vv2bytes", OleDbType.VarBinary, 2000000, "vv2bytes");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@key", OleDbType.VarChar, 32, "key");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@sys", OleDbType.Boolean, 1, "sys");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                // Id is taken from the row's original version so the WHERE clause matches the row
                // as it was read; the other parameters use the current, edited values.
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                // Fill leaves a connection in the state it found it, so the connection opened
                // above stays open for Update.
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    // A Guid string has 36 characters; removing its 4 dashes leaves 32 hexadecimal
                    // characters, which fits the 32-character key parameter and the TEXT (32) key
                    // columns.
                    string newkey = System.Guid.NewGuid().ToString();
                    row.BeginEdit();
                    row["vv2bytes"] = Util.EncryptUTF8Text(row["vv2"].ToString());
                    row["key"] = newkey.Replace("-", "");
                    row["sys"] = true;
                    row.EndEdit();
                }

                // Update sends UpdateCommand only for rows whose state is Modified; here every
                // filled row was edited, so each is written. An UPDATE that affects no row makes
                // Update throw DBConcurrencyException.
                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Reverse of EncriptaVVsUTF8: rewrites vv2 from Util.DecryptUTF8Bytes of vv2bytes. Unlike
        /// its siblings it does not report through Util.ShowEventHandlerError: it shows the message
        /// with the table name and throws LocalHandledException, so the caller's flow is
        /// interrupted.
        /// </summary>
        private void DesencriptaVVsUTF8(string tabela)
        {
            try
            {

                OleDbConnection con = ResConnection;
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id,vv2, vv2bytes From " + tabela, con);
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET vv2=@vv2 WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                OleDbParameter param = new OleDbParameter("@vv2", OleDbType.VarChar, 255, "vv2");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    row.BeginEdit();
                    // The DBNull check is needed because casting DBNull to a byte array throws;
                    // such rows keep their stored vv2.
                    if (!(row["vv2bytes"] is DBNull))
                    {
                        row["vv2"] = Util.DecryptUTF8Bytes((Byte[])row["vv2bytes"]);
                    }
                    row.EndEdit();
                }

                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.MessageBox(ex.Message +" "+ tabela, "Lorsavan ValdeRix 4.0");
                throw new LocalHandledException("Fim");
            }
        }

        /// <summary>
        /// Startup order matters: the language metadata is overridden before any element exists,
        /// data files and connection strings are prepared before anything reads them, schema checks
        /// run before registration, password and settings are loaded, and the main view model is
        /// created before the main window. Any exception not handled by an inner step is reported
        /// and the application is shut down.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {

                base.OnStartup(e);

                // Overriding the default Language of FrameworkElement makes bindings format dates
                // and numbers with the user's culture instead of en-US. This must run before
                // elements are created, and OverrideMetadata may only be called once per type in a
                // process.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));



                // Only the first argument is kept; with no arguments StartupMode stays null.
                if (e.Args.Length > 0)
                {
                    App.StartupMode = e.Args[0];
                }


                App.PathManualRapidReading = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lorsavan\ValdeRix 4.0\Manual\ManualRapidReading.pdf");

                App.PathManual = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lorsavan\ValdeRix 4.0\Manual\Manual.pdf");

                App.WorkDBFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lorsavan\ValdeRix 4.0\Work.mdb");

                // A data file that is missing is created empty from its schema script.
                string dataDir = Path.GetDirectoryName(App.WorkDBFile);
                // The third file created here is the template that the per-user database below is
                // copied from on a user's first run, so it must exist before that copy.
                SchemaScripts.CreateIfMissing(App.WorkDBFile, @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + App.WorkDBFile + ";", "Work");
                SchemaScripts.CreateIfMissing(Path.Combine(dataDir, "Autor.mdb"), @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(dataDir, "Autor.mdb") + ";Jet OLEDB:Database Password=" + "<user-db-password>" + ";", "Autor");
                SchemaScripts.CreateIfMissing(Path.Combine(dataDir, "valderixuser.mdb"), @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(dataDir, "valderixuser.mdb") + ";Jet OLEDB:Database Password=" + "<user-db-password>" + ";", "valderixuser");

                string localDir = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Lorsavan\ValdeRix 4.0");

                App.DBFileName = System.IO.Path.Combine(localDir, @"valderix.mdb");
                // Each Windows user gets a private copy of the shared template in local
                // application data on first run; an existing copy is never replaced, so later
                // changes to the template do not reach users who already have one.
                if (!File.Exists(DBFileName))
                {
                    if (!Directory.Exists(localDir))
                    {
                        Directory.CreateDirectory(localDir);
                    }
                    File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lorsavan\ValdeRix 4.0\valderixuser.mdb"), App.DBFileName);

                }
                // Connection builds itself from this string the first time it is read, so it must
                // be set before that.
                App.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + App.DBFileName + ";Jet OLEDB:Database Password=" + "<user-db-password>" + ";";

                App.DBResFileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Lorsavan\ValdeRix 4.0\silentres.mdb");
                App.ResConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + App.DBResFileName + ";Jet OLEDB:Database Password=" + "<res-db-password>" + ";";
                // The resource database is created with the same connection string the application
                // later uses to open it.
                SchemaScripts.CreateIfMissing(App.DBResFileName, App.ResConnectionString, "silentres");


                // Probe for the Id column of RegData: afterwards only whether ExecuteReader
                // succeeded matters. myread stays null when the query fails, which is taken to
                // mean the column is missing; any exception, including those after the reader was
                // obtained, is ignored here.
                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand("Select Id From RegData", App.ResConnection);
                OleDbDataReader myread = null;
                cmd.CommandType = CommandType.Text;
                try
                {
                    myread = cmd.ExecuteReader();
                    System.String str = myread.GetString(0);
                    myread.Close();
                }
                catch
                {
                }
                finally
                {
                    if (myread != null && !myread.IsClosed)
                    {
                        myread.Close();
                    }
                    // The finally closes the reader and connection but leaves myread assigned, so
                    // the next check still sees whether the probe succeeded.
                    if (App.ResConnection.State == System.Data.ConnectionState.Open)
                    {
                        App.ResConnection.Close();
                    }
                }

                try
                {
                    // Adds the missing Id column as TEXT (32). If adding it fails, startup cannot
                    // go on: the error is shown, shutdown is requested, and the return skips the
                    // remaining steps.
                    if (myread == null)
                    {
                        App.ResConnection.Open();
                        cmd = new OleDbCommand("ALTER TABLE RegData ADD COLUMN Id TEXT (32)", App.ResConnection);
                        cmd.CommandType = CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
                    Application.Current.Shutdown();
                    return;
                }
                finally
                {
                    if (myread != null && !myread.IsClosed)
                    {
                        myread.Close();
                    }
                    if (App.ResConnection.State == System.Data.ConnectionState.Open)
                    {
                        App.ResConnection.Close();
                    }
                }

                // The schema of RegData is ready at this point, so loading and verifying
                // registration can rely on the Id column.
                App.Registration = RegData.LoadRegistrationInfo();
                App.Registration.VerifyRegistrationInfo();

                App.UserPassword = UserPassword.Load();

                // An empty theme name falls back to ExpressionDark and is stored in the settings
                // instance, so the fallback is what gets saved if the settings are saved later.
                if (ValdeRix.ViewModels.Settings.Instance.ThemeName.Length == 0)
                {
                    ValdeRix.ViewModels.Settings.Instance.ThemeName = "ExpressionDark";
                }
                App.ApplyTheme(this, ValdeRix.ViewModels.Settings.Instance.ThemeName);

                // Same probe pattern for the RapidReading table in the per-user database; the
                // connection stays open across both try blocks and is closed in the second
                // finally.
                App.Connection.Open();
                cmd = new OleDbCommand("Select * From RapidReading", App.Connection);
                cmd.CommandType = CommandType.Text;
                myread=null;
                try
                {
                    myread = cmd.ExecuteReader();
                }
                catch
                {
                }
                try
                {
                    if (myread==null)
                    {
                        // SELECT ... INTO with a condition that is never true creates RapidReading
                        // with a Data column copied from the Settings table's column definition
                        // and no rows.
                        cmd.CommandText = "Select Data Into RapidReading From Settings where true = false";
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
                    Application.Current.Shutdown();
                    return;
                }
                finally
                {
                    if (myread != null && !myread.IsClosed)
                    {
                        myread.Close();
                    }
                    if (App.Connection.State == System.Data.ConnectionState.Open)
                    {
                        App.Connection.Close();
                    }
                }

                // Adds MessageLists.AuthorId as a nullable TEXT(32) when the probe fails; with a
                // database that already has it, nothing changes.
                if (!App.FieldExists("MessageLists", "AuthorId"))
                {
                    App.CreateField("MessageLists", "AuthorId", typeof(string), 32, null, false);
                }

                ValdeRix.ViewModels.Settings s = ValdeRix.ViewModels.Settings.Instance;
                // The author id is generated only once; after the first save every later start
                // reads the stored value.
                if (String.IsNullOrEmpty(((IAuthorData)s).AuthorId))
                {
                    ((IAuthorData)s).AuthorId = ValdeRix.Util.NewGuid();
                    s.Save(null);
                }

                // MainModel and its MessageListsExhibitor are set before MainWindow is
                // constructed, so the static is already available while the window is built.
                App.MainModel = new ValdeRix.ViewModels.MainViewModel();

                App.MainModel.MessageListsExhibitor = new MessageListsExhibitor();
                App.MainWindow = new Views.MainWindow();

                // With StartInvisible off, the about form is shown in loading state and the
                // registration check request starts, sending the registration Id or a fixed value
                // for an unregistered copy; ProcessVerifyRegResult handles the reply. With
                // StartInvisible on, the main window is shown directly and no request is made, so
                // announce links and banner data stay as they are.
                if (!ValdeRix.ViewModels.Settings.Instance.StartInvisible)
                {
                    FrmAbout = new Views.frmAbout();
                    FrmAbout.Loading = true;
                    FrmAbout.Show();

                    App.BeginGetResponse = new HttpWebRequest_BeginGetResponse();
                    if (Registration.RegisteredApp)
                    {
                        App.BeginGetResponse.StartRequest(ProcessVerifyRegResult, "http://www.lorsavan.example/valderix/verifyreg.aspx?Id=" + Registration.Id);
                    }
                    else
                    {
                        App.BeginGetResponse.StartRequest(ProcessVerifyRegResult, "http://www.lorsavan.example/valderix/verifyreg.aspx?Id=semregistro");
                    }
                }
                else
                {
                    App.MainWindow.Show();
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
                Application.Current.Shutdown();
            }
        }

        public void AjustaDados()
        {
            //pegar os ids onde vv2 = nulo e pegar o value no vvtrad correspondente (vv=vv from vv1_3)
            //e gravar na coluna vv2 de vv1_3.
            App.ResConnection.Open();
            Util.GetResDataReader("select v.Id, t.vv2 from vvtrad as t inner join vv1_3 as v on (v.vv2 is null and v.vv = t.vv)", null);
            OleDbCommand mycomm = new OleDbCommand();
            mycomm.CommandType = CommandType.Text;
            mycomm.Connection = App.ResConnection;

            // Closing here returns ResConnection to the closed state the other routines expect
            // before they call Open.
            App.ResConnection.Close();
        }

        /// <summary>
        /// Splits dd of every row into word tokens and inserts one row per token of four or more
        /// characters into the table named worksTable followed by x, copying dd and dd2 with a
        /// fresh key and sys true. For dd 'casa de pedra azul' the tokens are casa, de, pedra and
        /// azul, and three rows are inserted. A null dd or dd2 makes GetString throw, ending the
        /// run through the catch; rows inserted so far stay.
        /// </summary>
        public void BreakWorks(string worksTable)
        {
            try
            {
                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand("Select dd, dd2, sys From " + worksTable, App.ResConnection);
                cmd.CommandType = CommandType.Text;
                OleDbDataReader myread = cmd.ExecuteReader(CommandBehavior.SingleResult);
                // \w in .NET matches Unicode letters, digits and underscore, so accented words
                // stay whole and hyphens split: água-viva yields água and viva.
                string pt = "[\\w]+"; 
                while (myread.Read())
                {
                    MatchCollection matches = Regex.Matches(myread.GetString(0), pt);
                    if (matches.Count > 0)
                    {
                        foreach (Match item in matches)
                        {
                            // Length greater than 3 drops short words such as de or que; the Trim
                            // changes nothing since a \w match holds no whitespace.
                            if (item.ToString().Length > 3)
                            {
                                OleDbCommand mycomm = new OleDbCommand("Insert Into " + worksTable + "x (vv, dd, dd2, ddbytes,dd2bytes, [key], sys) " +
                                    "Values (@vv, @dd, @dd2,@ddbytes,@dd2bytes, @key, @sys)", App.ResConnection);
                                mycomm.CommandType = CommandType.Text;
                                mycomm.Parameters.AddWithValue("@vv",item.ToString().Trim());
                                mycomm.Parameters.AddWithValue("@dd", myread.GetString(0));
                                mycomm.Parameters.AddWithValue("@dd2", myread.GetString(1));
                                string newkey = System.Guid.NewGuid().ToString();
                                mycomm.Parameters.AddWithValue("@ddbytes", new System.Byte[1]);
                                mycomm.Parameters.AddWithValue("@dd2bytes", new System.Byte[1]);
                                mycomm.Parameters.AddWithValue("@key", newkey.Replace("-", ""));
                                mycomm.Parameters.AddWithValue("@sys", true);
                                mycomm.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        /// <summary>
        /// On exit, first offers to save the general settings if they changed, then asks once about
        /// message lists: the first loop stops at the first dirty list, whatever the answer, and a
        /// Yes saves every dirty list. With lists A clean, B dirty and C dirty, one question is
        /// asked and Yes saves B and C. If startup stopped before MainModel existed, the loop
        /// throws and the catch reports it.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            try
            {
                if (ValdeRix.ViewModels.Settings.Instance.IsDirty)
                {
                    if (Util.MessageBox("As configurações gerais foram alteradas. Deseja salvar as alterações?", "Aviso", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK) == MessageBoxResult.Yes)
                    {
                        ValdeRix.ViewModels.Settings.Instance.Save(null);
                    }
                }

                bool anyList = false;
                foreach (MessageList ml in MainModel.MessageLists)
                {
                    if (ml.IsDirty)
                    {
                        if (Util.MessageBox("Algumas informações foram alteradas em uma ou mais listas de mensagens. Deseja salvar estas alterações?", "Lorsavan - ValdeRix 4.0", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                        {
                            break;
                        }
                        anyList = true;
                        break;
                    }
                }

                if (anyList)
                {
                    // WpfHourGlass is disposed by the using block, so it spans exactly the saving
                    // loop.
                    using (new WpfHourGlass())
                    {
                        foreach (MessageList ml in MainModel.MessageLists)
                        {
                            if (ml.IsDirty)
                            {
                                ml.Save(true, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Creates table Works3 in the resource database with an autonumber primary key, then an
        /// index on Id2 that rejects nulls. On a database that already has Works3, CREATE TABLE
        /// throws and the error is reported through Util.ShowEventHandlerError.
        /// </summary>
        private void CriaTabelas(int num1, int num2)
        {
            try
            {
                //O Id2 é a Numeração de Works que é Unique dentro do idioma de vv (vv2 no caso de Works)
                //Então isso significa que a Work fechada tem um Id2 específico do idioma vv2 que está dando vv (o pair da tabela WorksPairs)
                OleDbConnection con = ResConnection;
                con.Open();
                // WITH COMP turns on Jet's Unicode compression for the text columns; the key
                // column is 32 characters wide, matching keys built from Guids without dashes.
                OleDbCommand cmd = new OleDbCommand("CREATE TABLE Works3 (Id COUNTER CONSTRAINT PrimaryKey PRIMARY KEY, Id2 LONG NOT NULL, vv TEXT (70) WITH COMP NOT NULL, dd TEXT (255) WITH COMP NOT NULL, dd2 TEXT (255) WITH COMP NOT NULL, dt DATE,[key] TEXT (32) WITH COMP NOT NULL);", con);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX Id2Index ON Works3 ([Id2] ASC) WITH DISALLOW NULL";
                cmd.ExecuteNonQuery();
                
                con.Close();
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Decrypts dd and dd2 in place with Util.DecryptText and writes them back. vv and key are
        /// reassigned to their own string value, which only turns DBNull into an empty string in
        /// the DataSet; the UPDATE carries just dd, dd2 and Id, so those two columns are never
        /// written.
        /// </summary>
        private void DesencriptarWorks(string tabela)
        {
            try
            {
                OleDbConnection con = ResConnection;
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id, vv, dd, dd2, [key] From " + tabela, con);
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET dd=@dd,dd2=@dd2 WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                OleDbParameter param = new OleDbParameter("@dd", OleDbType.VarChar, 255, "dd");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@dd2", OleDbType.VarChar, 255, "dd2");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    row.BeginEdit();
                    row["vv"] = row["vv"].ToString();
                    row["dd"] = Util.DecryptText(row["dd"].ToString());
                    row["dd2"] = Util.DecryptText(row["dd2"].ToString());
                    row["key"] = row["key"].ToString();
                    row.EndEdit();
                }

                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Same pattern as EncriptaVVsUTF8, applied to dd and dd2: each is encrypted into its bytes
        /// column, every row gets a new key and sys true. The four SET parameters and Id must stay
        /// in placeholder order for OleDb.
        /// </summary>
        private void EncriptarWorksUTF8(string tabela)
        {
            try
            {               
                OleDbConnection con = ResConnection;
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id, dd, dd2,ddbytes,dd2bytes, [key], sys From " + tabela, con);
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET ddbytes=@ddbytes, dd2bytes=@dd2bytes, [key]=@key, sys=@sys WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                OleDbParameter param = new OleDbParameter("@ddbytes", OleDbType.VarBinary, 2000000, "ddbytes");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@dd2bytes", OleDbType.VarBinary, 2000000, "dd2bytes");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@key", OleDbType.VarChar, 32, "key");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@sys", OleDbType.Boolean, 1, "sys");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    string newkey = System.Guid.NewGuid().ToString();
                    row.BeginEdit();
                    row["ddbytes"] = Util.EncryptUTF8Text(row["dd"].ToString());
                    row["dd2bytes"] = Util.EncryptUTF8Text(row["dd2"].ToString());
                    row["key"] = newkey.Replace("-","");
                    row["sys"] = true;
                    row.EndEdit();
                }

                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Rewrites dd and dd2 from their encrypted byte columns. Every row must have both ddbytes
        /// and dd2bytes: a DBNull fails the byte-array cast, the catch closes the connection and
        /// reports the error, and because Update has not run yet no row of the table is changed.
        /// </summary>
        private void DesencriptarWorksUTF8(string tabela)
        {
            try
            {
                OleDbConnection con = ResConnection;
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id, dd, dd2,ddbytes,dd2bytes From " + tabela, con);
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET dd=@dd, dd2=@dd2 WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                OleDbParameter param = new OleDbParameter("@dd", OleDbType.VarChar, 255, "dd");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@dd2", OleDbType.VarChar, 255, "dd2");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    row.BeginEdit();
                    row["dd"] = Util.DecryptUTF8Bytes((Byte[])row["ddbytes"]);
                    row["dd2"] = Util.DecryptUTF8Bytes((Byte[])row["dd2bytes"]);
                    row.EndEdit();
                }

                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Decrypts vv2 with Util.DecryptText, gives every row a new key and sets sys true. vv is
        /// in the UPDATE here, so a null vv is written back as an empty string.
        /// </summary>
        private void DesencriptarVVs(string tabela)
        {
            try
            {
                OleDbConnection con = ResConnection;
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id, vv, vv2, [key], sys From " + tabela, con);
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET vv=@vv, vv2=@vv2, [key]=@key, sys=@sys WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                OleDbParameter param = new OleDbParameter("@vv", OleDbType.VarChar, 255, "vv");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@vv2", OleDbType.VarChar, 255, "vv2");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@key", OleDbType.VarChar, 32, "key");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@sys", OleDbType.Boolean, 1, "sys");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    string newkey = System.Guid.NewGuid().ToString();
                    row.BeginEdit();
                    row["vv"] = row["vv"].ToString();
                    row["vv2"] = Util.DecryptText(row["vv2"].ToString());
                    row["key"] = newkey.Replace("-", "");
                    row["sys"] = true;
                    row.EndEdit();
                }

                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Encrypts vv2 with Util.EncryptText and sets sys true, keeping each row's existing key
        /// except that a null key becomes an empty string. Nothing checks sys before encrypting, so
        /// running it twice on the same table encrypts the already encrypted text again.
        /// </summary>
        private void EncriptarVVs(string tabela)
        {
            try
            {
                OleDbConnection con = ResConnection;
                con.Open();
                OleDbDataAdapter adapter = new OleDbDataAdapter("Select Id, vv, vv2, [key], sys From " + tabela, con);
                OleDbCommand mycomm = new OleDbCommand("UPDATE " + tabela + " SET vv=@vv, vv2=@vv2, [key]=@key, sys=@sys WHERE Id=@Id", con);
                mycomm.CommandType = CommandType.Text;

                OleDbParameter param = new OleDbParameter("@vv", OleDbType.VarChar, 255, "vv");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@vv2", OleDbType.VarChar, 255, "vv2");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@key", OleDbType.VarChar, 32, "key");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@sys", OleDbType.Boolean, 1, "sys");
                mycomm.Parameters.Add(param);
                param = new OleDbParameter("@Id", OleDbType.Numeric, 4, "Id");
                mycomm.Parameters.Add(param);
                param.SourceVersion = DataRowVersion.Original;
                adapter.UpdateCommand = mycomm;

                DataSet ds = new DataSet();
                adapter.Fill(ds, tabela);

                foreach (DataRow row in ds.Tables[tabela].Rows)
                {
                    row.BeginEdit();
                    row["vv"] = row["vv"].ToString();
                    row["vv2"] = Util.EncryptText(row["vv2"].ToString());
                    row["key"] = row["key"].ToString();
                    row["sys"] = true;
                    row.EndEdit();
                }

                adapter.Update(ds, tabela);
                con.Close();
            }
            catch (Exception ex)
            {
                if (ResConnection.State == System.Data.ConnectionState.Open)
                {
                    ResConnection.Close();
                }
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }

        private void TesteMySql()
        {
        }

        /// <summary>
        /// Gives every row of tablename a new 32-character hexadecimal key, one UPDATE per Id read
        /// from an open reader on the same connection. GetInt32 requires the id column to be a
        /// 32-bit integer; any other type throws and the remaining rows keep their keys. Quoting
        /// the key directly in the SQL works because it holds only hexadecimal digits.
        /// </summary>
        private void SetKeys(string tablename)
        {
            try
            {
                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand("Select id From " + tablename, App.ResConnection);
                cmd.CommandType = CommandType.Text;
                OleDbDataReader rd = cmd.ExecuteReader();
                while(rd.Read())
                {
                    string key = System.Guid.NewGuid().ToString().Replace("-","");
                    OleDbCommand cmd2 = new OleDbCommand("Update " + tablename + " set [key]='" + key + "' Where Id=" + rd.GetInt32(0).ToString(),App.ResConnection);
                    cmd2.ExecuteNonQuery();
                }
                rd.Close();
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }
        
        private void AdjustHTML2(string filename, string fileout)
        {
        }

        /// <summary>
        /// Checks the table pairs listed in ii. Each ii row names a local table built from IdL and
        /// IdR and a second table named by joining the ddi values looked up in KKK for IdL and IdR.
        /// A first pass compares row counts and records pairs whose counts differ; a second pass
        /// compares the remaining pairs row by row on vv2 and reports the first difference or null.
        /// </summary>
        private void CompareVVs()
        {
            //Se o par estiver no viciodebate, pega a coluna ii para obter os dois ids (Id, pk de viciodebate, e Id2, pk de vv2_1)
            string strsql = "Select 'vv' && IdL && '_' && IdR as localTable, (Select ddi from KKK where Id=ii.IdL) as firsttable, (Select ddi from KKK where Id=ii.IdR) As secondtable from ii ";

            App.ResConnection.Open();
            try
            {
                OleDbCommand mycomm = new OleDbCommand(strsql, App.ResConnection);
                mycomm.CommandType = CommandType.Text;
                OleDbDataReader rd = mycomm.ExecuteReader();
                OleDbCommand mycomm2 = new OleDbCommand();
                mycomm2.Connection = App.ResConnection;
                mycomm2.CommandType = CommandType.Text;
                OleDbDataReader rd2 = null;
                string stabs = "";

                string tabnamel;
                string tabnamer;

                while (rd.Read())
                {
                    tabnamel = rd.GetString(0);
                    // For ddi values A and B the second name is A_B.
                    tabnamer = rd.GetString(1) + "_" + rd.GetString(2);

                    int countl, countr;

                    string strsql2 = "Select count(Id) From " + tabnamel;
                    string strsql3 = "Select count(Id) From " + tabnamer;

                    mycomm2.CommandText = strsql2;
                    try
                    {
                        rd2 = mycomm2.ExecuteReader();
                    }
                    catch 
                    {
                        if (rd2 != null && !rd2.IsClosed)
                        {
                            rd2.Close();
                        }
                        // A failing count query, such as for a table that does not exist, skips
                        // the pair without a message.
                        continue;
                    }
                    rd2.Read();
                    countl = rd2.GetInt32(0);
                    rd2.Close();

                    mycomm2.CommandText = strsql3;
                    try
                    {
                        rd2 = mycomm2.ExecuteReader();
                    }
                    catch
                    {
                        if (rd2 != null && !rd2.IsClosed)
                        {
                            rd2.Close();
                        }
                        continue;
                    }
                    rd2.Read();
                    countr = rd2.GetInt32(0);
                    rd2.Close();

                    if (countl != countr)
                    {
                        Util.MessageBox("Diferença na contagem entre " + tabnamel + " e " + tabnamer, "Lorsavan ValdeRix 4.0");
                        // Mismatched names are collected in stabs separated by |, so the second
                        // pass can skip them.
                        stabs = stabs + "|" + tabnamel;
                    }
                }

                // The outer query is closed and run again for the second pass because a data
                // reader only moves forward.
                rd.Close();

                //Pegamos todos os registros da tabela pai e comparamos pela ordem com os registros na tabela filha

                rd = mycomm.ExecuteReader();
                OleDbDataReader rdl = null, rdr = null;

                OleDbCommand mycommandl = new OleDbCommand();
                mycommandl.CommandType = CommandType.Text;
                // resConnection is the field behind ResConnection, the same connection opened at
                // the top of this method.
                mycommandl.Connection = resConnection;

                OleDbCommand mycommandr = new OleDbCommand();
                mycommandr.CommandType = CommandType.Text;
                mycommandr.Connection = resConnection;

                while (rd.Read())
                {

                    tabnamel = rd.GetString(0);

                    if (stabs.IndexOf(tabnamel) > -1)
                    {
                        continue;
                    }

                    tabnamer = rd.GetString(1) + "_" + rd.GetString(2);

                    // Both sides are read ordered by vv2, so equal contents line up row by row
                    // regardless of Id order.
                    string strsqll = "Select Id, vv2 From " + tabnamel + " order by vv2";
                    string strsqlr = "Select Id, vv2 From " + tabnamer + " order by vv2";

                    mycommandl.CommandText = strsqll;
                    mycommandr.CommandText = strsqlr;

                    try
                    {
                        rdl = mycommandl.ExecuteReader();
                    }
                    catch
                    {
                        if (rdl != null && !rdl.IsClosed)
                        {
                            rdl.Close();
                        }
                        continue;
                    }

                    try
                    {
                        rdr = mycommandr.ExecuteReader();
                    }
                    catch
                    {
                        if (rdr != null && !rdr.IsClosed)
                        {
                            rdr.Close();
                        }
                        continue;
                    }

                    // Pairs with different counts were excluded above, so the two readers normally
                    // hold the same number of rows and running out of left rows also exhausts the
                    // right one.
                    while (rdl.Read())
                    {
                        if (!(rdr.Read()))
                        {
                            rdr.Close();
                            rdl.Close();
                            break;
                        }
                        if (rdl.IsDBNull(1) || rdr.IsDBNull(1))
                        {
                            Util.MessageBox("Erro de valor nulo em " + tabnamel + " ou " + tabnamer, "Lorsavan ValdeRix 4.0");
                            rdr.Close();
                            rdl.Close();
                            break;
                        }
                        else if (rdl.GetString(1) != rdr.GetString(1))
                        {
                            Util.MessageBox("Erro em " + tabnamel + " comparada com " + tabnamer + " id " + rdl.GetInt32(0).ToString(), "Lorsavan ValdeRix 4.0");
                            rdr.Close();
                            rdl.Close();
                            break;
                        }
                    }

                    // After a break the readers are already closed; closing a closed data reader
                    // again does nothing.
                    rdr.Close();
                    rdl.Close();
                }
                rd.Close();
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        private void AdjustHTML(string filename, string fileout)
        {
        }

        private void CompactAndEncriptData()
        {
        }

        private void CriaSilentResParaDistribuicaoVVs()
        {
        }

        private void CriaSilentResParaDistribuicaoWks()
        {
        }

        /// <summary>
        /// Callback for the registration request started in OnStartup. It ends the request, keeps
        /// the response stream in the RequestState and starts an asynchronous read of up to 1024
        /// bytes into state.BufferRead, continued by ReadCallBack, so BufferRead must hold at least
        /// 1024 bytes. On a WebException, such as no network, FrmAbout is cleared, Abort is called
        /// on state.Thread, and no reply data is consumed.
        /// </summary>
        public static void ProcessVerifyRegResult(IAsyncResult asynchronousResult)
        {
            RequestState state = null;
            try
            {
                state = (RequestState)asynchronousResult.AsyncState;
                HttpWebRequest request = state.request;
                state.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                Stream responseStream = state.response.GetResponseStream();
                state.streamResponse = responseStream;
                responseStream.BeginRead(state.BufferRead, 0, 1024, new AsyncCallback(ReadCallBack), state);
            }
            catch (WebException ex)
            {
                FrmAbout = null;
                string msg = ex.Message;
                state.Thread.Abort();
            }
        }

        /// <summary>
        /// Each completed read appends its bytes to state.requestData and starts the next read; a
        /// read of 0 bytes marks the end of the reply. A 2500-byte reply might arrive as reads of
        /// 1024, 1024 and 452 bytes, then 0. At the end the stream is closed and ConsumeData runs
        /// on the thread that owns MainWindow. Any exception clears FrmAbout and aborts without
        /// consuming data.
        /// </summary>
        private static void ReadCallBack(IAsyncResult asyncResult)
        {
            RequestState state = null;
            try
            {
                state = (RequestState)asyncResult.AsyncState;
                Stream responseStream = state.streamResponse;
                int bytesRead = responseStream.EndRead(asyncResult);
                if (bytesRead > 0)
                {
                    state.requestData.Write(state.BufferRead, 0, bytesRead);
                    responseStream.BeginRead(state.BufferRead, 0, 1024, new AsyncCallback(ReadCallBack), state);
                    return;
                }

                responseStream.Close();
                // Dispatcher.Invoke is synchronous, so the callback thread blocks until
                // ConsumeData returns, and the shared static fields are set on the UI thread
                // before FrmAbout is cleared.
                MainWindow.Dispatcher.Invoke((Action<MemoryStream>)(o =>
                {
                    ConsumeData(o);
                }), System.Windows.Threading.DispatcherPriority.Normal, state.requestData);
                FrmAbout = null;
                state.Thread.Abort();
            }
            catch (Exception)
            {
                FrmAbout = null;
                state.Thread.Abort();
            }
        }

        /// <summary>
        /// Parses the collected reply as XML with a forward-only reader. ReadToFollowing only moves
        /// ahead, so the elements are found only in the order Unregistered, IdAnnounce,
        /// AnnounceLink, AnnounceLinkNR, Banners; once one is missing the reader has reached the
        /// end and every later lookup fails too. Each group sits in its own try so a bad value
        /// leaves fields already read in place.
        /// </summary>
        private static void ConsumeData(MemoryStream sdata)
        {
            try
            {
                // The stream was written up to its end by ReadCallBack, so it is rewound before
                // parsing.
                sdata.Position = 0;
                XmlTextReader reader = new XmlTextReader(sdata);
                // With a null XmlResolver, external DTDs and entities referenced by the reply are
                // not fetched.
                reader.XmlResolver = null;
                string unregistered = "";
                try
                {
                    if (reader.ReadToFollowing("Unregistered"))
                    {
                        unregistered = reader.ReadString();
                    }
                    // A value starting with ERROR in any case, e.g. 'Error: lookup', ends parsing
                    // at once, so the announce and banner elements are not read either.
                    if (unregistered.Length >= 5 && unregistered.Substring(0, 5).ToUpper() == "ERROR")
                    {
                        return;
                    }
                    // Any positive number unregisters this copy; 0 or a negative number does
                    // nothing, and an empty or non-numeric value makes Convert.ToInt32 throw,
                    // which is ignored.
                    if (Convert.ToInt32(unregistered) > 0)
                    {
                        Registration.Unregister();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (reader.ReadToFollowing("IdAnnounce"))
                    {
                        IdAnnounce = reader.ReadString();
                    }
                    if (reader.ReadToFollowing("AnnounceLink"))
                    {
                        AnnounceLink = reader.ReadString();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (reader.ReadToFollowing("AnnounceLinkNR"))
                    {
                        AnnounceLinkNR = reader.ReadString();
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // ReadElementContentAsBase64 decodes in chunks; the first buffer is as large
                    // as the whole reply, and base64 decodes to about three quarters of its text
                    // length, so the first call normally returns all banner bytes and the loop
                    // stops on the next call returning 0. BannersData is replaced, but an array
                    // already cached in Banners is not rebuilt.
                    if (reader.ReadToFollowing("Banners"))
                    {
                        MemoryStream bannersStream = new MemoryStream();
                        int bytesRead = 0;
                        byte[] buffer = new byte[sdata.GetBuffer().Length];
                        bytesRead = reader.ReadElementContentAsBase64(buffer, 0, sdata.GetBuffer().Length);
                        while (bytesRead > 0)
                        {
                            bannersStream.Write(buffer, 0, bytesRead);
                            bytesRead = reader.ReadElementContentAsBase64(buffer, 0, bytesRead);
                        }
                        buffer = bannersStream.ToArray();
                        BannersData = buffer;
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tests for a column by selecting it from the first row of the table. An empty table still
        /// counts as true because Read returning false is not an error; a missing table, a missing
        /// column or a connection that cannot be opened all give false, since every exception is
        /// caught.
        /// </summary>
        public static bool FieldExists(string TableName, string FieldName)
        {
            OleDbDataReader myread = null;
            try
            {
                Connection.Open();
                OleDbCommand cmd = new OleDbCommand("Select Top 1 " + FieldName + " from " + TableName, Connection);
                myread = cmd.ExecuteReader();
                myread.Read();
                myread.Close();
                return true;
            }
            catch
            {
                if (myread != null && !myread.IsClosed)
                {
                    myread.Close();
                }
                return false;
            }
            finally
            {
                if (Connection.State == System.Data.ConnectionState.Open)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Runs one statement inside a transaction on Connection and returns the rows it affected.
        /// On an exception the transaction is rolled back and set to null so the finally does not
        /// commit it; a successful statement is committed in the finally. Errors are swallowed, so
        /// a failure and a statement touching no rows both return 0, while an UPDATE hitting 3 rows
        /// returns 3.
        /// </summary>
        public static int ExecuteSQL(string sql)
        {
            OleDbTransaction transaction = null;
            int affected = 0;
            try
            {
                Connection.Open();
                transaction = Connection.BeginTransaction();
                OleDbCommand cmd = new OleDbCommand(sql, Connection, transaction);
                affected = cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                    transaction = null;
                }
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Commit();
                }
                if (Connection.State == System.Data.ConnectionState.Open)
                {
                    Connection.Close();
                }
            }
            return affected;
        }

        /// <summary>
        /// Builds ALTER TABLE ... ADD COLUMN from the .NET type and runs it on Connection. The
        /// startup call with MessageLists, AuthorId, string, 32, null and false produces alter
        /// table MessageLists add column AuthorId TEXT(32) NULL. Nullable and plain value types map
        /// to the same Jet type. There is no catch: an unsupported type or failing statement
        /// propagates after the finally closes the connection.
        /// </summary>
        public static void CreateField(string TableName, string FieldName, Type FieldType, int FieldLength, object DefaultValue, bool Required)
        {
            try
            {
                Connection.Open();
                string sql = "alter table " + TableName + " add column " + FieldName;
                if (FieldType == typeof(string))
                {
                    sql += " TEXT";
                    // A length of 0 or less leaves TEXT without a size, so Jet's default text
                    // width applies.
                    if (FieldLength > 0)
                    {
                        sql = sql + "(" + FieldLength.ToString() + ")";
                    }
                }
                else if (FieldType == typeof(DateTime) || FieldType == typeof(DateTime?))
                {
                    sql += " DATETIME";
                }
                else if (FieldType == typeof(short) || FieldType == typeof(short?))
                {
                    sql += " SHORT";
                }
                else if (FieldType == typeof(int) || FieldType == typeof(int?))
                {
                    sql += " INT";
                }
                else if (FieldType == typeof(long) || FieldType == typeof(long?))
                {
                    sql += " LONG";
                }
                else if (FieldType == typeof(bool) || FieldType == typeof(bool?))
                {
                    sql += " BIT";
                }
                else if (FieldType == typeof(double) || FieldType == typeof(double?))
                {
                    sql += " DOUBLE";
                }
                else if (FieldType == typeof(decimal) || FieldType == typeof(decimal?))
                {
                    sql += " CURRENCY";
                }
                else if (FieldType == typeof(float) || FieldType == typeof(float?))
                {
                    sql += " SINGLE";
                }
                else if (FieldType == typeof(char) || FieldType == typeof(char?))
                {
                    sql += " CHAR(1)";
                }
                else if (FieldType == typeof(byte) || FieldType == typeof(byte?))
                {
                    sql += " BYTE";
                }
                else if (FieldType == typeof(byte[]))
                {
                    sql += " LONGBINARY";
                }
                else if (FieldType == typeof(char[]))
                {
                    // Byte arrays and char arrays both map to LONGBINARY.
                    sql += " LONGBINARY";
                }
                else
                {
                    // Thrown before any SQL runs, so the table is left as it was.
                    throw new Exception("Tipo de dado não reconhecido.");
                }

                // NOT NULL is added whenever Required is true; otherwise the column is declared
                // NULL explicitly.
                if (Required)
                {
                    sql += " NOT NULL";
                }
                else
                {
                    sql += " NULL";
                }

                OleDbCommand cmd = new OleDbCommand(sql, Connection);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                if (Connection.State == System.Data.ConnectionState.Open)
                {
                    Connection.Close();
                }
            }
        }

    }
}
