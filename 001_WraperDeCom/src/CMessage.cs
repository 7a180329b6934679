using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.VisualBasic;

namespace WraperDeCom {
    /// <summary>
    /// One text message of a CMessages set. CMessages files it in its Collection under Key and
    /// copies it from one set to another through Serialization.
    /// </summary>
    [Serializable]
    [Guid("3b0f6a52-7c1e-4d57-9a2e-5f8c0d9e4a11")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComClass("3b0f6a52-7c1e-4d57-9a2e-5f8c0d9e4a11", "8e4d2c17-0a6b-4f39-b1c5-2d7e9f3a6b20", "c5a19e04-6d2f-4b8a-93e7-1f0b4c6d8e32")]
    public class CMessage : CMessage._CMessage {
        public const string ClassId =
"3b0f6a52-7c1e-4d57-9a2e-5f8c0d9e4a11";
        public const string InterfaceId =
"8e4d2c17-0a6b-4f39-b1c5-2d7e9f3a6b20";
        public const string EventsId =
"c5a19e04-6d2f-4b8a-93e7-1f0b4c6d8e32";

        private string _Key;
        private string _Text;
        private bool _IsNew;

        /// <summary>
        /// Unique per message, so that two messages never clash in the CMessages Collection.
        /// </summary>
        public string Key {
            get {
                return _Key;
            }
            set {
                _Key = value;
            }
        }

        public string Text {
            get {
                return _Text;
            }
            set {
                _Text = value;
            }
        }

        public bool IsNew {
            get {
                return _IsNew;
            }
            set {
                _IsNew = value;
            }
        }

        /// <summary>
        /// The BinaryFormatter image of this message; setting it refills this message from such an image.
        /// </summary>
        public byte[] Serialization {
            get {
                var fs = new MemoryStream();
                var bfrm = new BinaryFormatter();
                bfrm.Serialize(fs, this);
                return fs.ToArray();
            }
            set {
                var bfrm = new BinaryFormatter();
                var msg = (CMessage)bfrm.Deserialize(new MemoryStream(value));
                _Key = msg.Key;
                _Text = msg.Text;
                _IsNew = msg.IsNew;
            }
        }

        public CMessage() {
            _Key = "K" + Guid.NewGuid().ToString("N");
            _Text = "";
            _IsNew = true;
        }

        [Guid(InterfaceId)]
        [ComVisible(true)]
        public interface _CMessage {
            [DispId(1)]
            string Key { [DispId(1)] get; [DispId(1)] set; }
            [DispId(2)]
            string Text { [DispId(2)] get; [DispId(2)] set; }
            [DispId(3)]
            bool IsNew { [DispId(3)] get; [DispId(3)] set; }
            [DispId(4)]
            byte[] Serialization { [DispId(4)] get; [DispId(4)] set; }
        }
    }
}
