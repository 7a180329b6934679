/*
 * Keeps a COM-visible, serializable list of CMessage items together with display settings (font,
 * color, timing, password) and shows their texts one after another on a WPF window shared by all
 * instances. IniciarExibicao starts a DispatcherTimer, and each tick takes the next message and
 * passes its text to MostraTexto, which places the window at one of five screen spots, holds it
 * for TempoMsg and hides it again. Load and Deserializar rebuild the object from a BinaryFormatter
 * image, and Save and SaveAs write one. After writing, Save and SaveAs refresh the OldProperties
 * snapshot that DataChanged compares against. Failures are re-raised through the VB Err object,
 * tagged with the method name and the last step reached.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Runtime.Versioning;
using static System.Runtime.InteropServices.ComInterfaceType;
using static Microsoft.VisualBasic.CompilerServices.NewLateBinding;
using WraperDeCom.My;

namespace WraperDeCom
{
    [Guid("7f97337e-66bf-441b-b8dc-060fdb04c6b6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(__CMessages))]
    [ComClass("7f97337e-66bf-441b-b8dc-060fdb04c6b6", "15742615-00b0-4335-b6c9-7415c10ee3a8", "ccd7686b-33e0-4dcd-9c6a-3c7bbddb7540")]
    [Serializable()]
    public partial class CMessages : CMessages._CMessages, IEnumerable
    {
        /// <summary>
        /// These constants repeat the class, interface and event GUIDs used in the Guid and
        /// ComClass attributes, so changing one of them means changing the matching attribute too.
        /// </summary>
        public const string ClassId = "7f97337e-66bf-441b-b8dc-060fdb04c6b6";
        public const string InterfaceId = "15742615-00b0-4335-b6c9-7415c10ee3a8";
        public const string EventsId = "ccd7686b-33e0-4dcd-9c6a-3c7bbddb7540";

        /// <summary>
        /// This is the dispatch interface COM clients call. Each member's DispId is the number
        /// late-bound callers use to reach it, so renumbering changes what existing clients invoke.
        /// </summary>
        [Guid("15742615-00b0-4335-b6c9-7415c10ee3a8")]
        [ComVisible(true)]
        public interface _CMessages
        {
            [DispId(1)]
            float TempoMsg
            {
                [DispId(1)]
                get;
                [DispId(1)]
                set;
            }
            [DispId(2)]
            int Intervalo
            {
                [DispId(2)]
                get;
                [DispId(2)]
                set;
            }
            /// <summary>
            /// Read-only for clients. Only the constructor or a deserialized image sets it, and
            /// Deserializar refuses images whose value is not "TM".
            /// </summary>
            [DispId(3)]
            string MessageType { [DispId(3)] get; }
            /// <summary>
            /// Each read raises the GetModalShown event and returns whatever the handlers wrote
            /// into its ref argument.
            /// </summary>
            [DispId(4)]
            int ModalShown { [DispId(4)] get; }
            [DispId(5)]
            bool DataChanged { [DispId(5)] get; }
            [DispId(6)]
            bool IsNew
            {
                [DispId(6)]
                get;
                [DispId(6)]
                set;
            }
            [DispId(8)]
            int Count();
            /// <summary>
            /// DispId -4 is DISPID_NEWENUM, which lets COM clients walk the list with For Each.
            /// </summary>
            [DispId(-4)]
            IEnumerator GetEnumerator();
            [DispId(10)]
            string Filename
            {
                [DispId(10)]
                get;
                [DispId(10)]
                set;
            }
            [DispId(11)]
            LogFontNET FontInfo
            {
                [DispId(11)]
                get;
                [DispId(11)]
                set;
            }
            [DispId(12)]
            int TextColor
            {
                [DispId(12)]
                get;
                [DispId(12)]
                set;
            }
            [DispId(13)]
            int TempId
            {
                [DispId(13)]
                get;
                [DispId(13)]
                set;
            }
            [DispId(14)]
            string Password
            {
                [DispId(14)]
                get;
                [DispId(14)]
                set;
            }
            [DispId(15)]
            bool Test
            {
                [DispId(15)]
                get;
                [DispId(15)]
                set;
            }
            [DispId(16)]
            DateTime LastStart
            {
                [DispId(16)]
                get;
                [DispId(16)]
                set;
            }
            [DispId(17)]
            DateTime LastFinish
            {
                [DispId(17)]
                get;
                [DispId(17)]
                set;
            }
            [DispId(18)]
            int Minutes
            {
                [DispId(18)]
                get;
                [DispId(18)]
                set;
            }
            [DispId(19)]
            void Load(ref string strFileName);
            [DispId(20)]
            void Save();
            [DispId(21)]
            void SaveAs();
            [DispId(22)]
            CMessage Add(ref CMessage msg);
            [DispId(23)]
            void Remove(ref object vntIndexKey);
            [DispId(24)]
            void MostraTexto(ref string txt);
            [DispId(25)]
            void IniciarExibicao();
            [DispId(26)]
            byte[] Serialization { [DispId(26)] get; }
            /// <summary>
            /// Takes object rather than byte[] so a COM Variant can be passed in; the method casts
            /// it to a byte array itself.
            /// </summary>
            [DispId(27)]
            void Deserializar(ref object value);
            [DispId(28)]
            int GetTempId();
            [DispId(29)]
            void PararExibicao();
        }

        /// <summary>
        /// Outgoing event interface exposed as IDispatch. ComSourceInterfaces on the class turns
        /// GetModalShown into a COM event that clients can sink.
        /// </summary>
        [Guid("ccd7686b-33e0-4dcd-9c6a-3c7bbddb7540")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        [ComVisible(true)]
        public interface __CMessages
        {
            [DispId(1)]
            void GetModalShown(ref int ModalShown);
        }

        /// <summary>
        /// Handlers receive ModalShown by reference, starting at 0, and may overwrite it. With
        /// several handlers, each one sees the value left by the previous one, so the last write
        /// wins.
        /// </summary>
        public delegate void GetModalShownEventHandler(ref int ModalShown);
        [NonSerialized]
        private GetModalShownEventHandler GetModalShownEvent;
        /// <summary>
        /// Handlers are added and removed without a lock. Each pass combines or removes against a
        /// snapshot of the field, and the pass is retried if another thread replaced the field
        /// between the read and the CompareExchange.
        /// </summary>
        public event GetModalShownEventHandler GetModalShown
        {
            add
            {
                var GetModalShownEvent = this.GetModalShownEvent;
                GetModalShownEventHandler GetModalShownEvent2;
                do
                {
                    GetModalShownEvent2 = GetModalShownEvent;
                    GetModalShownEventHandler value2 = (GetModalShownEventHandler)Delegate.Combine(GetModalShownEvent2, value);
                    // CompareExchange returns the field as it was before the attempt. If that
                    // differs from the snapshot used for Combine, the swap did not happen and the
                    // loop runs again with the newer value.
                    GetModalShownEvent = Interlocked.CompareExchange(ref this.GetModalShownEvent, value2, GetModalShownEvent2);
                }
                while ((object)GetModalShownEvent != GetModalShownEvent2);
            }
            remove
            {
                var GetModalShownEvent = this.GetModalShownEvent;
                GetModalShownEventHandler GetModalShownEvent2;
                do
                {
                    GetModalShownEvent2 = GetModalShownEvent;
                    // Delegate.Remove returns the list unchanged when the handler is not
                    // subscribed, so an extra remove leaves the event as it was.
                    GetModalShownEventHandler value2 = (GetModalShownEventHandler)Delegate.Remove(GetModalShownEvent2, value);
                    GetModalShownEvent = Interlocked.CompareExchange(ref this.GetModalShownEvent, value2, GetModalShownEvent2);
                }
                while ((object)GetModalShownEvent != GetModalShownEvent2);
            }
        }

        /// <summary>
        /// MostraTexto reads the face name, height, weight and italic flag from this font.
        /// DataChanged compares, and Deserializar copies, the same 14 fields by name, so a field
        /// added to LogFontNET must be added in both places to be tracked or loaded.
        /// </summary>
        internal LogFontNET m_FontInfo;

        /// <summary>
        /// Static, so every CMessages instance shares one display window. IniciarExibicao always
        /// replaces it, while MostraTexto creates it only when none exists yet.
        /// </summary>
        [NonSerialized]
        internal static Window4 m_frmInvis;

        [NonSerialized]
        private bool m_Closing;

        /// <summary>
        /// Holds the state as last loaded or saved. It is marked NonSerialized, so an image never
        /// carries the snapshot inside it.
        /// </summary>
        [NonSerialized]
        private CMessages m_OldProperties;
        internal CMessages OldProperties
        {
            [DebuggerNonUserCode]
            get
            {
                // Created on first read. That runs the constructor, which takes the next number
                // from the shared GetTempId counter.
                if (m_OldProperties == null)
                {
                    m_OldProperties = new CMessages();
                }
                return m_OldProperties;
            }
            [DebuggerNonUserCode]
            set
            {
                m_OldProperties = value;
            }
        }

        /// <summary>
        /// Display timer. IniciarExibicao rebuilds it and PararExibicao drops it; while it exists,
        /// the Intervalo setter updates its Interval.
        /// </summary>
        [NonSerialized]
        private DispatcherTimer dt;

        /// <summary>
        /// Set while MostraTexto is showing a text, so another call that arrives then returns
        /// without displaying. Both the normal end of the display and its error path clear it, and
        /// so does PararExibicao.
        /// </summary>
        internal bool ExibindoTexto;

        /// <summary>
        /// A 1-based VB Collection of CMessage items, each filed under its Key. Counting, indexing,
        /// enumeration and the tick's rotation all go through this collection.
        /// </summary>
        internal Microsoft.VisualBasic.Collection mCol;

        internal bool m_DataChanged;

        internal bool m_IsNew;

        internal string m_Filename;

        internal int KeyCounter;

        /// <summary>
        /// Color stored in VB RGB form, with red in the low byte. MostraTexto reorders the bytes
        /// when it builds the WPF brush.
        /// </summary>
        internal int m_TextColor;

        internal int m_TempId;

        internal string m_Password;

        internal bool m_Test;

        internal DateTime m_LastStart;

        internal DateTime m_LastFinish;

        /// <summary>
        /// Running total of minutes. It grows each time LastFinish is assigned through its
        /// property.
        /// </summary>
        internal int m_Minutes;

        /// <summary>
        /// Shared counter behind GetTempId. It counts across all instances in the process, not per
        /// instance.
        /// </summary>
        [NonSerialized]
        internal static int intId;

        private string m_MessageType;
        public string MessageType
        {
            [DebuggerNonUserCode]
            get
            {
                return m_MessageType;
            }
        }

        private float m_TempoMsg;
        public float TempoMsg
        {
            [DebuggerNonUserCode]
            get
            {
                return m_TempoMsg;
            }
            [DebuggerNonUserCode]
            set
            {
                m_TempoMsg = value;
            }
        }

        private string m_TextoAtual;

        /// <summary>
        /// Folder the next SaveAs dialog opens in. It is empty until the first SaveAs, which seeds
        /// it with the process's current directory.
        /// </summary>
        private string ultimoDiretorio;

        /// <summary>
        /// Which of the five screen spots (0 to 4) MostraTexto uses next. It advances after each
        /// display and wraps back to 0.
        /// </summary>
        private int posicaoTexto;

        /// <summary>
        /// 1-based position of the next message dt_Tick shows. It is set to 1 on the first tick and
        /// wraps back to 1 after the last item.
        /// </summary>
        private long indiceMensagem;

        /// <summary>
        /// Time between timer ticks. Intervalo exposes it to COM in seconds.
        /// </summary>
        private TimeSpan m_Intervalo;
        public int Intervalo
        {
            [DebuggerNonUserCode]
            get
            {
                return (int)Math.Round(m_Intervalo.TotalSeconds);
            }
            [DebuggerNonUserCode]
            set
            {
                var segundos = 0;
                var milisegundos = 0;
                // A value of 1 or more becomes whole seconds, so 5 gives 5 s. Anything below 1
                // takes the millisecond branch, so 0 gives a zero span.
                if (value >= 1)
                {
                    segundos = value;
                }
                else
                {
                    milisegundos = value * 1000;
                }

                m_Intervalo = new TimeSpan(0, 0, 0, segundos, milisegundos);
                // A running timer picks up the new interval at once. Before IniciarExibicao, the
                // value is only stored for the timer it will create.
                if (dt != null)
                    dt.Interval = m_Intervalo;
            }
        }

        public int ModalShown
        {
            get
            {
                // Starts at 0 and stays 0 when no handler is attached. With no subscriber,
                // MostraTexto therefore never treats a modal as open.
                var ModalShown = default(int);
                // The delegate is copied into a local so a concurrent unsubscribe cannot set the
                // field to null between the check and the call.
                var handler = GetModalShownEvent;
                if (handler != null)
                    handler(ref ModalShown);
                return ModalShown;
            }
        }

        /// <summary>
        /// Sets the defaults of a new, unsaved list: an empty collection, IsNew true, red text (RGB
        /// 255,0,0 stored as 255), a 0.03 s display time, type "TM" and an id from the shared
        /// counter. BinaryFormatter does not run this constructor, so a deserialized object keeps
        /// the field values of its image.
        /// </summary>
        public CMessages()
        {
            m_FontInfo = new LogFontNET();
            m_TempoMsg = 0.03f;
            mCol = new Microsoft.VisualBasic.Collection();
            m_IsNew = true;
            m_TextColor = Information.RGB(255, 0, 0);
            m_MessageType = "TM";
            m_TempId = GetTempId();
        }

        public bool DataChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            get
            {
                // Starts as true so that every early return reports a change. Only reaching the
                // end of the checks sets it to false.
                var DataChanged = default(bool);
                Information.Err().Clear();
                try
                {
                    DataChanged = true;
                    var Collectionold = this.OldProperties;
                    // A different message count counts as a change. An empty snapshot created on
                    // first access holds no items, so a non-empty list that was never saved or
                    // loaded always reports a change.
                    if (mCol.Count != Collectionold.Count())
                    {
                        return DataChanged;
                    }

                    // Any message still flagged IsNew counts as a change. Message contents are not
                    // compared here, so a message whose IsNew is false counts as unchanged
                    // whatever it holds.
                    foreach (CMessage MSG in this)
                    {
                        if (MSG.IsNew)
                        {
                            return DataChanged;
                        }
                    }

                    // Compares the color, the password and the 14 font fields. CompareString is a
                    // binary compare that treats null and "" as equal. TempoMsg, Intervalo, Test,
                    // Minutes and the dates are not part of the check.
                    if (TextColor != Collectionold.TextColor || Operators.CompareString(Password, Collectionold.Password, false) != 0 || FontInfo.lfCharSet != Collectionold.FontInfo.lfCharSet || FontInfo.lfClipPrecision != Collectionold.FontInfo.lfClipPrecision || FontInfo.lfEscapement != Collectionold.FontInfo.lfEscapement || Operators.CompareString(FontInfo.lfFaceName, Collectionold.FontInfo.lfFaceName, false) != 0 || FontInfo.lfHeight != Collectionold.FontInfo.lfHeight || FontInfo.lfItalic != Collectionold.FontInfo.lfItalic || FontInfo.lfOrientation != Collectionold.FontInfo.lfOrientation || FontInfo.lfOutPrecision != Collectionold.FontInfo.lfOutPrecision || FontInfo.lfPitchAndFamily != Collectionold.FontInfo.lfPitchAndFamily || FontInfo.lfQuality != Collectionold.FontInfo.lfQuality || FontInfo.lfStrikeOut != Collectionold.FontInfo.lfStrikeOut || FontInfo.lfUnderline != Collectionold.FontInfo.lfUnderline || FontInfo.lfWeight != Collectionold.FontInfo.lfWeight || FontInfo.lfWidth != Collectionold.FontInfo.lfWidth)
                    {
                        return DataChanged;
                    }

                    Collectionold = null;
                    DataChanged = false;
                    return DataChanged;
                }
                catch (Exception e)
                {
                    // The error is copied into the VB Err object, its number, description and
                    // source are stored in Module1's globals, and it is raised again. A source
                    // that already starts with "em " was tagged by an inner method and is kept;
                    // otherwise this member's name is written in.
                    ProjectData.SetProjectError(e);
                    Module1.g_ErrNum = Information.Err().Number;
                    Module1.g_ErrDesc = Information.Err().Description;
                    Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) != 0 ? ("em CMenssages_DataChanged, linha: " + Conversions.ToString(Information.Erl())) : Information.Err().Source;
                    Information.Err().Clear();
                    Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                    ProjectData.ClearProjectError();
                }
                return DataChanged;
            }
        }

        public bool IsNew
        {
            [DebuggerNonUserCode]
            get
            {
                var IsNew = m_IsNew;
                return IsNew;
            }
            [DebuggerNonUserCode]
            set
            {
                m_IsNew = value;
            }
        }

        [DebuggerNonUserCode]
        public CMessage get_Item(object vntIndexKey)
        {
            // vntIndexKey may be a 1-based position or a message key, both of which the VB
            // Collection accepts. An unknown key or an out-of-range position makes the Collection
            // throw.
            var Item = (CMessage)mCol[RuntimeHelpers.GetObjectValue(vntIndexKey)];
            return Item;
        }

        [DispId(8)]
        public int Count()
        {
            var Count = mCol.Count;
            return Count;
        }

        [DispId(-4)]
        public IEnumerator GetEnumerator()
        {
            // Yields the CMessage items in collection order, which is also the order dt_Tick shows
            // them in.
            return mCol.GetEnumerator();
        }

        public string Filename
        {
            [DebuggerNonUserCode]
            get
            {
                return m_Filename;
            }
            [DebuggerNonUserCode]
            set
            {
                m_Filename = value;
            }
        }

        public LogFontNET FontInfo
        {
            [DebuggerNonUserCode]
            get
            {
                return m_FontInfo;
            }
            [DebuggerNonUserCode]
            set
            {
                m_FontInfo = value;
            }
        }

        public int TextColor
        {
            [DebuggerNonUserCode]
            get
            {
                var TextColor = m_TextColor;
                return TextColor;
            }
            [DebuggerNonUserCode]
            set
            {
                m_TextColor = value;
            }
        }

        public int TempId
        {
            [DebuggerNonUserCode]
            get
            {
                // Zero counts as unassigned. Reading it then draws a new id, so a client that sets
                // 0 gets a fresh number on its next read.
                if (m_TempId == 0)
                {
                    m_TempId = GetTempId();
                }

                var TempId = m_TempId;
                return TempId;
            }
            [DebuggerNonUserCode]
            set
            {
                m_TempId = value;
            }
        }

        public string Password
        {
            [DebuggerNonUserCode]
            get
            {
                // The setter already trims and uppercases the value, and the getter uppercases
                // again. For example, setting " abc " reads back as "ABC".
                var Password = Strings.UCase(m_Password);
                return Password;
            }
            [DebuggerNonUserCode]
            set
            {
                m_Password = Strings.UCase(Strings.Trim(value));
            }
        }

        public bool Test
        {
            [DebuggerNonUserCode]
            get
            {
                var Test = m_Test;
                return Test;
            }
            [DebuggerNonUserCode]
            set
            {
                m_Test = value;
            }
        }

        public DateTime LastStart
        {
            [DebuggerNonUserCode]
            get
            {
                var LastStart = m_LastStart;
                return LastStart;
            }
            [DebuggerNonUserCode]
            set
            {
                m_LastStart = value;
            }
        }

        public DateTime LastFinish
        {
            [DebuggerNonUserCode]
            get
            {
                var LastFinish = m_LastFinish;
                return LastFinish;
            }
            [DebuggerNonUserCode]
            set
            {
                m_LastFinish = value;
                // Adds the minutes between LastStart and the new finish to the running total: a
                // start of 10:00 and a finish of 10:45 add 45. LastStart has to be set first, and
                // assigning LastFinish twice counts the span twice.
                m_Minutes += (int)DateAndTime.DateDiff(DateInterval.Minute, m_LastStart, m_LastFinish, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1);
            }
        }

        public int Minutes
        {
            [DebuggerNonUserCode]
            get
            {
                var Minutes = m_Minutes;
                return Minutes;
            }
            [DebuggerNonUserCode]
            set
            {
                m_Minutes = value;
            }
        }


        private void Class_Terminate_Renamed()
        {
            mCol = null;
        }

        /// <summary>
        /// Reads the whole file into memory and hands the bytes to Deserializar to rebuild this
        /// object. It then marks the list and each message as saved and remembers the path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Load(ref string strFileName)
        {
            Information.Err().Clear();
            // ErrNo records the last step reached. SetProjectError passes it on as Erl, so the
            // "linha:" part of the error source names that step, for example 10020 when the file
            // cannot be opened.
            var ErrNo = 0;
            try
            {
                ErrNo = 10000;
                var bfrm = new BinaryFormatter();
                ErrNo = 10005;
                ErrNo = 10010;
                ErrNo = 10015;
                byte[] ByteArray;
                int ByteRead;
                int ByteCount;
                ByteCount = 0;
                ErrNo = 10020;
                using (var fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
                {
                    ErrNo = 10025;
                    ErrNo = 10030;
                    ByteRead = (int)fs.Length;
                    ErrNo = 10035;
                    // The buffer length is (n - 1) + 1 = n bytes. An empty file gives a
                    // zero-length buffer, and deserializing it then fails inside Deserializar.
                    ByteArray = new byte[(int)(fs.Length - 1L) + 1];
                    ErrNo = 10040;
                    // Read may return fewer bytes than requested, so reading continues at the
                    // advancing offset until no bytes remain or Read returns 0 at end of stream.
                    while (ByteRead > 0)
                    {
                        ErrNo = 10045;
                        var ByteGot = fs.Read(ByteArray, ByteCount, ByteRead);
                        ErrNo = 10050;
                        if (ByteGot == 0)
                        {
                            ErrNo = 10055;
                            break;
                        }
                        ErrNo = 10065;
                        ByteCount += ByteGot;
                        ErrNo = 10070;
                        ByteRead -= ByteGot;
                        ErrNo = 10075;
                    }
                    ErrNo = 10080;
                }

                ErrNo = 10085;
                object vntValue = ByteArray;
                // Deserializar takes its argument ByRef as object, so the array is boxed into a
                // local and unboxed back afterwards.
                Deserializar(ref vntValue);
                ByteArray = (byte[])vntValue;
                ErrNo = 10090;
                // Deserializar copied IsNew from the image, and it is overridden here. Right after
                // loading, neither the list nor any message counts as new, which lets DataChanged
                // report false.
                IsNew = false;
                ErrNo = 10095;
                ErrNo = 10100;
                foreach (CMessage MSG in this)
                {
                    ErrNo = 10105;
                    MSG.IsNew = false;
                    ErrNo = 10110;
                }

                ErrNo = 10115;
                // Replaces the Filename copied from the image with the path that was actually
                // opened.
                Filename = strFileName;
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                Module1.g_ErrNum = Information.Err().Number;
                Module1.g_ErrDesc = Information.Err().Description;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) != 0 ? ("em CMenssages_Load, linha: " + Conversions.ToString(Information.Erl())) : Information.Err().Source;
                Information.Err().Clear();
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// When the list is not new, it is written to its current Filename. A new list goes to
        /// SaveAs only if DataChanged is true; a new, unchanged list is left unsaved without any
        /// prompt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Save()
        {
            var ErrNo = 10000;
            Information.Err().Clear();
            try
            {
                ErrNo = 10005;
                if (IsNew)
                {
                    ErrNo = 10010;
                    if (DataChanged)
                    {
                        ErrNo = 10015;
                        SaveAs();
                        ErrNo = 10020;
                        return;
                    }
                    else
                    {
                        ErrNo = 10030;
                        return;
                    }
                }

                ErrNo = 10045;
                FileStream fs;
                var bfrm = new BinaryFormatter();
                ErrNo = 10050;
                // FileMode.Create replaces an existing file. A missing path makes the FileStream
                // constructor throw, and that error is re-raised with this method's tag.
                using (fs = new FileStream(m_Filename, FileMode.Create))
                {
                    ErrNo = 10055;
                    // Writes the whole object graph except the NonSerialized fields: event
                    // handlers, the window, the timer and the snapshot.
                    bfrm.Serialize(fs, this);
                    ErrNo = 10060;
                    fs.Close();
                }
                ErrNo = 10065;
                Filename = m_Filename;
                ErrNo = 10070;
                IsNew = false;
                ErrNo = 10075;
                ErrNo = 10080;
                foreach (CMessage MSG in this)
                {
                    ErrNo = 10085;
                    MSG.IsNew = false;
                    ErrNo = 10090;
                }

                ErrNo = 10095;
                // Refreshes the snapshot from a serialized copy of this object, so later
                // DataChanged checks compare against what was just written.
                var oldProperties = OldProperties;
                object serializado = Serialization;
                oldProperties.Deserializar(ref serializado);
                ErrNo = 10100;
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                ErrNo = 10110;
                Module1.g_ErrNum = Information.Err().Number;
                ErrNo = 10115;
                Module1.g_ErrDesc = Information.Err().Description;
                ErrNo = 10120;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) != 0 ? ("em CMenssages_Save, linha: " + Conversions.ToString(Information.Erl())) : Information.Err().Source;
                ErrNo = 10125;
                Information.Err().Clear();
                ErrNo = 10130;
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Asks for a .sti path with a save dialog. On OK with a non-blank name, it writes the same
        /// image as Save, marks everything saved and refreshes the snapshot; Cancel changes
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void SaveAs()
        {
            var ErrNo = 10000;
            Information.Err().Clear();
            try
            {
                ErrNo = 10005;
                ErrNo = 10010;
                string strFileName;
                var dlgSave = new SaveFileDialog();
                ErrNo = 10015;
                ErrNo = 10020;
                // Strings.Len returns 0 for null, so the first call seeds the folder with the
                // current directory.
                if (Strings.Len(ultimoDiretorio) == 0)
                {
                    ultimoDiretorio = MyProject.Computer.FileSystem.CurrentDirectory;
                }
                ErrNo = 10025;
                dlgSave.InitialDirectory = ultimoDiretorio;
                ErrNo = 10030;
                dlgSave.Title = "Salvar como ...";
                ErrNo = 10035;
                dlgSave.Filter = "Arquivos de mensagens de texto (*.sti)|*.sti";
                ErrNo = 10040;
                if (dlgSave.ShowDialog() == DialogResult.OK)
                {
                    ErrNo = 10045;
                    strFileName = dlgSave.FileName;
                    ErrNo = 10050;
                    // A blank file name returns without writing anything and without raising an
                    // error.
                    if (Strings.Len(Strings.Trim(strFileName)) == 0)
                    {
                        return;
                    }

                    ErrNo = 10055;
                    ultimoDiretorio = MyProject.Computer.FileSystem.CurrentDirectory;
                    ErrNo = 10060;
                    FileStream fs;
                    var bfrm = new BinaryFormatter();
                    ErrNo = 10065;
                    using (fs = new FileStream(strFileName, FileMode.Create))
                    {
                        ErrNo = 10070;
                        bfrm.Serialize(fs, this);
                        ErrNo = 10075;
                        fs.Close();
                    }
                    ErrNo = 10080;
                    Filename = strFileName;
                    ErrNo = 10085;
                    IsNew = false;
                    ErrNo = 10090;
                    ErrNo = 10095;
                    foreach (CMessage MSG in this)
                    {
                        ErrNo = 10100;
                        MSG.IsNew = false;
                        ErrNo = 10105;
                    }

                    ErrNo = 10110;
                    var oldProperties = OldProperties;
                    object serializado = Serialization;
                    oldProperties.Deserializar(ref serializado);
                    ErrNo = 10115;
                }
                else
                {
                    ErrNo = 10120;
                }
                ErrNo = 10125;
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                ErrNo = 10135;
                Module1.g_ErrNum = Information.Err().Number;
                ErrNo = 10140;
                Module1.g_ErrDesc = Information.Err().Description;
                ErrNo = 10145;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) != 0 ? ("em CMenssages_SaveAs, linha: " + Conversions.ToString(Information.Erl())) : Information.Err().Source;
                ErrNo = 10150;
                Information.Err().Clear();
                ErrNo = 10155;
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        [DispId(22)]
        public CMessage Add(ref CMessage msg)
        {
            mCol.Add(msg, msg.Key);
            return msg;
        }

        [DispId(23)]
        public void Remove(ref object vntIndexKey)
        {
            var argumentos = new object[] { vntIndexKey };
            var copiarDeVolta = new bool[] { true };
            LateCall(mCol, null, "Remove", argumentos, null, null, copiarDeVolta, true);
            if (copiarDeVolta[0])
            {
                vntIndexKey = RuntimeHelpers.GetObjectValue(argumentos[0]);
            }
        }

        /// <summary>
        /// Draws txt on the shared window at the next of five screen spots, keeps it visible for
        /// TempoMsg and hides it. All of this runs on the calling thread, and the call returns only
        /// after the display time has passed.
        /// </summary>
        [DispId(24)]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void MostraTexto(ref string txt)
        {
            var ErrNo = 10000;
            Information.Err().Clear();
            try
            {
                ErrNo = 10005;

                ErrNo = 10010;

                ErrNo = 10015;

                ErrNo = 10020;
                // m_TextColor holds red in the low byte, so System.Drawing reads it with R and B
                // swapped. For example, RGB(255,0,0) = 255 gives A=0, R=0, B=255, and the WPF
                // color built below from (255, B, G, R) becomes opaque red.
                var Color2 = System.Drawing.Color.FromArgb(m_TextColor);
                ErrNo = 10025;
                // A non-zero ModalShown from the host skips this text. Nothing is shown and the
                // window is left as it was.
                if (ModalShown != 0)
                {
                    return;
                }
                ErrNo = 10030;
                var Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, Color2.B, Color2.G, Color2.R));
                ErrNo = 10035;
                // If a display is already in progress, this call returns at once and its text is
                // not shown.
                if (ExibindoTexto)
                {
                    return;
                }
                ErrNo = 10040;
                ExibindoTexto = true;
                ErrNo = 10045;
                // The culture is fixed to pt-BR, and Math.Abs turns a negative lfHeight into a
                // size, so -24 gives 24.
                var FT = new FormattedText(txt, new CultureInfo("pt-br"), System.Windows.FlowDirection.LeftToRight, new Typeface(m_FontInfo.lfFaceName), Math.Abs(m_FontInfo.lfHeight), Foreground);

                ErrNo = 10050;
                // Weights above 400 are drawn bold and weights of 400 or less normal. The
                // underline and strike-out settings are not applied.
                if (FontInfo.lfWeight > 400)
                {
                    ErrNo = 10055;
                    FT.SetFontWeight(System.Windows.FontWeights.Bold);
                    ErrNo = 10060;
                }
                else
                {
                    ErrNo = 10065;
                    FT.SetFontWeight(System.Windows.FontWeights.Normal);
                    ErrNo = 10070;
                }

                ErrNo = 10075;
                if (FontInfo.lfItalic == 0)
                {
                    ErrNo = 10080;
                    FT.SetFontStyle(System.Windows.FontStyles.Normal);
                    ErrNo = 10085;
                }
                else
                {
                    ErrNo = 10090;
                    FT.SetFontStyle(System.Windows.FontStyles.Italic);
                    ErrNo = 10095;
                }

                ErrNo = 10100;
                // The window is created here only if IniciarExibicao has not made one, so a direct
                // call to MostraTexto still has a window.
                if (m_frmInvis is null)
                {
                    m_frmInvis = new Window4();
                }

                ErrNo = 10105;
                m_frmInvis.FT = FT;
                ErrNo = 10110;
                // The window is shrunk, shown and moved to the origin first, because
                // PointFromScreen throws for a visual that has no presentation source.
                m_frmInvis.Width = 0;
                ErrNo = 10115;
                m_frmInvis.Height = 0;
                ErrNo = 10120;
                m_frmInvis.Show();
                ErrNo = 10125;
                m_frmInvis.Top = 0;
                ErrNo = 10130;
                m_frmInvis.Left = 0;
                ErrNo = 10135;
                // Converts screen point (0,0) into the window's own coordinate space and uses the
                // result as the new Top and Left.
                var Pt = m_frmInvis.PointFromScreen(new System.Windows.Point(0, 0));
                ErrNo = 10140;
                m_frmInvis.Top = Pt.Y;
                ErrNo = 10145;
                m_frmInvis.Left = Pt.X;
                ErrNo = 10150;
                var MapCoordinates = default(Module1.RECT);
                ErrNo = 10155;
                // The text size is rounded to whole units. A text 300.4 wide and 59.6 high gives
                // right 300 and bottom 60, with left and top left at 0.
                MapCoordinates.right = (int)Math.Round(FT.WidthIncludingTrailingWhitespace);
                ErrNo = 10160;
                MapCoordinates.bottom = (int)Math.Round(FT.Height);
                ErrNo = 10165;
                ErrNo = 10170;

                ErrNo = 10175;
                // VirtualScreen spans all monitors, so on a multi-monitor desktop the spots are
                // computed across the whole combined area.
                var ScreenWidth = SystemInformation.VirtualScreen.Width;
                ErrNo = 10180;
                var ScreenHeight = SystemInformation.VirtualScreen.Height;
                ErrNo = 10185;
                var X = 0;
                var Y = 0;
                // Spot 0 centers the text. Spots 1 to 4 put its top-left corner at thirds of the
                // free space: 1 upper left, 2 upper right, 3 lower left, 4 lower right. On a
                // 1920x1080 screen with a 300x60 text, spot 0 gives (810, 510), spot 1 gives (540,
                // 340) and spot 4 gives (1080, 680).
                switch (posicaoTexto)
                {
                    case 0:
                        {
                            ErrNo = 10190;
                            X = (int)Math.Round((ScreenWidth - MapCoordinates.right) / 2.0);
                            ErrNo = 10195;
                            Y = (int)Math.Round((ScreenHeight - MapCoordinates.bottom) / 2.0);
                            break;
                        }
                    case 1:
                        {
                            ErrNo = 10200;
                            X = (int)Math.Round((ScreenWidth - MapCoordinates.right) / 3.0);
                            ErrNo = 10205;
                            Y = (int)Math.Round((ScreenHeight - MapCoordinates.bottom) / 3.0);
                            break;
                        }
                    case 2:
                        {
                            ErrNo = 10210;
                            X = (int)Math.Round((ScreenWidth - MapCoordinates.right) / 3.0 * 2.0);
                            ErrNo = 10215;
                            Y = (int)Math.Round((ScreenHeight - MapCoordinates.bottom) / 3.0);
                            break;
                        }
                    case 3:
                        {
                            ErrNo = 10220;
                            X = (int)Math.Round((ScreenWidth - MapCoordinates.right) / 3.0);
                            ErrNo = 10225;
                            Y = (int)Math.Round((ScreenHeight - MapCoordinates.bottom) / 3.0 * 2.0);
                            break;
                        }
                    case 4:
                        {
                            ErrNo = 10230;
                            X = (int)Math.Round((ScreenWidth - MapCoordinates.right) / 3.0 * 2.0);
                            ErrNo = 10235;
                            Y = (int)Math.Round((ScreenHeight - MapCoordinates.bottom) / 3.0 * 2.0);
                            ErrNo = 10240;
                            break;
                        }
                }
                ErrNo = 10245;
                Pt.X = X;
                ErrNo = 10250;
                Pt.Y = Y;
                ErrNo = 10255;
                ErrNo = 10260;
                // The chosen screen point goes through the same PointFromScreen conversion before
                // it is applied to Top and Left.
                var newpoint = m_frmInvis.PointFromScreen(Pt);
                ErrNo = 10265;
                m_frmInvis.Top = newpoint.Y;
                ErrNo = 10270;
                m_frmInvis.Left = newpoint.X;
                ErrNo = 10275;
                m_frmInvis.Width = FT.WidthIncludingTrailingWhitespace;
                ErrNo = 10280;
                m_frmInvis.Posicionada = true;
                ErrNo = 10285;
                m_frmInvis.Height = FT.Height;
                ErrNo = 10290;
                // Advances to the next spot and wraps after 4, so consecutive texts cycle through
                // all five places.
                posicaoTexto += 1;
                ErrNo = 10295;
                if (posicaoTexto > 4)
                {
                    posicaoTexto = 0;
                }

                ErrNo = 10300;
                var lStart = DateAndTime.Now;
                ErrNo = 10305;
                ErrNo = 10310;
                var SecondsTextDurationScreen = 0;
                var MilisecondsTextDurationScreen = 0;
                // A TempoMsg of 1 or more becomes rounded whole seconds, so 1.6 gives 2 s. Below 1
                // it becomes milliseconds, so the default 0.03 gives 30 ms.
                if (m_TempoMsg >= 1f)
                {
                    ErrNo = 10315;
                    SecondsTextDurationScreen = (int)Math.Round(m_TempoMsg);
                    ErrNo = 10320;
                }
                else
                {
                    ErrNo = 10325;
                    MilisecondsTextDurationScreen = (int)Math.Round(m_TempoMsg * 1000.0);
                    ErrNo = 10330;
                }

                ErrNo = 10335;
                var TextDuration = new TimeSpan(0, 0, 0, SecondsTextDurationScreen, MilisecondsTextDurationScreen);
                ErrNo = 10340;
                // Waits by polling the clock without yielding or pumping messages until the span
                // has passed, so the calling thread is held for the whole display time.
                while (true)
                {
                    ErrNo = 10345;
                    var lEnd = DateAndTime.Now;
                    ErrNo = 10350;
                    if (lEnd.Subtract(lStart) > TextDuration)
                    {
                        break;
                    }
                    ErrNo = 10355;
                }

                ErrNo = 10360;
                // The window is hidden rather than closed, so the same window is reused for the
                // next text.
                m_frmInvis.Visibility = System.Windows.Visibility.Hidden;
                ErrNo = 10365;
                ExibindoTexto = false;
                ErrNo = 10370;
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                ErrNo = 10380;
                Module1.g_ErrNum = Information.Err().Number;
                ErrNo = 10385;
                Module1.g_ErrDesc = Information.Err().Description;
                ErrNo = 10390;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) == 0 ? Information.Err().Source : ("em CMessages.MostraTexto, linha: " + Conversions.ToString(Information.Erl()));
                ErrNo = 10395;
                Information.Err().Clear();
                ErrNo = 10400;
                // The guard is cleared before the error is re-raised, so a failed display does not
                // block every later one.
                ExibindoTexto = false;
                ErrNo = 10405;
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Starts cyclic display. It creates a new shared window, which replaces the window for all
        /// instances, and a timer bound to that window's Dispatcher, so ticks run on the thread
        /// that called this method.
        /// </summary>
        [DispId(25)]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void IniciarExibicao()
        {
            Information.Err().Clear();
            var ErrNo = default(int);
            try
            {
                ErrNo = 10000;
                m_frmInvis = new Window4();

                ErrNo = 10005;
                // Any earlier timer of this instance is stopped first, so the instance is driven
                // by one timer at a time.
                if (dt != null)
                {
                    ErrNo = 10010;
                    dt.Stop();
                    ErrNo = 10015;
                    dt.IsEnabled = false;
                    ErrNo = 10020;
                    dt = null;
                    ErrNo = 10025;
                }

                ErrNo = 10030;
                // Uses the stored interval. If Intervalo was never set, that interval is zero.
                dt = new DispatcherTimer(m_Intervalo, DispatcherPriority.Normal, dt_Tick, m_frmInvis.Dispatcher);

                ErrNo = 10035;
                dt.Start();
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                ErrNo = 10380;
                Module1.g_ErrNum = Information.Err().Number;
                ErrNo = 10385;
                Module1.g_ErrDesc = Information.Err().Description;
                ErrNo = 10390;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) == 0 ? Information.Err().Source : ("em CMessages.IniciarExibicao, linha: " + Conversions.ToString(Information.Erl()));
                ErrNo = 10395;
                Information.Err().Clear();
                ErrNo = 10400;
                ExibindoTexto = false;
                ErrNo = 10405;
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Stops the timer, hides the shared window and clears the display guard. The next message
        /// index and screen spot are kept, so a later IniciarExibicao continues from where display
        /// stopped.
        /// </summary>
        [DispId(29)]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void PararExibicao()
        {
            Information.Err().Clear();
            var ErrNo = default(int);
            try
            {
                ErrNo = 10000;
                if (dt != null)
                {
                    ErrNo = 10005;
                    dt.Stop();
                    ErrNo = 10010;
                    dt.IsEnabled = false;
                    ErrNo = 10015;
                    dt = null;
                }

                ErrNo = 10020;
                if (m_frmInvis != null)
                {
                    ErrNo = 10025;
                    m_frmInvis.Visibility = System.Windows.Visibility.Hidden;
                }

                ErrNo = 10030;
                ExibindoTexto = false;
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                Module1.g_ErrNum = Information.Err().Number;
                Module1.g_ErrDesc = Information.Err().Description;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) == 0 ? Information.Err().Source : ("em CMessages.PararExibicao, linha: " + Conversions.ToString(Information.Erl()));
                Information.Err().Clear();
                ExibindoTexto = false;
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Produces the same BinaryFormatter image that Save writes, but in memory. Save and SaveAs
        /// pass it to the snapshot's Deserializar.
        /// </summary>
        public byte[] Serialization
        {
            [DispId(26)]
            get
            {
                var fs = new MemoryStream();
                var bfrm = new BinaryFormatter();
                bfrm.Serialize(fs, this);
                return fs.ToArray();
            }
        }

        /// <summary>
        /// Deserializes the image into a separate CMessages that becomes the OldProperties
        /// snapshot, then copies that object's contents into this instance, so this object and the
        /// snapshot start out equal.
        /// </summary>
        [DispId(27)]
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public void Deserializar(ref object value)
        {
            var ErrNo = 10000;
            Information.Err().Clear();
            try
            {
                ErrNo = 10005;
                // A value that is not a byte array throws here, and the error is re-raised with
                // this method's tag.
                var bytes = (byte[])value;
                ErrNo = 10010;
                var fs = new MemoryStream(bytes);
                var bfrm = new BinaryFormatter();
                // Limits the types the image may contain to those StiBinder accepts.
                bfrm.Binder = new StiBinder();
                ErrNo = 10015;

                ErrNo = 10020;
                // The snapshot is replaced before any check runs, so an image rejected below still
                // leaves its data in OldProperties.
                OldProperties = (CMessages)bfrm.Deserialize(fs);

                ErrNo = 10025;
                {
                    var withBlock = OldProperties;
                    ErrNo = 10030;
                    // Only images whose MessageType is "TM" are accepted. Any other image shows a
                    // message box and raises error 9999, which the catch re-raises with this
                    // method's tag.
                    if (Operators.CompareString(withBlock.MessageType, "TM", false) != 0)
                    {
                        ErrNo = 10035;
                        Interaction.MsgBox("Erro: arquivo não é de mensagem de texto.");
                        ErrNo = 10040;
                        Information.Err().Raise(9999, null, null, null, null);
                        ErrNo = 10045;
                    }

                    ErrNo = 10050;
                    Filename = withBlock.Filename;
                    ErrNo = 10055;
                    var count = withBlock.Count();
                    ErrNo = 10060;
                    // Empties this collection by removing the first item until none remain, then
                    // refills it from the snapshot.
                    while (!(mCol.Count == 0))
                    {
                        ErrNo = 10065;
                        mCol.Remove(1);
                        ErrNo = 10070;
                    }

                    ErrNo = 10075;
                    int loopTo = count;
                    for (var i = 1; i <= loopTo; i++)
                    {
                        ErrNo = 10080;
                        // Each message is rebuilt as a new CMessage from the snapshot item's own
                        // serialized form, so this list and the snapshot do not hold the same
                        // CMessage objects.
                        var Me_MSG = new CMessage();
                        ErrNo = 10085;
                        Me_MSG.Serialization = ((CMessage)withBlock.mCol[i]).Serialization;
                        ErrNo = 10090;
                        // Items are re-added under their Key so key lookups keep working. A key
                        // that appears twice makes Add throw.
                        mCol.Add(Me_MSG, Me_MSG.Key);
                        ErrNo = 10095;
                    }
                    ErrNo = 10100;
                    // The font is copied field by field into the existing FontInfo object rather
                    // than replacing it.
                    FontInfo.lfCharSet = withBlock.FontInfo.lfCharSet;
                    ErrNo = 10105;
                    FontInfo.lfClipPrecision = withBlock.FontInfo.lfClipPrecision;
                    ErrNo = 10110;
                    FontInfo.lfEscapement = withBlock.FontInfo.lfEscapement;
                    ErrNo = 10115;
                    FontInfo.lfFaceName = withBlock.FontInfo.lfFaceName;
                    ErrNo = 10120;
                    FontInfo.lfHeight = withBlock.FontInfo.lfHeight;
                    ErrNo = 10125;
                    FontInfo.lfItalic = withBlock.FontInfo.lfItalic;
                    ErrNo = 10130;
                    FontInfo.lfOrientation = withBlock.FontInfo.lfOrientation;
                    ErrNo = 10135;
                    FontInfo.lfOutPrecision = withBlock.FontInfo.lfOutPrecision;
                    ErrNo = 10140;
                    FontInfo.lfPitchAndFamily = withBlock.FontInfo.lfPitchAndFamily;
                    ErrNo = 10145;
                    FontInfo.lfQuality = withBlock.FontInfo.lfQuality;
                    ErrNo = 10150;
                    FontInfo.lfStrikeOut = withBlock.FontInfo.lfStrikeOut;
                    ErrNo = 10155;
                    FontInfo.lfUnderline = withBlock.FontInfo.lfUnderline;
                    ErrNo = 10160;
                    FontInfo.lfWeight = withBlock.FontInfo.lfWeight;
                    ErrNo = 10165;
                    FontInfo.lfWidth = withBlock.FontInfo.lfWidth;
                    ErrNo = 10170;
                    TextColor = withBlock.TextColor;
                    ErrNo = 10175;
                    Test = withBlock.Test;
                    ErrNo = 10180;
                    // Minutes and LastFinish are written to their fields directly, because the
                    // LastFinish setter would add the start-to-finish span to Minutes a second
                    // time.
                    m_Minutes = withBlock.Minutes;
                    ErrNo = 10185;
                    LastStart = withBlock.LastStart;
                    ErrNo = 10190;
                    m_LastFinish = withBlock.LastFinish;
                    ErrNo = 10195;
                    // Goes through the Password setter, which trims and uppercases the value
                    // again.
                    Password = withBlock.Password;
                    ErrNo = 10200;
                    IsNew = withBlock.IsNew;
                    ErrNo = 10205;
                    // Copies the id stored in the image. If that id was 0, reading TempId on the
                    // snapshot draws a new number from the counter.
                    m_TempId = withBlock.TempId;
                    ErrNo = 10210;
                    withBlock = null;
                }

                ErrNo = 10215;
            }
            catch (Exception caughtEx)
            {
                ProjectData.SetProjectError(caughtEx, ErrNo);
                ErrNo = 10225;
                Module1.g_ErrNum = Information.Err().Number;
                ErrNo = 10230;
                Module1.g_ErrDesc = Information.Err().Description;
                ErrNo = 10235;
                Module1.g_ErrSource = Operators.CompareString(Strings.Mid(Information.Err().Source, 1, 3), "em ", false) != 0 ? ("em CMessages_Deserializar, linha: " + Conversions.ToString(Information.Erl())) : Information.Err().Source;
                ErrNo = 10240;
                Information.Err().Clear();
                ErrNo = 10245;
                Information.Err().Raise(Module1.g_ErrNum, Module1.g_ErrSource, Module1.g_ErrDesc, null, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Increments the shared counter and returns it. Every call, including each constructor
        /// run, uses up a number, so ids go 1, 2, 3 across all instances in the process.
        /// </summary>
        public int GetTempId()
        {
            intId += 1;
            var TempId = intId;
            return TempId;
        }

        /// <summary>
        /// This flag has no NonSerialized mark, so it is written into images along with the object,
        /// which is why StiBinder allows its type.
        /// </summary>
        private Microsoft.VisualBasic.CompilerServices.StaticLocalInitFlag dt_TickStaticLocalInitFlag;

        /// <summary>
        /// On each timer tick, shows the next message's text and advances the 1-based index,
        /// wrapping to 1 after the last item. With three messages the order is 1, 2, 3, 1, and so
        /// on; an empty collection makes the tick do nothing.
        /// </summary>
        private void dt_Tick(object sender, EventArgs e)
        {
            // Emulates a VB Static local initializer. The first tick of each instance sets
            // indiceMensagem to 1; state 2 marks initialization in progress and makes a re-entry
            // throw IncompleteInitialization. After that the state is 1 and the block is skipped.
            if (dt_TickStaticLocalInitFlag is null)
            {
                Interlocked.CompareExchange(ref dt_TickStaticLocalInitFlag, new Microsoft.VisualBasic.CompilerServices.StaticLocalInitFlag(), null);
            }

            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(this.dt_TickStaticLocalInitFlag, ref lockTaken);
                if (this.dt_TickStaticLocalInitFlag.State == 0)
                {
                    this.dt_TickStaticLocalInitFlag.State = (short)2;
                    indiceMensagem = 1L;
                }
                else if (this.dt_TickStaticLocalInitFlag.State == 2)
                {
                    throw new Microsoft.VisualBasic.CompilerServices.IncompleteInitialization();
                }
            }
            finally
            {
                this.dt_TickStaticLocalInitFlag.State = (short)1;
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(this.dt_TickStaticLocalInitFlag);
                }
            }
            if (mCol.Count != 0)
            {
                // The index is boxed as a long, which the Collection treats as a position rather
                // than a key.
                object mensagem = mCol[(object)indiceMensagem];
                // Text is read and written back by late binding, so the item only needs a Text
                // member at run time. MostraTexto takes the text ByRef, and whatever value it
                // leaves is stored back on the item.
                string NewMSG = Conversions.ToString(LateGet(mensagem, null, "Text", new object[0], null, null, null));
                MostraTexto(ref NewMSG);
                LateSetComplex(mensagem, null, "Text", new object[] { NewMSG }, null, null, true, true);
                indiceMensagem++;
                if (indiceMensagem > mCol.Count)
                    indiceMensagem = 1L;
            }
        }

        /// <summary>
        /// Binds only the types that a .sti image holds: the messages, their font, the Collection
        /// that files them with its culture data, the timer's init flag and plain values. Any
        /// other type in the file is refused.
        /// </summary>
        private sealed class StiBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // These types are matched by full name only, whatever assembly name the image
                // records.
                foreach (var allowed in new[] { typeof(CMessages), typeof(CMessage), typeof(LogFontNET), typeof(Microsoft.VisualBasic.Collection), typeof(Microsoft.VisualBasic.CompilerServices.StaticLocalInitFlag) })
                {
                    if (typeName == allowed.FullName)
                        return allowed;
                }
                // Any other type is resolved from its recorded assembly. An array is judged by its
                // element type one level deep, so byte[] passes but byte[][] does not, because its
                // element byte[] is not primitive.
                var type = Type.GetType(typeName + ", " + assemblyName);
                var element = type != null && type.IsArray ? type.GetElementType() : type;
                // A type is accepted only if it lives in the core library and is a primitive,
                // string, object, DateTime, TimeSpan, Guid or a System.Globalization type. A name
                // that cannot be resolved leaves type null and falls through to the exception.
                if (element != null && element.Assembly == typeof(object).Assembly && (element.IsPrimitive || element == typeof(string) || element == typeof(object) || element == typeof(DateTime) || element == typeof(TimeSpan) || element == typeof(Guid) || element.Namespace == "System.Globalization"))
                    return type;
                throw new SerializationException("Tipo não permitido em arquivo de mensagens: " + typeName);
            }
        }
    }
}
