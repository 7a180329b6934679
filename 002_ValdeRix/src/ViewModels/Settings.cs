/*
 * Keeps per-user program settings in one shared object that is stored as a serialized blob in a
 * Settings table, one row per OwnerId. Instance builds it once through Load, which reads the row
 * for the current App.User, or the row with OwnerId -1, and deserializes it. If no row exists,
 * Load creates a new object with defaults. Save checks the rules from CreateRules, then inserts or
 * updates the row depending on IsNew, clears the new and dirty flags, and updates the Windows Run
 * entry from StartWithWindows. The constructor and the deserialization hook both call
 * MyInitializeThis, so either path fills in the theme name, zoom factor and message interval.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using ColorFont;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The attribute marks the type for serialization by Util.SerializeObject, and that output is
    /// what Save writes to the Data column and Load turns back into an object.
    /// </summary>
    [Serializable]
    public class Settings : ViewModelBase, IAuthorData
    {
        #region IAuthorData Members

        /// <summary>
        /// AuthorId has a public getter only, so outside code can set this field only through the
        /// explicit IAuthorData implementation.
        /// </summary>
        private string _AuthorId;

        public string AuthorId
        {
            get { return _AuthorId; }
        }
        string IAuthorData.AuthorId
        {
            get { return _AuthorId; }
            set { _AuthorId = value; }
        }

        #endregion
        #region private data

        UserPassword m_Password;
        bool m_StartInvisible;
        /// <summary>
        /// Null and zero both mean "not set yet"; ExtraZoomFactor and MyInitializeThis replace
        /// either one with a value based on the screen resolution.
        /// </summary>
        double? m_PercentExtraZoomFactor;
        int m_DaysErrorsReturn = 1;
        int m_HoursErrorsReturn;
        /// <summary>
        /// Has no setter and is reset to two seconds by MyInitializeThis, so a deserialized object
        /// ends up with that value whatever was stored.
        /// </summary>
        TimeSpan defaultMsgIntervalTimeSpan;
        /// <summary>
        /// Starts null and is created on first read by ResizeSliderValues, which also covers
        /// deserialized objects that never had a dictionary.
        /// </summary>
        Dictionary<string, double> m_ResizeSliderValues;

        bool stopOnScreenSaver = true;
        /// <summary>
        /// -1 is the owner value Load queries when there is no current user or the user's Id is -1.
        /// </summary>
        int ownerId = -1;
        string m_ThemeName;
        bool startWithWindows = true;
        bool startPlaying = true;
        float msgInterval = 2;
        double textTransparency = 0;
        float msgDuration = 0.02f;
        float m_ErrorMsgDuration = 1;
        bool m_DoSaveErrors;
        bool m_ErrorsToMessages;
        FontInfo defaultFont;
        /// <summary>
        /// A null value here makes the MsgFont getter fall back to DefaultFont.
        /// </summary>
        FontInfo msgFont;

        MessagePositions messagePosition = MessagePositions.Center;

        MsgListExibitionOrders msgListExibitionOrder = MsgListExibitionOrders.Ordered;
        MsgExibitionOrders msgExibitionOrder = MsgExibitionOrders.Ordered;

        #endregion

        #region factory

        static Settings instance;

        /// <summary>
        /// Loads lazily on first access outside the designer. If Load returns null, the field stays
        /// null and the next access tries the database again. In designer mode the field is never
        /// filled, so this returns null.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (!Util.IsInDesignerMode && instance == null)
                {
                    instance = Settings.Load();
                }
                return instance;
            }
        }

        /// <summary>
        /// The constructor is private, so new objects come only from Load, WriteSettingsForNewUser
        /// and deserialization. MarkNew(true) makes the first Save of such an object take the
        /// insert branch.
        /// </summary>
        private Settings()
        {
            defaultMsgIntervalTimeSpan = new TimeSpan(0, 0, 2);
            DefaultFont = new FontInfo(new FontFamily("Microsoft Sans Serif"), 14.0, FontStyles.Normal, FontStretches.Normal, FontWeights.Normal, new SolidColorBrush(Colors.Red));
            // MsgFont gets the same FontInfo object as DefaultFont, not a separate copy.
            MsgFont = DefaultFont;
            MyInitializeThis();
            MarkNew(true);
        }

        ~Settings()
        {
            // The finalizer saves through App.Connection. Save throws for an invalid object or a
            // failed write, and nothing may escape the finalizer thread.
            try
            {
                Save(null);
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #region properties

        public UserPassword Password
        {
            get { return m_Password; }
            set
            {
                if (m_Password != value)
                {
                    m_Password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public double? PercentExtraZoomFactor
        {
            get { return m_PercentExtraZoomFactor; }
            set
            {
                if (m_PercentExtraZoomFactor != value)
                {
                    m_PercentExtraZoomFactor = value;
                    OnPropertyChanged("PercentExtraZoomFactor");
                }
            }
        }

        /// <summary>
        /// Returns the stored percentage as a fraction, for example 150 becomes 1.5. An unset or
        /// zero percentage is first recalculated from the screen and written back to the field
        /// without raising a change notification.
        /// </summary>
        public double? ExtraZoomFactor
        {
            get
            {
                if (!m_PercentExtraZoomFactor.HasValue || m_PercentExtraZoomFactor.Value == 0) m_PercentExtraZoomFactor = GetZoomFactorBasedOnVideoRes();
                return m_PercentExtraZoomFactor / 100;
            }
        }

        /// <summary>
        /// Configuração sobre subir o programa com o sistema
        /// </summary>
        public bool StartInvisible
        {
            get { return m_StartInvisible; }
            set
            {
                if (m_StartInvisible != value)
                {
                    m_StartInvisible = value;
                    OnPropertyChanged("StartInvisible");
                }
            }
        }

        /// <summary>
        /// There is no setter, so callers change the returned dictionary in place, and those
        /// changes raise no property notification.
        /// </summary>
        public Dictionary<string,double> ResizeSliderValues
        {
            get
            {
                if (m_ResizeSliderValues == null)
                    m_ResizeSliderValues = new Dictionary<string, double>();
                return m_ResizeSliderValues; 
            }
        }

        public string ThemeName
        {
            get { return m_ThemeName; }
            set
            {
                if (m_ThemeName != value)
                {
                    m_ThemeName = value;
                    OnPropertyChanged("ThemeName");
                }
            }
        }

        public bool DoSaveErrors
        {
            get { return m_DoSaveErrors; }
            set
            {
                if (m_DoSaveErrors != value)
                {
                    m_DoSaveErrors = value;
                    OnPropertyChanged("DoSaveErrors");
                }
            }
        }

        public bool ErrorsToMessages
        {
            get { return m_ErrorsToMessages; }
            set
            {
                if (m_ErrorsToMessages != value)
                {
                    m_ErrorsToMessages = value;
                    OnPropertyChanged("ErrorsToMessages");
                }
            }
        }

        public int DaysErrorsReturn
        {
            get { return m_DaysErrorsReturn; }
            set
            {
                if (m_DaysErrorsReturn != value)
                {
                    m_DaysErrorsReturn = value;
                    OnPropertyChanged("DaysErrorsReturn");
                }
            }
        }

        public int HoursErrorsReturn
        {
            get { return m_HoursErrorsReturn; }
            set
            {
                if (m_HoursErrorsReturn != value)
                {
                    m_HoursErrorsReturn = value;
                    OnPropertyChanged("HoursErrorsReturn");
                }
            }
        }

        /// <summary>
        /// Ativa para parar música ambiente e parar exibições com Screensavers
        /// </summary>
        public bool StopOnScreenSaver
        {
            get { return stopOnScreenSaver; }
            set
            {
                if (value != stopOnScreenSaver)
                {
                    stopOnScreenSaver = value;
                    OnPropertyChanged("StopOnScreenSaver");
                }
            }
        }

        /// <summary>
        /// Usuário dono dos dados
        /// </summary>
        public int OwnerId
        {
            get { return ownerId; }
            set
            {
                if (value != ownerId)
                {
                    ownerId = value;
                    OnPropertyChanged("OwnerId");
                }
            }
        }

        /// <summary>
        /// Ativa para iniciar o programa com o Windows
        /// </summary>
        public bool StartWithWindows
        {
            get { return startWithWindows; }
            set
            {
                if (value != startWithWindows)
                {
                    startWithWindows = value;
                    OnPropertyChanged("StartWithWindows");
                }
            }
        }

        /// <summary>
        /// Forçar o início da representação assim que o programa for iniciado
        /// </summary>
        public bool StartPlaying
        {
            get { return startPlaying; }
            set
            {
                if (value != startPlaying)
                {
                    startPlaying = value;
                    OnPropertyChanged("StartPlaying");
                }
            }
        }

        /// <summary>
        /// Read-only view of the two-second value set by the constructor and by MyInitializeThis;
        /// it is independent of MsgInterval.
        /// </summary>
        public TimeSpan DefaultMsgIntervalTimeSpan { get { return defaultMsgIntervalTimeSpan; } }

        /// <summary>
        /// Intervalo máximo entre apresentação de mensagens
        /// </summary>
        public float MsgInterval
        {
            get { return msgInterval; }
            set
            {
                if (value != msgInterval)
                {
                    msgInterval = value;
                    OnPropertyChanged("MsgInterval");
                }
            }
        }

        /// <summary>
        /// Transparência de 0% até 100%
        /// </summary>
        public double TextTransparency
        {
            get { return textTransparency; }
            set
            {
                if (value != textTransparency)
                {
                    textTransparency = value;
                    OnPropertyChanged("TextTransparency");
                }
            }
        }
        
        /// <summary>
        /// Tempo entre máximo e mínimo de uma mensagem
        /// </summary>
        public float MsgDuration
        {
            get { return msgDuration; }
            set
            {
                if (value != msgDuration)
                {
                    msgDuration = value;
                    OnPropertyChanged("MsgDuration");
                }
            }
        }

        /// <summary>
        /// Tempo entre mínimo e máximo de uma mensagem de erro
        /// </summary>
        public float ErrorMsgDuration
        {
            get { return m_ErrorMsgDuration; }
            set
            {
                if (m_ErrorMsgDuration != value)
                {
                    m_ErrorMsgDuration = value;
                    OnPropertyChanged("ErrorMsgDuration");
                }
            }
        }

        public FontInfo DefaultFont
        {
            get { return defaultFont; }
            set
            {
                if (value != defaultFont)
                {
                    defaultFont = value;
                    OnPropertyChanged("DefaultFont");
                }
            }
        }

        public FontInfo MsgFont
        {
            // Falls back to DefaultFont while msgFont is null, so an object with no message font
            // of its own still reports a usable font.
            get 
            {
                if( msgFont != null ) return msgFont;
                else return DefaultFont;
            }
            set
            {
                if (value != msgFont)
                {
                    msgFont = value;
                    OnPropertyChanged("MsgFont");
                }
            }
        }

        public MessagePositions MessagePosition
        {
            get { return messagePosition; }
            set
            {
                if (value != messagePosition)
                {
                    messagePosition = value;
                    OnPropertyChanged("MessagePosition");
                }
            }
        }

        public MsgListExibitionOrders MsgListExibitionOrder
        {
            get { return msgListExibitionOrder; }
            set
            {
                if (value != msgListExibitionOrder)
                {
                    msgListExibitionOrder = value;
                    OnPropertyChanged("MsgListExibitionOrder");
                }
            }
        }

        /// <summary>
        /// Forma de exibição da mensagens
        /// </summary>
        public MsgExibitionOrders MsgExibitionOrder
        {
            get { return msgExibitionOrder; }
            set
            {
                if (value != msgExibitionOrder)
                {
                    msgExibitionOrder = value;
                    OnPropertyChanged("MsgExibitionOrder");
                }
            }
        }
        #endregion

        #region static methods

        /// <summary>
        /// Acesso com o último id de usuário que escolheu Default
        /// </summary>
        /// <param name="_ownerId">O último id de usuário que escolheu Default</param>
        public static void WriteSettingsForNewUser(int _ownerId)
        {
            // The object initializer runs after the private constructor, so the new object is
            // marked new and Save inserts a row for _ownerId with constructor defaults. This does
            // not touch Instance, but because StartWithWindows starts out true, Save also writes
            // the Run registry entry.
            Settings n = new Settings() { OwnerId = _ownerId };
            n.Save();
        }

        #endregion
        #region private methods

        /// <summary>
        /// Reads at most one Data blob. If there is none, it returns fresh defaults. Objects
        /// restored from the database are marked neither new nor dirty, so a later Save updates
        /// their row instead of inserting a duplicate.
        /// </summary>
        private static Settings Load()
        {
            try
            {
                Settings s = null;

                string query;
                object ownerParam = null;
                // A logged-in user with a real Id gets the parameterized query. Otherwise the
                // query text itself selects the shared row with OwnerId -1, and no parameter is
                // added.
                if (App.User != null && App.User.Id != -1)
                {
                    query = "Select Data From Settings Where OwnerId=?";
                    ownerParam = App.User.Id;
                }
                else 
                    query = "Select Data From Settings Where OwnerId = -1";

                byte[] data = null;
                // The shared App.Connection is opened here. The finally block closes it if an
                // exception escapes before the explicit Close below.
                App.Connection.Open();
                OleDbCommand cmd = new OleDbCommand(query, App.Connection);
                cmd.CommandType = System.Data.CommandType.Text;
                if (ownerParam != null)
                    cmd.Parameters.AddWithValue("OwnerId", ownerParam);

                // Only the first matching row is read. If there are several rows for one owner,
                // the others are ignored.
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // Calling GetBytes with a null buffer returns the length of the field, not
                    // data, so this call only sizes the array.
                    long fieldCount = dr.GetBytes(0, 0, null, 0, int.MaxValue);
                    // The usual case: the field fits into one array, so a second GetBytes call
                    // with the real buffer copies it in a single read.
                    if (fieldCount <= int.MaxValue)
                    {
                        data = new byte[fieldCount];
                        fieldCount = dr.GetBytes(0, 0, data, 0, int.MaxValue);
                    }
                    else
                    {
                        // For longer fields, the loop reads in int.MaxValue chunks, moving the
                        // field offset and the buffer offset together. It stops as soon as a read
                        // returns less than a full chunk.
                        int startIndex = 0;
                        int chunkSize = int.MaxValue;

                        data = new byte[fieldCount];
                        fieldCount = dr.GetBytes(0, 0, data, 0, chunkSize);
                        while (fieldCount == chunkSize)
                        {
                            startIndex += chunkSize;
                            fieldCount = dr.GetBytes(0, startIndex, data, startIndex, chunkSize);
                        }
                    }
                }
                dr.Close();
                App.Connection.Close();

                // When data is null, no row matched. A new Settings object is then returned,
                // keeping its new flag so the first Save inserts.
                if (data != null)
                {
                    s = Util.DesserializeObject<Settings>(data);
                    s.MarkNew(false);
                    s.MarkDirty(false);
                }
                else
                {
                    s = new Settings();
                }

                return s;
            }
            catch (Exception ex)
            {
                // The error is first shown to the user and then passed to ThrowProcError. Load
                // returns null only if ThrowProcError returns normally.
                Util.MessageBox(ex.Message, "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.Cancel, MessageBoxOptions.None);
                Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), ex, System.Reflection.MethodBase.GetCurrentMethod());
                return null;
            }
            finally
            {
                if (App.Connection.State == System.Data.ConnectionState.Open)
                    App.Connection.Close();
            }
        }

        /// <summary>
        /// Resets the user-adjustable values in memory without saving them. OwnerId, ThemeName,
        /// Password, DefaultFont and the slider dictionary are left as they are.
        /// </summary>
        public void LoadDefaults()
        {
            PercentExtraZoomFactor = GetZoomFactorBasedOnVideoRes();
            StartPlaying = true;
            StartInvisible = false;
            StartWithWindows = true;
            MsgExibitionOrder = MsgExibitionOrders.Ordered;
            MsgListExibitionOrder = MsgListExibitionOrders.Ordered;
            MessagePosition = MessagePositions.Center;
            // MsgFont is set to the DefaultFont object itself, so the two share one instance
            // again.
            MsgFont = this.DefaultFont;
            DaysErrorsReturn = 1;
            HoursErrorsReturn = 0;
            DoSaveErrors = true;
            ErrorsToMessages = false;
            ErrorMsgDuration = 1.0f;
            // Assigning 0 first means the following assignment of 2 always differs from the stored
            // value. The setter therefore raises MsgInterval's change notification even when the
            // value was already 2. MsgDuration below uses the same pattern.
            MsgInterval = 0.0f;
            MsgInterval = 2.0f;
            MsgDuration = 0.0f;
            MsgDuration = 0.02f;
            TextTransparency = 0;
            StopOnScreenSaver = true;
        }

        /// <summary>
        /// Validation runs before the try, so an invalid object throws to the caller; every later
        /// failure, including database and registry errors, is handed to ThrowProcError. When conn
        /// is null the method opens and closes App.Connection itself, also on failure; a passed
        /// connection is left open.
        /// </summary>
        public void Save(OleDbConnection conn = null)
        {
            if (!this.IsValid)
                throw new LocalHandledException("As configurações apresentam dados inválidos e não podem ser salvas.");

            OleDbConnection connUsed = null;
            try
            {
                // Serializing before the connection opens means a serialization failure reaches
                // the catch block before any database work.
                Util.SerializeObject(this);

                if (conn == null)
                {
                    // Assigned after Open succeeds, so the finally closes only a connection this
                    // call opened.
                    App.Connection.Open();
                    connUsed = App.Connection;
                }
                else
                    connUsed = conn;

                // IsNew is true for objects made by the constructor and false after Load or a
                // successful Save. It decides between the INSERT and UPDATE statements.
                if (IsNew)
                {
                    // OleDb binds parameters by position, not by name. The first parameter added
                    // fills the first placeholder, so the order of AddWithValue calls must follow
                    // the placeholders in the SQL text.
                    OleDbCommand cmd = new OleDbCommand("Insert Into Settings (OwnerId,Data) Values (@OwnerId,@Data)", connUsed);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("OwnerId", OwnerId);
                    cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new LocalHandledException("Erro na inclusão das configurações de usuário.");
                }
                else
                {
                    // The WHERE clause uses the OwnerId held now, so the statement updates the row
                    // whose OwnerId equals the current value. If no row matches, zero rows are
                    // affected and the check below throws.
                    OleDbCommand cmd = new OleDbCommand("Update Settings Set OwnerId=@OwnerId,Data=@Data Where OwnerId=" + OwnerId.ToString(), connUsed);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("OwnerId", OwnerId);
                    cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                    if (cmd.ExecuteNonQuery() == 0)
                        throw new LocalHandledException("Erro no salvamento das configurações de usuário.");
                }
                // This closes only a connection that Save opened itself. A connection passed in by
                // the caller stays open for the caller to manage.
                if (conn == null)
                    connUsed.Close();

                // The flags are cleared only after the write succeeds. If the insert or update
                // fails, they keep their values and a later Save repeats the same kind of
                // statement.
                MarkDirty(false);
                MarkNew(false);

                //Start the application 
                RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                // Reads this object, so the Run entry follows the settings being saved.
                if (StartWithWindows)//Put your current path to this file. 
                {
                    string path = "\"" + Assembly.GetExecutingAssembly().CodeBase + "\"";
                    path = path.Replace("file:///", "");
                    path = path.Replace("/", @"\");
                    key.SetValue(App.AppTitle, path + " /i");
                }
                else
                    key.DeleteValue(App.AppTitle, false);
            }
            catch (Exception ex)
            {
                // Every failure after validation, whether from the database or the registry, is
                // passed on here with the current method attached.
                Util.ThrowProcError(ex, System.Reflection.MethodBase.GetCurrentMethod());
            }
            finally
            {
                // connUsed is null if App.Connection.Open threw. It is non-null and open only if
                // this call opened it and the write failed before the Close above.
                if (conn == null && connUsed != null && connUsed.State == System.Data.ConnectionState.Open)
                    connUsed.Close();
            }

        }

        #endregion

        #region Load and Save

        /// <summary>
        /// Runs after deserialization has finished, so objects restored by Load get the same
        /// fix-ups the constructor applies through MyInitializeThis.
        /// </summary>
        [OnDeserializedAttribute]
        void OnDesserialized(StreamingContext context)
        {
            MyInitializeThis();
        }

        /// <summary>
        /// Shared by the constructor and the deserialization hook. The property setters used here
        /// raise change notifications, while the message interval field is set directly.
        /// </summary>
        void MyInitializeThis()
        {
            // An empty string replaces null, so code reading ThemeName after construction or
            // deserialization gets a string instead of null.
            if (this.ThemeName == null)
                this.ThemeName = "";

            if( !this.PercentExtraZoomFactor.HasValue || this.PercentExtraZoomFactor.Value == 0)
                this.PercentExtraZoomFactor = GetZoomFactorBasedOnVideoRes();

            defaultMsgIntervalTimeSpan = new TimeSpan(0, 0, 2);
        }

        /// <summary>
        /// Scales a 100% zoom to the primary screen height, relative to 768 pixels. A height of
        /// 1080 gives 1080 / 768 × 100 = 140.625. A height of 300 gives about 39.06, which is below
        /// 50, so 100 is used instead. If the screen query throws, the value stays at 100.
        /// </summary>
        private double GetZoomFactorBasedOnVideoRes()
        {
            double adjust = 100;
            try
            {
                adjust = (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 768.0 * 100; //podemos deixar o ajuste necessário atrelado à resolução de vídeo
                // The test is strictly less than 50, so a screen height of 384, which gives
                // exactly 50, keeps 50.
                if (adjust < 50) adjust = 100;
            }
            catch (Exception)
            {
            }
            return adjust;
        }

        #endregion

        #region validation

        /// <summary>
        /// The delegates read this object, so each Settings object validates its own values.
        /// </summary>
        protected override List<Rule> CreateRules()
        {
            List<Rule> ret = base.CreateRules();
            // The zoom factor is nullable, so a null value makes both comparisons false and breaks
            // this rule. The limits are 10 and 1000 percent inclusive, and the screen-based
            // default of 50 or more passes.
            ret.Add(new SimpleRule("PercentExtraZoomFactor", "Fator extra de zoom deve estar entre 10% e 1000%.", delegate() { if (this.PercentExtraZoomFactor >= 10 && this.PercentExtraZoomFactor <= 1000) return true; else return false; }));
            // The limits are 1 and 60 inclusive, so the value of 2 left by LoadDefaults passes,
            // while the 0 it assigns in between would not.
            ret.Add(new SimpleRule("MsgInterval", "Intervalo entre mensagens deve estar entre 1 e 60 segundos.", delegate() { if (this.MsgInterval >= 1 && this.MsgInterval <= 60) return true; else return false; }));
            ret.Add(new SimpleRule("MsgDuration", "Duração de mensagens deve estar entre 0,01 e 5 segundos.", delegate() { if (this.MsgDuration >= 0.01f && this.MsgDuration <= 5) return true; else return false; }));
            // The hour and day limits are inclusive at both ends: 0 to 24 hours and 0 to 30 days.
            // The defaults of 0 hours and 1 day are within range.
            ret.Add(new SimpleRule("HoursErrorsReturn", "Horas para reapresentar exercícios não pode ser maior que 24 nem menor que zero.", delegate() { if (this.HoursErrorsReturn <= 24 && this.HoursErrorsReturn >= 0) return true; else return false; }));
            ret.Add(new SimpleRule("DaysErrorsReturn", "Dias para reapresentar exercícios não pode ser maior que 30 nem menor que zero.", delegate() { if (this.DaysErrorsReturn <= 30 && this.DaysErrorsReturn >= 0) return true; else return false; }));
            ret.Add(new SimpleRule("ErrorMsgDuration", "Duração de mensagens de erros deve estar entre 0,01 e 5 segundos.", delegate() { if (this.ErrorMsgDuration >= 0.01f && this.ErrorMsgDuration <= 5) return true; else return false; }));
            return ret;
        }

        #endregion
    }

    /// <summary>
    /// Turns a parameterless predicate into a Rule. The predicate holds whatever it checks itself,
    /// so ValidateRule does not read the domainObject argument.
    /// </summary>
    public class SimpleRule : Rule
    {
        SimpleRuleDelegate _ruleDelegate;
        public SimpleRule(string propertyName, string brokenDescription, SimpleRuleDelegate ruleDelegate)
            : base(propertyName, brokenDescription)
        {
            RuleDelegate = ruleDelegate;
        }

        /// <summary>
        /// The delegate is held behind a protected virtual property, so a subclass can provide a
        /// different delegate than the one passed to the constructor.
        /// </summary>
        protected virtual SimpleRuleDelegate RuleDelegate
        {
            get { return _ruleDelegate; }
            set { _ruleDelegate = value; }
        }

        public override bool ValidateRule(ViewModelBase domainObject)
        {
            // The result is whatever the delegate returns right now. If the delegate is null, this
            // call throws a NullReferenceException.
            return RuleDelegate();
        }
    }
}
