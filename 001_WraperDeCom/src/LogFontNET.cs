/*
 * Holds a set of font attributes and exposes them to COM clients as fourteen read/write
 * properties. Each value sits in a private field with no checks or conversion. The nested
 * _LogFontNET interface is the only interface COM sees, and each member is reached by a fixed
 * dispatch ID. A new instance starts with face name "Arial" and height 10, and every other
 * attribute is zero.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace WraperDeCom {
    /// <summary>
    /// ClassInterfaceType.None stops a class interface from being generated, so COM clients reach
    /// the properties only through _LogFontNET; the Guid here and the ComClass arguments repeat the
    /// three constants below and must stay equal to them.
    /// </summary>
    [Serializable]
    [Guid("2cdd9015-bfea-42de-b91e-6fc18a94f25f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComClass("2cdd9015-bfea-42de-b91e-6fc18a94f25f", "551468ec-a6d5-40ec-8ba4-a776744c1e17", "6e6d8e9a-8b63-4285-ae35-a84a28fa94a0")]
    public class LogFontNET : LogFontNET._LogFontNET {
        /// <summary>
        /// Class, interface and events IDs form the COM identity of this type; changing any of them
        /// means clients built or registered against the old IDs no longer resolve it.
        /// </summary>
        public const string ClassId =
"2cdd9015-bfea-42de-b91e-6fc18a94f25f";
        public const string InterfaceId =
"551468ec-a6d5-40ec-8ba4-a776744c1e17";
        public const string EventsId =
"6e6d8e9a-8b63-4285-ae35-a84a28fa94a0";

        /// <summary>
        /// Backing fields for the properties: byte fields hold 0 to 255, int fields the full Int32
        /// range, and [Serializable] includes all of them when an instance is serialized.
        /// </summary>
        private string _lfFaceName;
        private byte _lfPitchAndFamily;
        private byte _lfQuality;
        private byte _lfClipPrecision;
        private byte _lfOutPrecision;
        private byte _lfCharSet;
        private byte _lfStrikeOut;
        private byte _lfUnderline;
        private byte _lfItalic;
        private int _lfWeight;
        private int _lfOrientation;
        private int _lfEscapement;
        private int _lfHeight;
        private int _lfWidth;
        /// <summary>
        /// Every property below is a direct pass-through: the setter stores any value, null
        /// included for the face name, and the getter returns it unchanged.
        /// </summary>
        public string lfFaceName {
            get {
                return _lfFaceName;
            }
            set {
                _lfFaceName = value;
            }
        }

        public byte lfPitchAndFamily {
            get {
                return _lfPitchAndFamily;
            }
            set {
                _lfPitchAndFamily = value;
            }
        }

        public byte lfQuality {
            get {
                return _lfQuality;
            }
            set {
                _lfQuality = value;
            }
        }

        public byte lfClipPrecision {
            get {
                return _lfClipPrecision;
            }
            set {
                _lfClipPrecision = value;
            }
        }

        public byte lfOutPrecision {
            get {
                return _lfOutPrecision;
            }
            set {
                _lfOutPrecision = value;
            }
        }

        public byte lfCharSet {
            get {
                return _lfCharSet;
            }
            set {
                _lfCharSet = value;
            }
        }

        public byte lfStrikeOut {
            get {
                return _lfStrikeOut;
            }
            set {
                _lfStrikeOut = value;
            }
        }

        public byte lfUnderline {
            get {
                return _lfUnderline;
            }
            set {
                _lfUnderline = value;
            }
        }

        public byte lfItalic {
            get {
                return _lfItalic;
            }
            set {
                _lfItalic = value;
            }
        }

        public int lfWeight {
            get {
                return _lfWeight;
            }
            set {
                _lfWeight = value;
            }
        }

        public int lfOrientation {
            get {
                return _lfOrientation;
            }
            set {
                _lfOrientation = value;
            }
        }

        public int lfEscapement {
            get {
                return _lfEscapement;
            }
            set {
                _lfEscapement = value;
            }
        }

        public int lfHeight {
            get {
                return _lfHeight;
            }
            set {
                _lfHeight = value;
            }
        }

        public int lfWidth {
            get {
                return _lfWidth;
            }
            set {
                _lfWidth = value;
            }
        }

        /// <summary>
        /// Only face name and height get defaults; the other twelve fields keep the zero a new
        /// object starts with.
        /// </summary>
        public LogFontNET() {
            _lfFaceName = "Arial";
            _lfHeight = 10;
        }

        /// <summary>
        /// COM-visible interface whose ID comes from InterfaceId; the class implements it
        /// implicitly through same-named public properties, so renaming a property or changing its
        /// type breaks the implementation.
        /// </summary>
        [Guid(InterfaceId)]
        [ComVisible(true)]
        public interface _LogFontNET {
            /// <summary>
            /// DispIds 1 to 14 follow declaration order and are what late-bound callers invoke by;
            /// renumbering or reusing one changes which property an existing caller reaches.
            /// </summary>
            [DispId(1)]
            string lfFaceName { [DispId(1)] get; [DispId(1)] set; }
            [DispId(2)]
            byte lfPitchAndFamily { [DispId(2)] get; [DispId(2)] set; }
            [DispId(3)]
            byte lfQuality { [DispId(3)] get; [DispId(3)] set; }
            [DispId(4)]
            byte lfClipPrecision { [DispId(4)] get; [DispId(4)] set; }
            [DispId(5)]
            byte lfOutPrecision { [DispId(5)] get; [DispId(5)] set; }
            [DispId(6)]
            byte lfCharSet { [DispId(6)] get; [DispId(6)] set; }
            [DispId(7)]
            byte lfStrikeOut { [DispId(7)] get; [DispId(7)] set; }
            [DispId(8)]
            byte lfUnderline { [DispId(8)] get; [DispId(8)] set; }
            [DispId(9)]
            byte lfItalic { [DispId(9)] get; [DispId(9)] set; }
            [DispId(10)]
            int lfWeight { [DispId(10)] get; [DispId(10)] set; }
            [DispId(11)]
            int lfOrientation { [DispId(11)] get; [DispId(11)] set; }
            [DispId(12)]
            int lfEscapement { [DispId(12)] get; [DispId(12)] set; }
            [DispId(13)]
            int lfHeight { [DispId(13)] get; [DispId(13)] set; }
            [DispId(14)]
            int lfWidth { [DispId(14)] get; [DispId(14)] set; }
        }
    }
}
