/*
 * Drives a speed-reading view: one shared ReaderVm holds the text, splits it into word matches and
 * shows a few words at a time in CurrentChunk, moved forward by a DispatcherTimer or by step
 * commands. Its settings (rate, chunk size, panel width, font, background colour and text) are
 * kept as one serialized BLOB in the RapidReading table. Load reads that BLOB back when Instance
 * is first read, and Save writes it as an insert or an update depending on IsNew. Changing the
 * text, rate or chunk size stops playback, recomputes what it needs and restarts playback if it
 * was running. Construction and deserialization both run MyInitializeThis, which rebuilds the
 * commands and the brush that are not serialized. RequestState is a separate holder for the
 * buffers and web request objects used when reading data asynchronously.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using ValdeRix.Commands;
using ColorFont;
using ValdeRix.Properties;
using MessageBox = System.Windows.MessageBox;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Marked Serializable because Save stores the whole object through Util.SerializeObject.
    /// Fields tagged NonSerialized are left out of the stored data: the timer, the commands, the
    /// brush, the chunk matches, the file name, the default font and the playing flag.
    /// </summary>
    [Serializable()]
    public class ReaderVm : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Private, so instances come only from Load through the Instance property. A fresh object
        /// is marked new, so its first Save inserts a row instead of updating one.
        /// </summary>
        private ReaderVm()
        {
            //THIS FUNCTION CAN BE ACCESSED ONLY FROM INSTANCE PROPERTY
            MyInitializeThis();
            MarkNew(true);
        }
        #endregion

        #region Properties

        

        /// <summary>
        /// Created by StartStop or CommandRestart and set to null on stop. Timer_Tick treats a null
        /// timer as a signal to stop.
        /// </summary>
        [NonSerialized]
        public DispatcherTimer Timer;

        /// <summary>
        /// Mirrors InEdition. Setting it to a different value begins an edit on the shared Instance
        /// when that instance has none open, and cancels the open edit otherwise.
        /// </summary>
        public bool ExpanderExpanded
        {
            get { return InEdition; }
            set
            {
                if (this.InEdition != value)
                {
                    if (!Instance.InEdition) { BeginEdit(); }
                    else
                        { CancelEdit(); }

                    OnPropertyChanged("ExpanderExpanded");
                }
            }
        }

        [NonSerialized]
        private bool m_Playing;
        /// <summary>
        /// True while the timer should advance chunks. The backing field is not serialized, so a
        /// loaded reader starts stopped.
        /// </summary>
        public bool Playing
        {
            get { return m_Playing; }
            set
            {
                if (m_Playing != value)
                {
                    m_Playing = value;
                    OnPropertyChanged("Playing");
                }
            }
        }

        /// <summary>
        /// Slider position that IndexFileSlider uses when the display mode is not flashing.
        /// </summary>
        private int IndScroller;

        /// <summary>
        /// Serializable form of the background colour, opaque mid grey by default. Background is
        /// derived from it because the brush itself is not serialized.
        /// </summary>
        private RGBA m_ColorData = new RGBA(128, 128, 128, 255);
        public RGBA ColorData
        {
            get
            {
                return m_ColorData;
            }
            // A null value falls back to the same grey default, so this setter never leaves the
            // colour null. In both cases the brush is rebuilt, and the Background setter then
            // copies that brush's colour back into m_ColorData.
            set
            {
                if (value != null)
                {
                    m_ColorData = value;
                    Background = RGBA.GetSolidColor(m_ColorData);
                }
                else
                {
                    m_ColorData = new RGBA(128, 128, 128, 255);
                    Background = RGBA.GetSolidColor(m_ColorData);
                }
            }
        }

        [NonSerialized]
        private SolidColorBrush m_Background;
        /// <summary>
        /// Brush shown behind the reader. The getter builds it lazily from ColorData, which covers
        /// objects whose brush was not restored. The setter copies the brush colour into
        /// m_ColorData so the saved colour follows the user's pick. A null brush resets the stored
        /// colour to opaque white.
        /// </summary>
        public SolidColorBrush Background
        {
            get
            {
                if (m_Background == null && ColorData != null) { m_Background = RGBA.GetSolidColor(ColorData); }
                return m_Background;
            }
            set
            {
                if (m_Background != value)
                {
                    m_Background = value;
                    if (m_Background != null) { m_ColorData = new RGBA(value.Color.R, value.Color.G, value.Color.B, value.Color.A); }
                    else
                    {
                        m_ColorData = new RGBA(255, 255, 255, 255);
                    }
                    OnPropertyChanged("Background");
                }
            }
        }


        /// <summary>
        /// Starts empty. MyInitializeThis replaces an empty or blank text with the embedded default
        /// text.
        /// </summary>
        private string m_LoadedText = "";

        public string LoadedText
        {
            get { return m_LoadedText; }
            // New text invalidates the word matches and the position. Playback is paused, the text
            // is split again, IndChunk returns to -1 (before the first word), the display is
            // cleared, and playback resumes if it was running. GetChunks itself assigns a
            // normalized LoadedText, which re-enters this setter. The inner GetChunks call returns
            // at once because of the gettingchunks flag.
            set
            {
                if (m_LoadedText != value)
                {
                    m_LoadedText = value;
                    OnPropertyChanged("LoadedText");

                    try
                    {
                        bool bStarted = false;
                        if (Playing)
                        {
                            bStarted = Playing;
                            StartStop(StartStopAction.stop);
                        }
                        GetChunks();
                        IndChunk = -1;
                        CurrentChunk = "";

                        if (bStarted) { StartStop(StartStopAction.start); }

                    }
                    catch (Exception er)
                    {
                        // On failure the timer is stopped so it does not keep ticking over matches
                        // that no longer fit the text.
                        StartStop(StartStopAction.stop);
                        Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
                    }
                    
                }
            }
        }

        /// <summary>
        /// None of the commands is serialized. MyInitializeThis creates them, both from the
        /// constructor and after deserialization.
        /// </summary>
        [NonSerialized]
        private RelayCommand commandRestart;
        public RelayCommand CommandRestart { get { return commandRestart; } }

        [NonSerialized]
        private RelayCommand commandSave;
        public RelayCommand CommandSave { get { return commandSave; } }

        [NonSerialized]
        private RelayCommand commandStartStop;
        public RelayCommand CommandStartStop { get { return commandStartStop; } }

        [NonSerialized]
        private RelayCommand commandCancel;
        public RelayCommand CommandCancel { get { return commandCancel; } }

        [NonSerialized]
        private RelayCommand commandRestoreDefaults;
        public RelayCommand CommandRestoreDefaults { get { return commandRestoreDefaults; } }

        [NonSerialized]
        private RelayCommand commandMoveLeft;
        public RelayCommand CommandMoveLeft { get { return commandMoveLeft; } }

        [NonSerialized]
        private RelayCommand commandMoveRight;
        public RelayCommand CommandMoveRight { get { return commandMoveRight; } }

        
        [NonSerialized]
        private RelayCommand commandBackground;
        public RelayCommand CommandBackground
        {
            get
            {
                return commandBackground;
            }
        }

        [NonSerialized]
        private RelayCommand commandBeginEdit;
        public RelayCommand CommandBeginEdit
        {
            get
            {
                return commandBeginEdit;
            }
        }

        //SINGLETON
        private static ReaderVm m_Instance;
        /// <summary>
        /// The field is only set here, so later reads reuse the first loaded object. While the
        /// field is still null, each read outside the designer calls Load again. In the designer
        /// nothing is loaded.
        /// </summary>
        public static ReaderVm Instance
        {
            get
            {
                if (!Util.IsInDesignerMode && m_Instance == null)
                {
                    m_Instance = Load();
                }
                return m_Instance;
            }
        }
        #endregion

        #region Properties


        /// <summary>
        /// Path of the text file. It is not serialized, so it must be set again in each session to
        /// reload a file.
        /// </summary>
        [NonSerialized]
        private string m_FileName;

        private PanelWidthEnum m_PanelWidth = PanelWidthEnum.Quatrocentos;

        private WordsPerChunkEnum m_WordsPerChunk = WordsPerChunkEnum.Um;

        private DisplayModeEnum m_DisplayMode;

        /// <summary>
        /// The default of 200 words per minute gives a 300 ms tick in StartStop (60000 / 200).
        /// CreateRules accepts only 100 to 3000.
        /// </summary>
        private int m_WordsPerMinute = 200;

        [NonSerialized]
        private ColorFont.FontInfo defaultFont;

        /// <summary>
        /// Word matches of LoadedText produced by GetChunks. Each Match's Value is a word of the
        /// normalized text. Because the field is not serialized, the Chunks getter rebuilds it on
        /// demand.
        /// </summary>
        [NonSerialized]
        private MatchCollection m_Chunks;

        private string m_CurrentChunk;

        private ColorFont.FontInfo m_Font;

        /// <summary>
        /// After a forward step this is the index into Chunks of the last word shown. -1 means
        /// nothing has been shown yet, and Chunks.Count means the end was reached.
        /// </summary>
        private int m_IndChunk = -1;

        public PanelWidthEnum PanelWidth
        {
            get { return m_PanelWidth; }
            set
            {
                if (m_PanelWidth != value)
                { m_PanelWidth = value; OnPropertyChanged("PanelWidth"); }
            }
        }

        
        /// <summary>
        /// While playing, a stop and start pass the change through StartStop, which rebuilds the
        /// timer from the current settings.
        /// </summary>
        public WordsPerChunkEnum WordsPerChunk
        {
            get { return m_WordsPerChunk; }
            set
            {
                if (m_WordsPerChunk != value)
                {
                    m_WordsPerChunk = value; OnPropertyChanged("WordsPerChunk");


                    try
                    {
                        if (Playing) { StartStop(StartStopAction.stop); StartStop(StartStopAction.start); }
                    }
                    catch (Exception er)
                    {
                        Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
                    }
                }
            }
        }

        /// <summary>
        /// Hidden only in txt_full mode. The DisplayMode setter raises a change for this property.
        /// </summary>
        public bool ShowTextPanel
        {
            get
            { if (DisplayMode == DisplayModeEnum.txt_full) { return false; } else return true; }

        }


        /// <summary>
        /// While playing, stop and start recreate the timer so its interval becomes 60000 / the new
        /// rate. For example, 400 gives 150 ms.
        /// </summary>
        public int WordsPerMinute
        {
            get { return m_WordsPerMinute; }
            set
            {
                if (m_WordsPerMinute != value)
                {
                    m_WordsPerMinute = value;
                    OnPropertyChanged("WordsPerMinute");

                    try
                    {
                        if (Playing) { StartStop(StartStopAction.stop); StartStop(StartStopAction.start); }
                    }
                    catch (Exception er)
                    {
                        Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
                    }


                }
            }
        }


        /// <summary>
        /// In flashing mode the slider reads and writes IndChunk directly. Dragging it therefore
        /// moves where the next forward step begins, at IndChunk + 1.
        /// </summary>
        public int IndexFileSlider
        {
            get
            {
                if (DisplayMode == DisplayModeEnum.flashing) { return IndChunk; } else return IndScroller;
            }
            set
            {

                if (DisplayMode == DisplayModeEnum.flashing)
                {
                    if (IndChunk != value) { IndChunk = value; OnPropertyChanged("IndexFileSlider"); }


                }

                else

                {
                 
                    if (IndScroller != value) { IndScroller = value; OnPropertyChanged("IndexFileSlider"); }
                }


            }
        }

        /// <summary>
        /// In flashing mode the slider range ends at the last match index, or at 0 when there are
        /// no matches. The setter ignores its value and only asks bindings to read the getter
        /// again.
        /// </summary>
        public int MaxFileSlider
        {
            get
            {
                if (DisplayMode == DisplayModeEnum.flashing) { if (Chunks != null) { return Chunks.Count - 1; } else { return 0; } }
                else { return this.LoadedText.Trim().Length - 1; }
            }
            set
            {

                OnPropertyChanged("MaxFileSlider");
            }
        }

        /// <summary>
        /// A blank name is stored and announced but loads nothing. Otherwise the file is read with
        /// playback paused and then resumed, as in the LoadedText setter.
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
            set
            {
                if (m_FileName != value)
                {
                    m_FileName = value;
                    OnPropertyChanged("FileName");


                    if (m_FileName.Trim().Length == 0) { return; }

                    try
                    {
                        bool bStarted = false;
                        if (Playing)
                        {
                            bStarted = Playing;
                            StartStop(StartStopAction.stop);
                        }
                        LoadNewText();

                        if (bStarted) { StartStop(StartStopAction.start); }

                    }
                    catch (Exception er)
                    {
                        StartStop(StartStopAction.stop);
                        Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
                    }

                }

            }
        }

        public DisplayModeEnum DisplayMode
        {
            get
            {
                return DisplayModeEnum.flashing;
            }
            // ShowTextPanel and Wrapp are computed from the mode, so their change notices are
            // raised along with it.
            set
            {

                if (m_DisplayMode != value)
                {
                    m_DisplayMode = value;
                    OnPropertyChanged("DisplayMode");
                    OnPropertyChanged("ShowTextPanel");
                    OnPropertyChanged("Wrapp");

                }
            }
        }


        /// <summary>
        /// Built once on first use: size 16, bold, with a black brush. Font and LoadDefaults fall
        /// back to this same object.
        /// </summary>
        public FontInfo DefaultFont
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = new FontInfo(new FontFamily("Microsoft Sans Serif"), 16, FontStyles.Normal, FontStretches.Normal, FontWeights.Bold, new SolidColorBrush(Colors.Black));
                }
                return defaultFont;
            }
        }


        public int IndChunk
        {
            get { return m_IndChunk; }
            set
            {
                if (m_IndChunk != value)
                {
                    m_IndChunk = value;
                    OnPropertyChanged("IndChunk");
                }
            }
        }

        /// <summary>
        /// A null collection is rebuilt from LoadedText when read, so callers such as FlashChunks2
        /// and Timer_Tick can index it directly.
        /// </summary>
        public MatchCollection Chunks
        {
            get
            {
                if (m_Chunks == null) { GetChunks(); }
                return m_Chunks;
            }
            set
            {
                if (m_Chunks != value)
                {
                    m_Chunks = value;
                    OnPropertyChanged("Chunks");
                }
            }
        }


        /// <summary>
        /// Text on display: the words of one step joined by single spaces. It is emptied when the
        /// text changes.
        /// </summary>
        public string CurrentChunk
        {
            get { return m_CurrentChunk; }
            set
            {
                if (CurrentChunk != value)
                {
                    m_CurrentChunk = value;
                    OnPropertyChanged("CurrentChunk");
                }
            }
        }

        /// <summary>
        /// A null font reads back as DefaultFont, and that object is then kept in m_Font.
        /// </summary>
        public FontInfo Font
        {
            get
            {
                if (m_Font == null) { m_Font = DefaultFont; }
                return m_Font;
            }
            set
            {
                if (m_Font != value)
                {
                    m_Font = value;
                    OnPropertyChanged("Font");
                }
            }
        }
        /// <summary>
        /// Wraps only in flashing mode. The setter discards its value, so a two-way binding has no
        /// effect.
        /// </summary>
        public TextWrapping Wrapp
        {
            get
            {
                if (DisplayMode == DisplayModeEnum.flashing) { return TextWrapping.Wrap; } else return TextWrapping.NoWrap;
            }
            set
            {

            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Timer step that always moves forward one chunk.
        /// </summary>
        private void FlashChunks()
        {

            FlashChunks2(1);



            return;


        }

        /// <summary>
        /// FlashChunks2 resets this to false on every step.
        /// </summary>
        public bool DraggingTextSlider
        {
            get;
            set;
        }

        /// <summary>
        /// Number of words taken by the latest FlashChunks2 call; IndChunk moves by this amount.
        /// </summary>
        public int ChunkWrdCount { get; set; }

        /// <summary>
        /// Shows in CurrentChunk the next chunk (direction 1) or the previous chunk (any other
        /// value) of up to WordsPerChunk words, and moves IndChunk. A forward step stops early
        /// after a word ending in '.', '?' or '!', so the chunk does not cross a sentence end.
        /// Reaching either end of the text shows a message, stops playback and leaves IndChunk at
        /// Chunks.Count or -1.
        /// </summary>
        private void FlashChunks2(int direction)
        {



            DraggingTextSlider = false;

            // Empty or whitespace-only text stops playback and clears the display before any match
            // is indexed.
            if (this.LoadedText.Trim().Length == 0)
            {
                StartStop(StartStopAction.stop);

                CurrentChunk = "";
                return;
            }




            string sTemp = "";
            int i;
            // The enum's integer value is used as the word limit per chunk.
            int ChunkMaxCount = (int)(WordsPerChunk);

            // Matches a word whose trimmed text ends in '.', '?' or '!'.
            Regex rgx = new Regex(@"[\?\.!]$", RegexOptions.Multiline);
            int LastInd = IndChunk;

            this.ChunkWrdCount = 0;


            // Example with WordsPerChunk 3, IndChunk -1 and the words 'Hi.', 'there', 'you'. The
            // first call takes only 'Hi.' because it ends a sentence, so ChunkWrdCount is 1. Since
            // -1 + 1 = 0 is below Count - 1 = 2, IndChunk becomes 0.
            if (direction == 1)
            {
                LastInd++;

                for (i = 0; i < ChunkMaxCount && LastInd <= Chunks.Count - 1; LastInd++, i++)
                {
                    if (rgx.IsMatch(Chunks[LastInd].Value.Trim()))
                    {
                        sTemp = sTemp + " " + Chunks[LastInd].Value;
                        this.ChunkWrdCount++;

                        LastInd++;
                        break;

                    }

                    sTemp = sTemp + " " + Chunks[LastInd].Value;
                    this.ChunkWrdCount++;

                }

                sTemp = sTemp.Trim();
                CurrentChunk = sTemp;

                // The end test uses the index of the last word shown. Continuing the example, the
                // next call takes 'there you', and 0 + 2 = 2 reaches Count - 1. The chunk is still
                // displayed, the end message appears and IndChunk is set to 3 (Chunks.Count).
                // Timer_Tick treats that value as finished, and StartStop starts again from the
                // first word.
                if (this.IndChunk + this.ChunkWrdCount >= Chunks.Count - 1)
                {

                    Util.MessageBox("Final do texto!", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    StartStop(StartStopAction.stop);
                    IndChunk = Chunks.Count;
                    return;
                }
                else IndChunk = IndChunk + this.ChunkWrdCount;
                return;

            }


            //direcao == -1


            LastInd--;


            // Takes the WordsPerChunk words that end at IndChunk - 1, in text order. Near the
            // start, where fewer words come before, it takes words from index 0 up to LastInd
            // instead. With WordsPerChunk 3 and IndChunk 10, words 7, 8 and 9 are shown and
            // IndChunk becomes 7. With IndChunk 2, words 0 and 1 are shown; since 2 - 2 = 0, the
            // start message appears and IndChunk becomes -1.
            for (i = 0; i < ChunkMaxCount && LastInd >= 0; i++)
            {
                if (LastInd >= ChunkMaxCount - 1)
                {
                    // Match.ToString returns the matched text, so concatenating the match itself
                    // appends the word.
                    sTemp = sTemp + " " + Chunks[LastInd - ChunkMaxCount + i + 1];
                    this.ChunkWrdCount++;
                }
                else
                {
                    if (i > LastInd) { break; }


                    sTemp = sTemp + " " + Chunks[i];
                    this.ChunkWrdCount++;
                }

            }

            if (LastInd >= ChunkMaxCount)
            {
                LastInd = LastInd - ChunkMaxCount;
            }
            else { LastInd = -1; }



            sTemp = sTemp.Trim();

            CurrentChunk = sTemp;

            if (this.IndChunk - this.ChunkWrdCount <= 0)
            {
                Util.MessageBox("Início do texto atingido!", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                StartStop(StartStopAction.stop);
                IndChunk = -1;
                return;
            }
            else IndChunk = IndChunk - this.ChunkWrdCount;


        }

        /// <summary>
        /// Reads the whole file named by FileName. Assigning LoadedText already splits the text and
        /// resets the position through its setter. The following GetChunks call and reset repeat
        /// that work on the normalized text.
        /// </summary>
        private void LoadNewText()
        {
            try
            {
                if (FileName.Trim().Length > 0)
                {
                    using (StreamReader sr = new StreamReader(m_FileName))
                    {
                        LoadedText = sr.ReadToEnd();
                    }

                    GetChunks();
                    IndChunk = -1; //para não atrapalhar o timer



                }
            }
            catch (Exception er)
            {
                Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Re-entry guard for GetChunks. It is static, so every ReaderVm object shares it. The
        /// finally block clears it even when splitting throws.
        /// </summary>
        static bool gettingchunks;

        /// <summary>
        /// Normalizes spacing around punctuation, writes the result back to LoadedText and splits
        /// it into words. The first replacement removes whitespace before closing punctuation, so
        /// 'word .' becomes 'word.'. The second removes whitespace after an opening bracket or a
        /// hyphen, so '( a' becomes '(a'. The final split takes runs of 1 to 30 non-whitespace
        /// characters, so a 45-character run yields two matches, of 30 and 15.
        /// </summary>
        private void GetChunks()
        {
            try
            {
                if (gettingchunks) { return; }

                gettingchunks = true;


                using (new WpfHourGlass())
                {
                    string sTemp = Regex.Replace(LoadedText, @"\s+([\.\?!:\-;\),\]\}]|\.{3})", (m) => { return m.Value.Trim(); });
                    sTemp = Regex.Replace(sTemp, @"[\(\[\{\-]\s+", (m) => { return m.Value.Trim(); });
                    // Inserts a space after punctuation that is directly followed by a non-space
                    // character other than a dot, so an ellipsis stays whole. For example "a,b"
                    // becomes "a, b", so each side becomes its own word match.
                    LoadedText = Regex.Replace(sTemp, @"([\.\?\!\:;—§,]|\.{3})[^\s\.]", (m) =>
                    {

                        string value = m.Value.Trim();
                        // The match ends with the character that follows the punctuation, so the
                        // space is inserted before that last character only.
                        return value.Substring(0, value.Length - 1) + " " + value.Substring(value.Length - 1);
                    });

                    Chunks = Regex.Matches(LoadedText, @"\S{1,30}");
                    gettingchunks = false;
                }
            }
            catch (Exception er)
            {
                StartStop(StartStopAction.stop);
                Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                gettingchunks = false;
            }
        }


        /// <summary>
        /// Reads the first row of RapidReading and deserializes its Data BLOB into the reader.
        /// GetBytes with a null buffer returns the field length, which sizes the array before the
        /// real read. A loaded reader is marked neither new nor dirty, so later Saves update its
        /// row. With no row, a new default reader is built, which Save will insert.
        /// </summary>
        private static ReaderVm Load()
        {

            ReaderVm result = null;

            try
            {
                string sSql = "Select Data From RapidReading";

                byte[] data2 = null;
                App.Connection.Open();
             


                OleDbCommand cmd = new OleDbCommand(sSql, App.Connection) { CommandType = System.Data.CommandType.Text };
                OleDbDataReader reader = cmd.ExecuteReader();


                if (reader.Read())
                {
                    // Get the data into the buffer
                    // Passing a buffer of null in the 2nd read determines the length of the data and returns it
                    long numBytes = reader.GetBytes(0, 0, null, 0, Int32.MaxValue);
                    // Determine if the data will fit in a single read
                    if (numBytes <= Int32.MaxValue)
                    {
                        // Create the array to hold the blob
                        data2 = new byte[numBytes];
                        // Read the blob into our array
                        numBytes = reader.GetBytes(0, 0, data2, 0, Int32.MaxValue);
                    }
                    else
                    {
                        Int32 startIndex = 0;
                        Int32 segmentSize = Int32.MaxValue;
                        // Create the array to hold the blob
                        data2 = new byte[numBytes];
                        // Read the data into the array by segments
                        numBytes = reader.GetBytes(0, 0, data2, 0, segmentSize);
                        while (numBytes == segmentSize)
                        {
                            startIndex += segmentSize;
                            numBytes = reader.GetBytes(0, startIndex, data2, startIndex, segmentSize);
                        }
                    }
                }
                reader.Close();

                App.Connection.Close();


                if (data2 != null)
                {
                    result = Util.DesserializeObject<ReaderVm>(((byte[])data2));
                    result.MarkNew(false);
                    result.MarkDirty(false);
                }
                else
                {
                    result = new ReaderVm();
                }

                return result;

            }
            catch (Exception er)
            {
                Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Closes the shared connection only if an error left it open; the normal path has
                // already closed it.
                if (App.Connection.State == System.Data.ConnectionState.Open) { App.Connection.Close(); }
            }

            return result;
        }

        /// <summary>
        /// Errors from Save, including its validation exception, are passed to
        /// Util.ShowEventHandlerError instead of escaping the command.
        /// </summary>
        private void CommandSave_Executed(object args)
        {
            try
            {

                Save();
                Util.MessageBox("Dados salvos com sucesso!", "Lorsavan - ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandSave(object args) { return true; }




        private void CommandRestoreDefaults_Executed(object args)
        {
            try
            {
                LoadDefaults();
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandRestoreDefaults(object args) { return true; }




        /// <summary>
        /// Does nothing unless an edit is open.
        /// </summary>
        private void CommandCancel_Executed(object args)
        {
            try
            {
                if (InEdition) { CancelEdit(); }
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandCancel(object args) { return true; }

        /// <summary>
        /// Toggles playback based on the current Playing value.
        /// </summary>
        private void CommandStartStop_Executed(object args)
        {
            try
            {
                if (Playing) { StartStop(StartStopAction.stop); }
                else StartStop(StartStopAction.start);
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandStartStop(object args) { return true; }


        private void CommandBeginEdit_Executed(object args)
        {
            try
            {
                BeginEdit();


            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandBeginEdit(object args) { return true; }

        /// <summary>
        /// On start, makes sure matches exist and sends an out-of-range IndChunk back to -1, so the
        /// next tick shows the first word. That covers Chunks.Count left by reaching the end. In
        /// flashing mode the timer interval is 60000 / WordsPerMinute milliseconds, for example 300
        /// ms at 200. On stop, Playing is cleared and the timer is discarded.
        /// </summary>
        public void StartStop(StartStopAction action)
        {
            if (action == StartStopAction.start)
            {

                // The Chunks getter already rebuilds a null collection; this call also handles an
                // empty one.
                if (Chunks == null || Chunks.Count == 0) { GetChunks(); }
                if (IndChunk > Chunks.Count - 1 || IndChunk < 0)
                {
                    IndChunk = -1;
                }
                Playing = true;

                if (DisplayMode == DisplayModeEnum.flashing)
                {
                    int ms = 60000 / this.WordsPerMinute;
                    Timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, ms), DispatcherPriority.Normal, Timer_Tick, Dispatcher.CurrentDispatcher);
                }
                else //scrolling
                {
                    int wordscount = this.LoadedText.Length / this.Chunks.Count;
                    int ChunkMaxCount = (int)WordsPerChunk;
                    int WordsPerMinutealt = wordscount * WordsPerMinute;
                    int ms = 60000 / WordsPerMinutealt;
                    Timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, ms), DispatcherPriority.Normal, Timer_Tick, Dispatcher.CurrentDispatcher);
                }

                Timer.Start();
            }
            else
            {
                // Stop timer
                Playing = false;
                if (Timer != null)
                {
                    Timer.Stop();
                    Timer = null;
                }

            }
        }

        /// <summary>
        /// Sets each setting through its setter, so a running timer restarts with the default rate
        /// and chunk size. LoadedText is left unchanged.
        /// </summary>
        private void LoadDefaults()
        {
            this.DisplayMode = DisplayModeEnum.flashing;
            this.WordsPerChunk = WordsPerChunkEnum.Um;
            this.WordsPerMinute = 200;
            this.PanelWidth = PanelWidthEnum.Quatrocentos;
            this.Font = DefaultFont;
            this.ColorData = new RGBA(128, 128, 128, 255);
        }

        /// <summary>
        /// The chosen colour is applied only when the dialog is confirmed; a cancel keeps the
        /// current background.
        /// </summary>
        private void CommandBackground_Executed(object args)
        {
            try
            {
                System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();

                if (cd.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

                var color = cd.Color;


                // The dialog returns a System.Drawing colour, so its four channels are copied into
                // a WPF Color. The Background setter then stores them in ColorData.
                Color op = new Color();
                op.R = color.R; op.G = color.G; op.B = color.B; op.A = color.A;
                this.Background = new SolidColorBrush(op);
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandBackground(object args) { return true; }

        /// <summary>
        /// Writes the serialized object into the Data column of RapidReading. A new object is
        /// inserted; otherwise an update with no WHERE clause rewrites every row of the table. A
        /// connection passed in is used as it is and left open. Without one, the shared
        /// App.Connection is opened here and closed on both success and failure. On success the
        /// edit is committed and the object is marked clean and not new, so the next Save updates.
        /// </summary>
        public void Save(OleDbConnection conn = null)
        {


            // Invalid settings are rejected before any connection is opened.
            if (!this.IsValid)
            {
                throw new LocalHandledException("As configurações de RapidReading apresentam dados inválidos e não podem ser salvas.");
            }




            OleDbConnection conn2 = null;


            try
            {
                Util.SerializeObject(this);

                if (conn == null)
                {
                    conn2 = App.Connection; conn2.Open();
                }
                else { conn2 = conn; }


                {
                    if (IsNew)
                    {

                        OleDbCommand cmd = new OleDbCommand("Insert Into RapidReading (Data) Values (@Data)", conn2) { CommandType = System.Data.CommandType.Text };
                        cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                        int resul = cmd.ExecuteNonQuery();
                        // Zero affected rows counts as failure and is raised as a handled
                        // exception.
                        if (resul == 0) { throw new LocalHandledException("Erro na inclusão das configurações de RapidReading."); }
                    }
                    else
                    {
                        OleDbCommand cmd = new OleDbCommand("Update RapidReading Set Data=@Data", conn2) { CommandType = System.Data.CommandType.Text };
                        cmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));
                        int resul = cmd.ExecuteNonQuery();
                        if (resul == 0) { throw new LocalHandledException("Erro no salvamento das configurações de RapidReading."); }
                    }
                }

                if (conn == null) { conn2.Close(); }

                // ApplyEdit ends the edit session, and the explicit notice refreshes bindings on
                // InEdition, such as the expander.
                this.ApplyEdit();
                this.RaisePropertyChanged("InEdition");


                MarkDirty(false);
                MarkNew(false);//IN THIS CASE, AFTER SAVE THE OBJECT AREN´T NEW ANYMORE

            }
            catch (Exception er)
            {
                if (conn2 != null && conn2.State == System.Data.ConnectionState.Open && conn == null)
                { conn2.Close(); }
                Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
            }

        }

        /// <summary>
        /// Runs after deserialization to rebuild what was not serialized: the commands, the brush,
        /// and the default text when none was stored. Errors are reported instead of thrown.
        /// </summary>
        [OnDeserialized()]
        private void OnDesserialized(StreamingContext context)
        {
            try
            {
                MyInitializeThis();
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }
        public override void BeginEdit()
        {
            base.BeginEdit();
            this.ExpanderExpanded = InEdition;
        }
        /// <summary>
        /// After base.CancelEdit, the brush is built again from ColorData, because the brush itself
        /// is not part of the stored state.
        /// </summary>
        public override void CancelEdit()
        {
            base.CancelEdit();
            this.ExpanderExpanded = InEdition;

            //reinicia o background
            Background = RGBA.GetSolidColor(ColorData);
        }

        public override void ApplyEdit()
        {
            base.ApplyEdit();
            this.ExpanderExpanded = InEdition;
        }
        /// <summary>
        /// Shared setup for new and deserialized readers. It runs the base InitializeThis, then
        /// rebuilds the brush, or sets opaque white when no colour is present. It then creates the
        /// commands and loads the embedded default text when the text is empty. Setting LoadedText
        /// also splits that text into chunks through its setter.
        /// </summary>
        private void MyInitializeThis()
        {
            try
            {
                base.InitializeThis();

                if (this.ColorData == null) {  ColorData = new RGBA(255, 255, 255, 255); } else { Background = RGBA.GetSolidColor(ColorData); }

                commandBackground = new RelayCommand((arg) => CommandBackground_Executed(arg), (arg) => CanExecute_CommandBackground(arg));


                //----commands
                commandSave = new RelayCommand((arg) => CommandSave_Executed(arg), (arg) => CanExecute_CommandSave(arg));
                commandCancel = new RelayCommand((arg) => CommandCancel_Executed(arg), (arg) => CanExecute_CommandCancel(arg));

                commandBeginEdit = new RelayCommand((arg) => CommandBeginEdit_Executed(arg), (arg) => CanExecute_CommandBeginEdit(arg));
                commandStartStop = new RelayCommand((arg) => CommandStartStop_Executed(arg), (arg) => CanExecute_CommandStartStop(arg));

                commandRestoreDefaults = new RelayCommand((arg) => CommandRestoreDefaults_Executed(arg), (arg) => CanExecute_CommandRestoreDefaults(arg));
                commandRestart = new RelayCommand((arg) => CommandRestart_Executed(arg), (arg) => CanExecute_CommandRestart(arg));
                commandMoveLeft = new RelayCommand((arg) => CommandMoveLeft_Executed(arg), (arg) => CanExecute_CommandMoveLeft(arg));
                commandMoveRight = new RelayCommand((arg) => CommandMoveRight_Executed(arg), (arg) => CanExecute_CommandMoveRight(arg));

                if (LoadedText == null || LoadedText.Trim().Length == 0)
                {
                    LoadedText = Util.LoadTextResource("ValdeRix.Resources.TextoNoReader.txt");
                }

            }
            catch (Exception er)
            {
                Util.ThrowProcError(er, MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Manual step forward. Playback stops first so the timer cannot also advance between
        /// steps.
        /// </summary>
        private void CommandMoveRight_Executed(object args)
        {
            try
            {
                if (Playing) { StartStop(StartStopAction.stop); }


                FlashChunks2(1);


            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandMoveRight(object args) { return true; }

        /// <summary>
        /// Restarts from the first word. Any running timer is discarded, IndChunk returns to -1,
        /// and a new timer with an interval of 60000 / WordsPerMinute ms is started. Nothing
        /// happens when there are no words.
        /// </summary>
        private void CommandRestart_Executed(object args)
        {
            try
            {
                if (Chunks == null || Chunks.Count == 0) { return; }
                if (Timer != null)
                {
                    Playing = false;
                    Timer.Stop();
                    Timer = null;
                }
                Playing = true;

                IndChunk = -1;

                Timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 60000 / this.WordsPerMinute), DispatcherPriority.Normal, Timer_Tick, Dispatcher.CurrentDispatcher);
                Timer.Start();
            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandRestart(object args) { return true; }

        private void CommandMoveLeft_Executed(object args)
        {
            try
            {
                //modo flashing

                if (Playing) { StartStop(StartStopAction.stop); }


                FlashChunks2(-1);

            }
            catch (Exception er)
            {
                Util.ShowEventHandlerError(er, MethodInfo.GetCurrentMethod());
            }
        }

        private bool CanExecute_CommandMoveLeft(object args) { return true; }

        /// <summary>
        /// Adds two rules on WordsPerMinute that together accept 100 to 3000 inclusive. At those
        /// limits StartStop's interval is 600 ms and 20 ms.
        /// </summary>
        protected override System.Collections.Generic.List<Rule> CreateRules()
        {
            System.Collections.Generic.List<Rule> oRules = base.CreateRules();
            oRules.Add(new SimpleRule("WordsPerMinute", "Máximo de palavras por minuto deve ser 3000.",
                            () =>
                            {

                                if (this.WordsPerMinute <= 3000) { return true; } else { return false; }
                            }));


            oRules.Add(new SimpleRule("WordsPerMinute", "Mínimo de palavras por minuto deve ser 100.",
                                           () =>
                                           {

                                               if (this.WordsPerMinute >= 100) { return true; } else { return false; }
                                           }));

            return oRules;
        }



        /// <summary>
        /// First checks for a finished position (IndChunk past the last match, as FlashChunks2
        /// leaves it at the end). Then it stops if playback was turned off or the timer was
        /// discarded. Otherwise it advances one chunk.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {


            if (IndChunk > Chunks.Count - 1)
            {

                StartStop(StartStopAction.stop);
                Util.MessageBox("Final do texto.", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            if (!Playing || Timer == null)
            {
                StartStop(StartStopAction.stop);

                return;
            }


            FlashChunks();
        }




        /// <summary>
        /// Treats value as words per minute and sets the interval to 60000 / value ms; for example,
        /// 250 gives 240 ms. The int cast truncates, so 7 gives 8571. A running timer is stopped,
        /// changed and started again. WordsPerMinute itself is not updated. When not playing, a new
        /// timer is created but not started.
        /// </summary>
        public void SliderChanged(double value)
        {

            if (Playing && Timer != null)
            {
                Timer.Stop();
            }
            else
            {
                Timer = new DispatcherTimer();
            }

            Timer.Interval = new TimeSpan(0, 0, 0, 0, (int)(60000 / value));

            if (Playing)
            {
                Timer.Start();
            }
        }
        #endregion
    }


    // State object for reading client data asynchronously
    public class RequestState
    {
        public Thread Thread;

        /// <summary>
        /// Allocates the 1024-byte read buffer and an empty MemoryStream for the received data.
        /// request and streamResponse start null, and response keeps its default null.
        /// </summary>
        public RequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            requestData = new MemoryStream();
            request = null;
            streamResponse = null;
        }

        // Buffer size is 1k.
        private const int BUFFER_SIZE = 1024;

        /// <summary>
        /// Accumulates the bytes received so far.
        /// </summary>
        public MemoryStream requestData;

        // Buffer to read data into
        public byte[] BufferRead;

        // The WebRequest.
        public System.Net.HttpWebRequest request;

        // The response
        public System.Net.HttpWebResponse response;

        // The stream to read the response into
        public Stream streamResponse;
    }
}
