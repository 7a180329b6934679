/*
 * Collects static helpers for a WPF application: attached properties that wire behavior into XAML
 * elements, GZip and Rijndael byte helpers, a reversible byte-shift cipher keyed by the shared Key
 * array, binary and XML serialization, OleDb reader helpers over connections held by App, visual
 * and logical tree searches, a nested-frame message pump, and error wrapping. Many helpers send
 * failures through ThrowProcError. It prefixes the message with "MyError: " once and appends the
 * type, the method and, when symbols allow, a line number. ShowEventHandlerError later strips that
 * prefix and shows the text in a message box. The cipher methods come in encrypt and decrypt pairs
 * that read the same static Key, and each decrypt expects the header its encrypt wrote. DoEvents
 * backs ExpandedHandler, StopWhile and RunWhile, so those pump the dispatcher of the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Data.OleDb;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Security.Cryptography;
using Yeti.MMedia;
using System.Xml.Serialization;
using Yeti.WMFSdk;
using System.Diagnostics;
using ValdeRix.ViewModels;
using ValdeRix.Interactions;
using System.Security.Permissions;

namespace ValdeRix
{
    /// <summary>
    /// Every member is static. The class also serves as the owner type for the attached properties
    /// registered below, and its static constructor fills Key before any member is first used.
    /// </summary>
    public class Util
    {
        #region CommandBindings in XAML

        /// <summary>
        /// Filled by the static constructor from a 32-digit hex string, so it holds 16 bytes. The
        /// byte-shift cipher methods index it with pos values from 0 to 15, so a shorter array
        /// would throw IndexOutOfRangeException there.
        /// </summary>
        public static byte[] Key;
        /// <summary>
        /// The ASCII bytes of a 16-character string, so 16 bytes, which is the IV length
        /// RijndaelManaged needs at its default 128-bit block size.
        /// </summary>
        public static byte[] IV = System.Text.Encoding.ASCII.GetBytes("ba1234567890cd12");
        /// <summary>
        /// Takes the characters as ASCII bytes, giving 32 bytes, a length RijndaelManaged accepts
        /// as a 256-bit key. The static constructor parses the same text as hex for Key and gets 16
        /// bytes instead.
        /// </summary>
        public static byte[] fileKey = System.Text.Encoding.ASCII.GetBytes("ba1234567890cd1234567890ef123456");

        /// <summary>
        /// Runs once, before the first use of any Util member, so Key is set before any byte-shift
        /// cipher method reads it.
        /// </summary>
        static Util()
        {
            Key = StringToByteArrayFastest("ba1234567890cd1234567890ef123456");
        }

        /// <summary>
        /// Attached property that lets XAML assign a whole CommandBindingCollection to any
        /// UIElement; its change callback copies the collection into the element's own
        /// CommandBindings. The default is null.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty =
                          DependencyProperty.RegisterAttached(
                          "RegisterCommandBindings", typeof(CommandBindingCollection), typeof(Util),
                          new PropertyMetadata(null,
                              new PropertyChangedCallback(OnRegisterCommandBindingChanged)));

        /// <summary>
        /// Ignores a null element instead of throwing, in the same way that
        /// GetRegisterCommandBindings returns null for one.
        /// </summary>
        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            if (element != null)
            {
                element.SetValue(RegisterCommandBindingsProperty, value);
            }
        }

        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            if (element == null)
                return null;

            return (CommandBindingCollection)element.GetValue(RegisterCommandBindingsProperty);
        }

        /// <summary>
        /// Runs on each change of the attached value and ignores targets that are not UIElements. A
        /// new collection replaces the element's existing bindings entirely because Clear runs
        /// first, so bindings added some other way are lost. Setting null leaves the current
        /// bindings in place.
        /// </summary>
        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = sender as UIElement;

            if (element == null)
            {
                return;
            }

            CommandBindingCollection bindings = e.NewValue as CommandBindingCollection;

            if (bindings != null)
            {
                element.CommandBindings.Clear();
                element.CommandBindings.AddRange(bindings);
            }
        }

        #endregion

        #region TreeViewItemGetSet

        public static bool GetTreeViewItemFlag(TreeViewItem obj)
        {
            return (bool)obj.GetValue(TreeViewItemFlagProperty);
        }

        public static void SetTreeViewItemFlag(TreeViewItem obj, bool value)
        {
            obj.SetValue(TreeViewItemFlagProperty, value);
        }

        /// <summary>
        /// Per-item marker, false by default. ExpandedHandler sets it to true on an item's first
        /// expansion, so its hide-and-show step runs only once for each item.
        /// </summary>
        public static readonly DependencyProperty TreeViewItemFlagProperty =
            DependencyProperty.RegisterAttached("TreeViewItemFlag", typeof(bool), typeof(Util),
            new PropertyMetadata(false));

        #endregion

        #region ShowAdornersProperty

        /// <summary>
        /// Defaults to true. The callback maps true to Visible and false to Hidden, so a hidden
        /// element still takes up its layout space. The callback fires only when the value changes,
        /// so an element left at the default keeps whatever Visibility it already had.
        /// </summary>
        public static readonly DependencyProperty ShowAdornersProperty =
                                  DependencyProperty.RegisterAttached(
                                  "ShowAdorners",
                                  typeof(bool),
                                  typeof(Util),
                                  new PropertyMetadata(true, new PropertyChangedCallback(OnShowAdornersPropertyChanged)));

        public static bool GetShowAdorners(FrameworkElement obj)
        {
            return (bool)obj.GetValue(ShowAdornersProperty);
        }

        public static void SetShowAdorners(FrameworkElement obj, bool value)
        {
            obj.SetValue(ShowAdornersProperty, value);
        }

        #endregion

        #region BringIntoViewOnSelectedProperty Getter/Setter

        /// <summary>
        /// Defaults to false. Setting it on a ListBoxItem hooks Selected, and on a TreeViewItem it
        /// hooks both Selected and Expanded, through OnBringIntoViewOnSelectedPropertyChanged. On
        /// any other control it has no effect.
        /// </summary>
        public static readonly DependencyProperty BringIntoViewOnSelectedProperty =
            DependencyProperty.RegisterAttached("BringIntoViewOnSelected", typeof(bool), typeof(Util),
                new UIPropertyMetadata(false, OnBringIntoViewOnSelectedPropertyChanged));

        public static bool GetBringIntoViewOnSelected(Control item)
        {
            return (bool)item.GetValue(BringIntoViewOnSelectedProperty);
        }

        public static void SetBringIntoViewOnSelected(Control item, bool value)
        {
            item.SetValue(BringIntoViewOnSelectedProperty, value);
        }

        #endregion

        /// <summary>
        /// Reads the whole file into memory and returns its GZip-compressed bytes. Any failure,
        /// such as a missing file, is rethrown through ThrowProcError with the method name
        /// appended.
        /// </summary>
        public static byte[] CompressFile(string filename)
        {
            try
            {
                byte[] result = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    // The GZipStream is disposed before ms.ToArray so that its final block and
                    // footer reach ms. Reading ms inside this using block would give incomplete
                    // data.
                    using (GZipStream s = new GZipStream(ms, CompressionMode.Compress))
                    {
                        byte[] buffer = File.ReadAllBytes(filename);
                        s.Write(buffer, 0, buffer.Length);
                    }

                    result = ms.ToArray();
                }

                return result;
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Reverses CompressFile or CompressFileBytes. The whole compressed file is read into
        /// memory first and then inflated in chunks into a growing MemoryStream.
        /// </summary>
        public static byte[] DecompressFile(string filename)
        {
            try
            {
                // 50 * 2^20 = 52,428,800, so each Read fills at most 50 MiB. The buffer is
                // allocated at full size even for small files.
                int MAX_BUFFER = (int)(50 * Math.Pow(2, 20));
                using (System.IO.Compression.GZipStream gStream = new System.IO.Compression.GZipStream(new MemoryStream(File.ReadAllBytes(filename)), System.IO.Compression.CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[MAX_BUFFER];

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        int readCount = 0;
                        // Read can return fewer bytes than requested before the end; only a return
                        // of 0 marks the end of the stream, so the loop keeps appending until
                        // then.
                        do
                        {
                            readCount = gStream.Read(buffer, 0, MAX_BUFFER);
                            if (readCount > 0)
                            {
                                ms.Write(buffer, 0, readCount);
                            }
                        }
                        while (readCount > 0);

                        return ms.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Same as CompressFile but for bytes already in memory. A null buffer fails at
        /// buffer.Length, and the error comes back through ThrowProcError.
        /// </summary>
        public static byte[] CompressFileBytes(byte[] buffer)
        {
            try
            {
                byte[] result = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream s = new GZipStream(ms, CompressionMode.Compress))
                    {
                        s.Write(buffer, 0, buffer.Length);
                    }

                    result = ms.ToArray();
                }

                return result;
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Inverse of CompressFileBytes. The loop reads first and tests before writing, using the
        /// same end-of-stream rule and 50 MiB chunk size as DecompressFile.
        /// </summary>
        public static byte[] DecompressFileBytes(byte[] buffer)
        {
            try
            {
                int MAX_BUFFER = (int)(50 * Math.Pow(2, 20));
                using (System.IO.Compression.GZipStream gStream = new System.IO.Compression.GZipStream(new MemoryStream(buffer), System.IO.Compression.CompressionMode.Decompress))
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        int readCount = 0;
                        byte[] xbuffer = new byte[MAX_BUFFER];
                        readCount = gStream.Read(xbuffer, 0, MAX_BUFFER);
                        while (readCount > 0)
                        {
                            ms.Write(xbuffer, 0, readCount);
                            readCount = gStream.Read(xbuffer, 0, MAX_BUFFER);
                        }
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Encrypts a file's full contents with RijndaelManaged using the caller's key and IV and
        /// returns the ciphertext. With the class defaults of CBC mode and PKCS7 padding, the
        /// output length is the input rounded up to the next multiple of 16 plus a full block when
        /// already aligned: a 20-byte file gives 32 bytes, and a 16-byte file also gives 32.
        /// </summary>
        public static byte[] EncryptFile(string filename, byte[] key, byte[] vector)
        {
            try
            {
                // Each check throws through the line-number overload of ThrowProcError. The outer
                // catch then sees the "MyError: " prefix and rethrows the same exception, so
                // argument errors are not wrapped twice.
                if (filename == null || filename.Length <= 0)
                {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("filename"), MethodInfo.GetCurrentMethod());             }

                if (key == null || key.Length == 0)
                {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("key"), MethodInfo.GetCurrentMethod());             }

                if (vector == null || vector.Length == 0)
                {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("vector"), MethodInfo.GetCurrentMethod());         }

                RijndaelManaged rjndl = null;
                MemoryStream msEncrypt = null;
                CryptoStream csEncrypt = null;

                try
                {
                    rjndl = new RijndaelManaged();
                    // The key must be 16, 24 or 32 bytes and the IV must match the 16-byte block.
                    // Other lengths make these setters throw, and the outer catch wraps that
                    // exception.
                    rjndl.Key = key;
                    rjndl.IV = vector;

                    ICryptoTransform encryptor = rjndl.CreateEncryptor(rjndl.Key, rjndl.IV);

                    byte[] file = File.ReadAllBytes(filename);

                    msEncrypt = new MemoryStream();
                    csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

                    csEncrypt.Write(file, 0, file.Length);
                    // Closing the CryptoStream writes the final padded block into msEncrypt. The
                    // later Close in finally finds it already closed.
                    csEncrypt.Close();
                }
                finally
                {
                    if (csEncrypt != null)
                    {
                        csEncrypt.Close();
                    }

                    if (msEncrypt != null)
                    {
                        msEncrypt.Close();
                    }

                    if (rjndl != null)
                    {
                        // Clear releases the RijndaelManaged instance together with the key
                        // material it holds.
                        rjndl.Clear();
                    }
                }

                // MemoryStream.ToArray still returns the contents after the stream is closed,
                // which is why the result can be taken here, after the finally block.
                return msEncrypt.ToArray();
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Mirror of EncryptFile: reads the file through GetFileBytes and runs it through a
        /// Rijndael decryptor built from the same key and IV. A wrong key, a wrong IV or damaged
        /// data can show up as a CryptographicException when the final block is flushed, and the
        /// outer catch wraps it.
        /// </summary>
        public static byte[] DecryptFile(string filename, byte[] key, byte[] vector)
        {
            try
            {
                if (filename == null || filename.Length <= 0)
                {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("filename"), MethodInfo.GetCurrentMethod());           }

                if (key == null || key.Length == 0)
                {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("key"), MethodInfo.GetCurrentMethod());             }

                if (vector == null || vector.Length == 0)
                {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("vector"), MethodInfo.GetCurrentMethod());         }


                RijndaelManaged rjndl = null;
                MemoryStream msDecrypt = null;
                CryptoStream csDecrypt = null;

                try
                {
                    rjndl = new RijndaelManaged();
                    rjndl.Key = key;
                    rjndl.IV = vector;

                    ICryptoTransform decryptor = rjndl.CreateDecryptor(rjndl.Key, rjndl.IV);

                    byte[] file = GetFileBytes(filename);

                    msDecrypt = new MemoryStream();
                    csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write);

                    csDecrypt.Write(file, 0, file.Length);
                    // Closing flushes the last block and strips the PKCS7 padding, so msDecrypt
                    // ends up with exactly the plaintext length.
                    csDecrypt.Close();
                }
                finally
                {
                    if (csDecrypt != null)
                    {
                        csDecrypt.Close();
                    }

                    if (msDecrypt != null)
                    {
                        msDecrypt.Close();
                    }

                    if (rjndl != null)
                    {
                        rjndl.Clear();
                    }
                }

                return msDecrypt.ToArray();
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// In-memory counterpart of EncryptFile. It has no outer catch, so only the key and IV
        /// checks go through ThrowProcError; Rijndael and stream exceptions reach the caller as
        /// thrown.
        /// </summary>
        public static byte[] EncryptFileBytes(byte[] buffer, byte[] key, byte[] vector)
        {
            if (key == null || key.Length == 0)
            {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("key"), MethodInfo.GetCurrentMethod());             }

            if (vector == null || vector.Length == 0)
            {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("vector"), MethodInfo.GetCurrentMethod());         }

            RijndaelManaged rjndl = null;
            MemoryStream msEncrypt = null;
            CryptoStream csEncrypt = null;

            try
            {
                rjndl = new RijndaelManaged();
                rjndl.Key = key;
                rjndl.IV = vector;

                ICryptoTransform encryptor = rjndl.CreateEncryptor(rjndl.Key, rjndl.IV);


                msEncrypt = new MemoryStream();
                csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

                csEncrypt.Write(buffer, 0, buffer.Length);
                csEncrypt.Close();
            }
            finally
            {
                if (csEncrypt != null) csEncrypt.Close();
                if (msEncrypt != null) msEncrypt.Close();
                if (rjndl != null) rjndl.Clear();
            }

            return msEncrypt.ToArray();
        }

        /// <summary>
        /// In-memory counterpart of DecryptFile with the same key and IV rules. As in
        /// EncryptFileBytes, only the argument checks are wrapped.
        /// </summary>
        public static byte[] DecryptFileBytes(byte[] buffer, byte[] key, byte[] vector)
        {
            if (key == null || key.Length == 0)
            {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("key"), MethodInfo.GetCurrentMethod());             }

            if (vector == null || vector.Length == 0)
            {   Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentNullException("vector"), MethodInfo.GetCurrentMethod());         }


            RijndaelManaged rjndl = null;
            MemoryStream msDecrypt = null;
            CryptoStream csDecrypt = null;

            try
            {
                rjndl = new RijndaelManaged();
                rjndl.Key = key;
                rjndl.IV = vector;

                ICryptoTransform decryptor = rjndl.CreateDecryptor(rjndl.Key, rjndl.IV);
                msDecrypt = new MemoryStream();
                csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write);

                csDecrypt.Write(buffer, 0, buffer.Length);
                csDecrypt.Close();
            }
            finally
            {
                if (csDecrypt != null) csDecrypt.Close();
                if (msDecrypt != null) msDecrypt.Close();
                if (rjndl != null) rjndl.Clear();
            }

            return msDecrypt.ToArray();
        }


        /// <summary>
        /// Writes data to a new file in the temp folder and returns its path. Path.GetTempFileName
        /// has already created an empty .tmp file, so the data overwrites it; when an extension is
        /// given, the file is renamed first.
        /// </summary>
        public static string SaveDataInTempFile(byte[] data, string extension = null)
        {
            string qm = Path.GetTempFileName();
            if (extension != null)
            {
                // The path is lowercased and every ".tmp" in it is replaced, so a path ending in
                // tmpAB12.tmp with extension "png" becomes one ending in tmpab12.png. The dot is
                // added here, so callers pass "png" rather than ".png".
                String fn = qm.ToLower().Replace(".tmp", "." + extension);
                File.Move(qm, fn);
                Util.WriteFileBytes(fn, data);
                return fn;
            }
            else
            {
                Util.WriteFileBytes(qm, data);
                return qm;
            }
        }

        /// <summary>
        /// Creates the file or truncates an existing one, then writes the bytes as they are,
        /// because BinaryWriter.Write(byte[]) adds no length prefix. Closing the FileStream
        /// releases the file.
        /// </summary>
        public static void WriteFileBytes(string filename, byte[] data)
        {
            FileStream s = File.Open(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(s);
            bw.Write(data);
            s.Close();
        }


        /// <summary>
        /// Returns the HRESULT that the runtime associates with the exception, as reported by
        /// Marshal.GetHRForException.
        /// </summary>
        public static int GetExceptionHResult(Exception ex)
        {
            return Marshal.GetHRForException(ex);
        }

        /// <summary>
        /// Change callback for BringIntoViewOnSelected. True subscribes the handlers and false
        /// removes them: a ListBoxItem gets only the Selected handler, a TreeViewItem also gets
        /// ExpandedHandler, and other targets are ignored. The callback fires only when the value
        /// actually changes, so the property never subscribes the same item twice.
        /// </summary>
        private static void OnBringIntoViewOnSelectedPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is bool))
                return;

            ListBoxItem item = depObj as ListBoxItem;
            if (item != null)
            {
                if ((bool)e.NewValue)
                    item.Selected += OnListBoxItemSelected;
                else
                    item.Selected -= OnListBoxItemSelected;
            }
            else
            {
                TreeViewItem item2 = depObj as TreeViewItem;
                if (item2 != null)
                {
                    if ((bool)e.NewValue)
                    {
                        item2.Selected += OnTreeViewItemSelected;
                        item2.Expanded += new RoutedEventHandler(ExpandedHandler);
                    }
                    else
                    {
                        item2.Selected -= OnTreeViewItemSelected;
                        // A new delegate for the same static method compares equal to the one
                        // added above, so this removes that handler.
                        item2.Expanded -= new RoutedEventHandler(ExpandedHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each Expanded event that reaches the item the handler is attached to, including
        /// events bubbling up from nested items, because sender is that item and not the event
        /// source. The flag limits the work to the first time: the item is hidden and shown again,
        /// with DoEvents between the steps so queued dispatcher work runs after each change.
        /// </summary>
        private static void ExpandedHandler(object sender, EventArgs e)
        {
            TreeViewItem item2 = sender as TreeViewItem;
            if (!(bool)item2.GetValue(TreeViewItemFlagProperty))
            {
                // The flag is set before DoEvents because the nested pump can deliver more
                // Expanded events. With the flag already true, those events skip this block
                // instead of re-entering it.
                item2.SetValue(TreeViewItemFlagProperty, true);
                DoEvents();

                item2.Visibility = System.Windows.Visibility.Hidden;
                DoEvents();

                item2.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private static void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sender is the TreeViewItem the handler is attached to. Selected bubbles up from child
        /// items, so an item carrying this handler is also brought into view when one of its
        /// descendants is selected.
        /// </summary>
        private static void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            item.BringIntoView();
        }

        /// <summary>
        /// Scrolls the selected ListBoxItem into view. If the item sits inside a ListView, Focus
        /// for that ListView is queued at ApplicationIdle priority, so it runs only after
        /// higher-priority queued work such as input and layout.
        /// </summary>
        private static void OnListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            ((ListBoxItem)sender).BringIntoView();
            ListView ls = Util.FindAncestor<ListView>(sender);
            if (ls != null)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action<object>(o =>
                    {
                        ls.Focus();
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { sender });
            }
        }

        /// <summary>
        /// Thin wrapper over System.Windows.MessageBox.Show that supplies the application caption,
        /// an OK button, the Information icon and Cancel as the default result.
        /// </summary>
        public static MessageBoxResult MessageBox(String txt, string Caption = "Lorsavan ValdeRix 4.0", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Information, MessageBoxResult defaultresult = MessageBoxResult.Cancel, MessageBoxOptions options = MessageBoxOptions.None)
        {
            return System.Windows.MessageBox.Show(txt, Caption, buttons, icon, defaultresult, options);
        }

        /// <summary>
        /// Same as the overload above, but the box is shown for the given owner window.
        /// </summary>
        public static MessageBoxResult MessageBox(Window owner, String txt, string Caption = "Lorsavan ValdeRix 4.0", MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Information, MessageBoxResult defaultresult = MessageBoxResult.Cancel, MessageBoxOptions options = MessageBoxOptions.None)
        {
            return System.Windows.MessageBox.Show(owner, txt, Caption, buttons, icon, defaultresult, options);
        }

        /// <summary>
        /// Reads the value back from the element rather than taking e.NewValue; inside the callback
        /// the two are the same.
        /// </summary>
        private static void OnShowAdornersPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = depObj as FrameworkElement;
            bool v = (bool)(fe.GetValue(ShowAdornersProperty));
            if (v == true)
                fe.Visibility = System.Windows.Visibility.Visible;
            else
                fe.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Parses a hex string two digits per byte, high digit first, so "1F" gives 1*16 + 15 = 31.
        /// The input is uppercased because GetHexVal handles only uppercase A-F. An odd length
        /// throws LocalHandledException, which ThrowProcError passes on without wrapping.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new LocalHandledException("The binary key cannot have an odd number of digits");

            hex = hex.ToUpper();
            // hex.Length >> 1 halves the length, so 32 digits give 16 bytes. For byte i, i << 1
            // and (i << 1) + 1 index its two digits.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Maps one hex digit to 0-15. Characters below 58 are the digits '0' to '9' (48 to 57) and
        /// lose 48; others lose 55, so 'A' (65) gives 10 and 'F' (70) gives 15. Lowercase letters
        /// would give values above 15, which is why callers uppercase first.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            //For uppercase A-F letters:
            return hex - (hex < 58 ? 48 : 55);
        }

        /// <summary>
        /// Reverses the UTF-16 code units of s. EncryptText reverses the text with it before the
        /// byte shift, and DecryptText reverses the result back afterwards.
        /// </summary>
        public static string Reverse(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);           
        }

        /// <summary>
        /// Encodes the text as UTF-8, reverses the bytes, and writes a random header followed by
        /// each byte shifted up by a Key byte. The header is the first ln bytes of a new Guid,
        /// where ln = header[2] % 14 + 3 ranges from 3 to 16 and never runs past the Guid's 16
        /// bytes. Because ln is at least 3, the header always includes byte 2, so DecryptUTF8Bytes
        /// can recompute ln from the output. The result is ln bytes longer than the UTF-8 input.
        /// </summary>
        public static byte[] EncryptUTF8Text(string textToEcript)
        {
            if (textToEcript == null || textToEcript.Length == 0)
                return null;
            byte[] bx = System.Guid.NewGuid().ToByteArray();
            // For example, if header byte 2 is 40, ln = 40 % 14 + 3 = 12 + 3 = 15, so 15 header
            // bytes come before the data.
            int ln = bx[2] % 14 + 3;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(textToEcript);
            Array.Reverse(bytes);
            byte[] res = new byte[bytes.Length + ln];

            for (int i = 0; i < ln; i++)
            {
                res[i] = bx[i];
            }
            // The starting Key index comes from the larger of header bytes 0 and 1. A value of 15
            // or more is taken modulo 15 and a smaller one is used as is, so pos starts between 0
            // and 14. With bytes 200 and 90, 200 is larger and 200 % 15 = 5.
            int pos;
            if (bx[0] >= bx[1])
            {
                if (bx[0] >= 15)
                    pos = bx[0] % 15;
                else
                    pos = bx[0];
            }
            else if (bx[1] >= 15)
                pos = bx[1] % 15;
            else
                pos = bx[1];

            // pos advances once per data byte and wraps from 15 back to 0, so the data bytes use
            // the 16 Key entries in a repeating cycle.
            for (int i = ln; i < res.Length; i++)
            {
                if (pos > 15)
                    pos = 0;
                // Zero bytes stay zero. A non-zero byte b becomes Key[pos] + b, and a sum above
                // 255 drops by 255 rather than 256: a key byte of 200 and b = 100 give 300, which
                // becomes 45. Every non-zero input maps to a value from 1 to 255, so a zero in the
                // output always stands for a zero input, which the decryptor relies on.
                if (bytes[i - ln] > 0)
                {
                    int v = Key[pos] + bytes[i - ln];
                    if (v > 255)
                    {
                        v -= 255;
                    }
                    res[i] = (byte)v;
                }
                else
                    res[i] = 0;

                pos++;
            }
            return res;
        }

        /// <summary>
        /// Inverse of EncryptUTF8Text. It reads ln from data[2], rebuilds the starting pos from
        /// data[0] and data[1] exactly as the encoder did, and undoes the shift on each byte after
        /// the header. It then reverses the bytes and decodes them as UTF-8. Input shorter than 3
        /// bytes, or shorter than its own ln, throws, and the error is rethrown through
        /// ThrowProcError.
        /// </summary>
        public static string DecryptUTF8Bytes(byte[] data)
        {
            try
            {
                if (data == null || data.Length == 0)
                    return null;
                byte[] rx = data;
                int ln = rx[2] % 14 + 3;
                byte[] bx = new byte[ln];
                byte[] res = new byte[rx.Length - ln];

                for (int i = 0; i < ln; i++)
                {
                    bx[i] = rx[i];
                }

                int pos;
                if (bx[0] >= bx[1])
                {
                    if (bx[0] >= 15)
                        pos = bx[0] % 15;
                    else
                        pos = bx[0];
                }
                else if (bx[1] >= 15)
                    pos = bx[1] % 15;
                else
                    pos = bx[1];

                for (int i = ln; i < rx.Length; i++)
                {
                    if (pos > 15)
                        pos = 0;
                    unchecked
                    {
                        // A wrapped value never exceeds the key byte k and an unwrapped one always
                        // does. So a stored r greater than k was a plain sum and b = r - k;
                        // otherwise b = 255 - k + r. In the encoder example, r = 45 and k = 200
                        // give 255 - 200 + 45 = 100.
                        if (rx[i] > 0)
                        {
                            if (rx[i] > Key[pos])
                            {
                                res[i - ln] = (byte)(rx[i] - Key[pos]);
                            }
                            else
                            {
                                res[i - ln] = (byte)((((byte)(byte)255)) - Key[pos] + rx[i]);
                            }
                        }
                        else
                        {
                            res[i - ln] = 0;
                        }
                    }
                    pos++;
                }
                Array.Reverse(res);
                return System.Text.Encoding.UTF8.GetString(res);
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Applies the same byte shift as EncryptUTF8Text, but reverses the text as a string and
        /// encodes it with Encoding.Default, and the result goes back into a string through that
        /// same encoding. A caller-supplied bts replaces the random Guid header and makes the
        /// output repeatable; it must hold at least bts[2] % 14 + 3 bytes.
        /// </summary>
        public static string EncryptText(string textToEcript, byte[] bts = null)
        {
            if (textToEcript == null || textToEcript.Length == 0)
                return null;
            byte[] bx;
            if (bts == null)
                bx = System.Guid.NewGuid().ToByteArray();
            else
                bx = bts;

            int ln = bx[2] % 14 + 3;
            byte[] bytes = System.Text.Encoding.Default.GetBytes(Util.Reverse(textToEcript));
            byte[] res = new byte[bytes.Length + ln];

            for (int i = 0; i < ln; i++)
            {
                res[i] = bx[i];
            }
            int pos;
            if (bx[0] >= bx[1])
            {
                if(bx[0]>= 15)
                    pos = bx[0] % 15;
                else
                    pos = bx[0];
            }
            else if (bx[1] >= 15)    
                pos = bx[1] % 15;
            else
                pos = bx[1];

            for (int i = ln; i < res.Length; i++)
            {
                if (pos > 15)
                    pos = 0;
                if (bytes[i - ln] > 0)
                {
                    int v = Key[pos] + bytes[i - ln];
                    if (v > 255)
                        v -= 255;
                    res[i] = (byte)v;
                }
                else
                    res[i] = 0;
                
                pos++;
            }

            // The header and shifted bytes become a string through Encoding.Default, and
            // DecryptText turns that string back into bytes with the same encoding. Both sides
            // therefore have to run under the same default encoding.
            return System.Text.Encoding.Default.GetString(res);
        }

        /// <summary>
        /// Inverse of EncryptText. The string becomes bytes through Encoding.Default, ln is read
        /// from byte 2, and the shift is undone as in DecryptUTF8Bytes; the result is then decoded
        /// and the string reversed back. When bts is given it replaces the header copy for choosing
        /// pos, but ln still comes from the input, so bts has to be the array that was used to
        /// encrypt.
        /// </summary>
        public static string DecryptText(string textToDecript, byte[] bts = null)
        {
            try
            {
                if (textToDecript == null || textToDecript.Length == 0)
                    return null;
                byte[] rx = System.Text.Encoding.Default.GetBytes(textToDecript);
                int ln = rx[2] % 14 + 3;
                byte[] bx = new byte[ln];
                byte[] res = new byte[rx.Length - ln];

                if (bts == null)
                {
                    for (int i = 0; i < ln; i++)
                    {
                        bx[i] = rx[i];
                    }
                }
                else
                    bx = bts;

                int pos;
                if (bx[0] >= bx[1])
                {
                    if (bx[0] >= 15)
                        pos = bx[0] % 15;
                    else
                        pos = bx[0];
                }
                else if (bx[1] >= 15)
                    pos = bx[1] % 15;
                else
                    pos = bx[1];

                for (int i = ln; i < rx.Length; i++)
                {
                    if (pos > 15)
                        pos = 0;
                    unchecked
                    {
                        if (rx[i] > 0)
                        {
                            if (rx[i] > Key[pos])
                            {
                                res[i - ln] = (byte)(rx[i] - Key[pos]);
                            }
                            else
                            {
                                res[i - ln] = (byte)((((byte)(byte)255)) - Key[pos] + rx[i]);
                            }
                        }
                        else
                        {
                            res[i - ln] = 0;
                        }
                    }
                    pos++;
                }
                return Util.Reverse(System.Text.Encoding.Default.GetString(res));
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Byte-array form of the same shift. The reversal is done on the caller's array in place,
        /// so after the call bytesToEncrypt holds its bytes in reverse order. The returned array is
        /// new and ln bytes longer than the input, and bts works as in EncryptText.
        /// </summary>
        public static byte[] EncryptBytes(byte[] bytesToEncrypt, byte[] bts = null)
        {
            if (bytesToEncrypt == null || bytesToEncrypt.Length == 0)
                return null;
            byte[] bx;
            if (bts == null)
                bx = System.Guid.NewGuid().ToByteArray();
            else
                bx = bts;

            int ln = bx[2] % 14 + 3;
            Array.Reverse(bytesToEncrypt);
            byte[] bytes = bytesToEncrypt;
            byte[] res = new byte[bytes.Length + ln];

            for (int i = 0; i < ln; i++)
            {
                res[i] = bx[i];
            }
            int pos;
            if (bx[0] >= bx[1])
            {
                if (bx[0] >= 15)
                    pos = bx[0] % 15;
                else
                    pos = bx[0];
            }
            else if (bx[1] >= 15)
                pos = bx[1] % 15;
            else
                pos = bx[1];

            for (int i = ln; i < res.Length; i++)
            {
                if (pos > 15)
                    pos = 0;
                if (bytes[i - ln] > 0)
                {
                    int v = Key[pos] + bytes[i - ln];
                    if (v > 255)
                    {
                        v -= 255;
                    }

                    res[i] = (byte)v;
                }
                else
                    res[i] = 0;

                pos++;
            }
            return res;
        }

        /// <summary>
        /// Inverse of EncryptBytes. The header bytes are dropped and the recovered bytes are
        /// reversed back into their original order. Unlike EncryptBytes, this method only reads the
        /// input array and does not change it.
        /// </summary>
        public static byte[] DecryptBytes(byte[] bytesToDecrypt, byte[] bts = null)
        {
            try
            {
                if (bytesToDecrypt == null || bytesToDecrypt.Length == 0)
                    return null;
                byte[] rx = bytesToDecrypt;
                int ln = rx[2] % 14 + 3;
                byte[] bx = new byte[ln];
                byte[] res = new byte[rx.Length - ln];

                if (bts == null)
                {
                    for (int i = 0; i < ln; i++)
                    {
                        bx[i] = rx[i];
                    }
                }
                else
                    bx = bts;

                int pos;
                if (bx[0] >= bx[1])
                {
                    if (bx[0] >= 15)
                        pos = bx[0] % 15;
                    else
                        pos = bx[0];
                }
                else if (bx[1] >= 15)
                    pos = bx[1] % 15;
                else
                    pos = bx[1];

                for (int i = ln; i < rx.Length; i++)
                {
                    if (pos > 15)
                        pos = 0;
                    unchecked
                    {
                        if (rx[i] > 0)
                        {
                            if (rx[i] > Key[pos])
                            {
                                res[i - ln] = (byte)(rx[i] - Key[pos]);
                            }
                            else
                            {
                                res[i - ln] = (byte)(255 - Key[pos] + rx[i]);
                            }
                        }
                        else
                        {
                            res[i - ln] = 0;
                        }
                    }
                    pos++;
                }
                Array.Reverse(res);
                return res;
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Reads a whole existing file into a byte array. Exceptions from opening or reading reach
        /// the caller unwrapped.
        /// </summary>
        public static byte[] GetFileBytes(String fileName)
        {
            FileStream s = new FileStream(fileName, FileMode.Open);
            s.Position = 0;
            BinaryReader bn = new BinaryReader(s);

            byte[] bufferResult = bn.ReadBytes((int)(s.Length));

            s.Close();
            return bufferResult;
        }

        /// <summary>
        /// BitmapCacheOption.OnLoad makes EndInit decode the whole image into memory, which allows
        /// the file stream to be closed straight afterwards and the file to be released.
        /// </summary>
        public static BitmapImage GetBitmapImageFromFile(String fileName)
        {
            FileStream s = new FileStream(fileName, FileMode.Open);
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = s;
            img.EndInit();
            s.Close();
            return img;
        }

        /// <summary>
        /// Uses the same OnLoad pattern over a byte buffer. A null buffer returns null, and data
        /// that cannot be decoded as an image throws from EndInit.
        /// </summary>
        public static BitmapImage GetBitmapImageFromBytes(byte[] buffer)
        {
            if (buffer == null)
                return null;
            MemoryStream ms = new MemoryStream(buffer);
            ms.Seek(0, SeekOrigin.Begin);
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = ms;
            img.EndInit();
            ms.Close();
            return img;
        }

        /// <summary>
        /// DecodePixelWidth is set before EndInit so the image is decoded straight to Width pixels
        /// wide. DecodePixelHeight is left unset, so the height scales to keep the aspect ratio.
        /// </summary>
        public static BitmapImage GetBitmapImageFromBytes(byte[] buffer, int Width)
        {
            if (buffer == null)
                return null;
            MemoryStream ms = new MemoryStream(buffer);
            ms.Seek(0, SeekOrigin.Begin);
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.DecodePixelWidth = Width;
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = ms;
            img.EndInit();
            ms.Close();
            return img;
        }

        /// <summary>
        /// Returns null for null input; otherwise returns the text with leading and trailing white
        /// space removed.
        /// </summary>
        public static string TrimTxt(string txt)
        {
            string result = null;
            if (txt != null)
            {
                result = txt.Trim();
            }
            return result;
        }

        /// <summary>
        /// Clones by serializing the object with BinaryFormatter into memory and reading it back,
        /// so every type in the object graph must be serializable. The result is cast to T and
        /// throws if it is not a T.
        /// </summary>
        public static T DeepCopy<T>(object objToClone)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, objToClone);
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// Walks up from the parent of initial and never tests initial itself. At each step it uses
        /// the logical parent, falling back to the visual parent when there is none. It returns the
        /// first T found; if _name is not blank, only a T that is a FrameworkElement with exactly
        /// that Name counts. It returns null once both parents are null.
        /// </summary>
        public static T FindAncestor<T>(object initial, string _name = "") where T : class
        {
            DependencyObject current = null;

            current = LogicalTreeHelper.GetParent(initial as DependencyObject);
            if (current == null)
            {
                current = VisualTreeHelper.GetParent(initial as DependencyObject);
            }

            if (current == null)
                return null;

            do
            {
                if (current is T)
                {
                    if (String.IsNullOrEmpty(_name.Trim()))
                        return current as T;
                    else if (current is FrameworkElement)
                        if (((FrameworkElement)current).Name == _name)
                            return current as T;
                }
                object o = null;
                o = LogicalTreeHelper.GetParent(current);
                if (o == null)
                {
                    o = VisualTreeHelper.GetParent(current);
                }
                if (o == null)
                    break;
                current = o as DependencyObject;
            } while (current != null);
            return null;
        }

        /// <summary>
        /// Logical-tree-only variant of FindAncestor. It starts at the logical parent and returns
        /// the nearest ancestor of type T, or null at the logical root, so elements reachable only
        /// through the visual tree end the search.
        /// </summary>
        public static T FindLogicalAncestor<T>(object _current) where T : class
        {
            DependencyObject current = _current as DependencyObject;

            current = LogicalTreeHelper.GetParent(current);

            for (; current != null; current = LogicalTreeHelper.GetParent(current))
            {
                if (current is T)
                {
                    return current as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs strSql as text on the shared App.Connection, enlisted in trs when one is given, and
        /// returns the open reader. The caller owns the reader and must close it.
        /// </summary>
        public static OleDbDataReader GetDataReader(string strSql, OleDbTransaction trs = null)
        {
            OleDbCommand command;
            if (trs != null)
                command = new OleDbCommand(strSql, App.Connection, trs);
            else
                command = new OleDbCommand(strSql, App.Connection);

            command.CommandType = System.Data.CommandType.Text;
            OleDbDataReader rd = command.ExecuteReader();
            command = null;
            return rd;
        }

        /// <summary>
        /// Same as GetDataReader but runs against App.ResConnection.
        /// </summary>
        public static OleDbDataReader GetResDataReader(string strSql, OleDbTransaction trs = null)
        {
            OleDbCommand command;
            if (trs != null)
                command = new OleDbCommand(strSql, App.ResConnection, trs);
            else
                command = new OleDbCommand(strSql, App.ResConnection);

            command.CommandType = System.Data.CommandType.Text;
            OleDbDataReader rd = command.ExecuteReader();
            command = null;
            return rd;
        }

        /// <summary>
        /// Returns true when both arrays have the same length and equal bytes at every index,
        /// stopping at the first difference. A null argument throws on the Length access.
        /// </summary>
        public static bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            if (a1.Length != a2.Length)
                return false;

            for (long i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Char counterpart of ByteArrayCompare, with the same rules.
        /// </summary>
        public static bool CharArrayCompare(char[] a1, char[] a2)
        {
            if (a1.Length != a2.Length)
                return false;

            for (long i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Desserializa um obj caso haja um campo Memo ou OLE
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="ColIndex"></param>
        /// <returns></returns>
        public static T DesserializeObject<T>(OleDbDataReader rd, Int32 ColIndex) where T : class
        {
            const Int32 MAX_BUFFER = Int32.MaxValue;

            Byte[] data = null;      // the output data

            Int64 readCount;          // number of bytes ready

            // get the length of data
            readCount = rd.GetBytes(ColIndex, 0, null, 0, 0);
            // readCount now holds the total length reported by the null-buffer GetBytes call
            // above. The array is sized to that length and filled from offset 0 in one call.
            if (readCount <= MAX_BUFFER)
            {
                data = new byte[readCount];
                readCount = rd.GetBytes(ColIndex, 0, data, 0, MAX_BUFFER);
            }
            else
            {
                // Lengths above Int32.MaxValue are read in MAX_BUFFER chunks, each call continuing
                // at currentPos, until a call returns less than a full chunk.
                int currentPos = 0;

                data = new byte[readCount];                                         // intialize the buffer

                readCount = rd.GetBytes(ColIndex, 0, data, 0, MAX_BUFFER);          // read bytes into outbyte[] and retain the number of bytes returned.
                while (readCount == MAX_BUFFER)
                {
                    currentPos += MAX_BUFFER;
                    readCount = rd.GetBytes(ColIndex, currentPos, data, currentPos, MAX_BUFFER); // read the next set of bytes              
                }
            }

            // The bytes go to the byte[] overload, which uses BinaryFormatter, so the column must
            // hold data produced by SerializeObject or an equivalent BinaryFormatter call.
            return DesserializeObject<T>(data);
        }

        /// <summary>
        /// Passa o buffer de dados para um objecto Binary e dasserializa-o para o obj tipado
        /// </summary>
        /// <param name="data">O array de bytes que contêm a série que se traduziu de um arquivo</param>
        /// <returns></returns>
        public static T DesserializeObject<T>(byte[] data) where T : class
        {
            // BinaryFormatter reads from the start of data. The "as T" conversion yields null
            // instead of throwing when the object is of another type, unlike the cast in DeepCopy.
            MemoryStream ms = new MemoryStream(data); //data é o seu fluxo de dados serializados
            BinaryFormatter bf = new BinaryFormatter();
            return bf.Deserialize(ms) as T;
        }

        /// <summary>
        /// Serializa um objecto para o deovolver em binary buffer
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] SerializeObject(object obj)
        {
            // Produces the byte form that DesserializeObject reads back. Serialize throws if obj's
            // type is not marked serializable.
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }

        /// <summary>
        /// Deserializes XML bytes into an object of type t with XmlSerializer. The bytes must match
        /// what XmlSerializer expects for t, such as ObjectToXmlBytes output for an instance of t.
        /// Errors are rethrown.
        /// </summary>
        public static object ObjectFromXmlBytes(byte[] bytes, Type t)
        {
            object obInfo = null;
            try
            {
                XmlSerializer s = new XmlSerializer(t);
                MemoryStream ms = new MemoryStream(bytes);
                obInfo = s.Deserialize(ms);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return obInfo;
        }

        public static byte[] ObjectToXmlBytes(object objToXml, bool includeNameSpace)
        {
            StreamWriter sw = null;
            try
            {
                // The serializer is built for the runtime type of objToXml, not a declared type.
                XmlSerializer s = new XmlSerializer(objToXml.GetType());
                MemoryStream ms = new MemoryStream();
                sw = new StreamWriter(ms);
                // A namespace set holding only an empty prefix and empty namespace stops the
                // serializer from adding its default xsi and xsd declarations to the root element.
                if (!includeNameSpace)
                {
                    XmlSerializerNamespaces nullNS = new XmlSerializerNamespaces();
                    nullNS.Add("", "");
                    s.Serialize(sw, objToXml, nullNS);
                }
                else
                    s.Serialize(sw, objToXml);
                // StreamWriter buffers its output, so Flush must come before ms.ToArray or the
                // array can come back short or empty. The writer produces UTF-8 without a byte
                // order mark.
                sw.Flush();
                return ms.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }


        }

        /// <summary>
        /// Obtem os valores de uma coluna objecto do tipo OLE ou MEMO
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="ColIndex"></param>
        /// <returns></returns>
        public static byte[] GetLongBinaryValue(OleDbDataReader rd, Int32 ColIndex)
        {
            // Uses the same length-then-read logic as the reader overload of DesserializeObject,
            // but returns the raw bytes without deserializing them.
            const Int32 MAX_BUFFER = Int32.MaxValue;

            Byte[] data = null;      // the output data

            Int64 readCount;          // number of bytes ready

            // get the length of data
            readCount = rd.GetBytes(ColIndex, 0, null, 0, 0);
            if (readCount <= MAX_BUFFER)
            {
                data = new byte[readCount];
                readCount = rd.GetBytes(ColIndex, 0, data, 0, MAX_BUFFER);
            }
            else
            {
                int currentPos = 0;

                data = new byte[readCount];                                         // intialize the buffer

                readCount = rd.GetBytes(ColIndex, 0, data, 0, MAX_BUFFER);          // read bytes into outbyte[] and retain the number of bytes returned.
                while (readCount == MAX_BUFFER)
                {
                    currentPos += MAX_BUFFER;
                    readCount = rd.GetBytes(ColIndex, currentPos, data, currentPos, MAX_BUFFER); // read the next set of bytes              
                }
            }

            return data;
        }

        #region Métodos de Execução de Tarefas

        /// <summary>
        /// Reads the default value of the design-mode property as registered for DependencyObject.
        /// A designer host changes that default to true; in a normal run it stays false.
        /// </summary>
        public static bool IsInDesignerMode
        {
            get
            {
                return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below _parent, in child order, without testing
        /// _parent itself. A child that is not a T is searched recursively. A T is returned at once
        /// when childName is empty or when its Name matches; a T with a different name is also
        /// searched below. Returns null when nothing matches or when _parent is not a
        /// DependencyObject.
        /// </summary>
        public static T FindChild<T>(object _parent, string childName) where T : class
        {
            DependencyObject parent = _parent as DependencyObject;

            if (parent == null)
                return null;
            T result = null;

            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child as T == null)
                {
                    result = FindChild<T>(child, childName);
                    if (result != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        result = child as T;
                        break;
                    }
                    else
                    {
                        // recursively drill down the tree
                        result = FindChild<T>(child, childName);
                        if (result != null)
                            break;
                    }
                }
                else
                {
                    // child element found.
                    result = child as T;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Same search without a name: returns the first descendant of type T in depth-first order
        /// and does not look inside a match.
        /// </summary>
        public static T FindChild<T>(object _parent) where T : class
        {
            DependencyObject parent = _parent as DependencyObject;

            if (parent == null)
                return null;
            T result = null;

            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child as T == null)
                {
                    result = FindChild<T>(child);
                    if (result != null)
                        break;
                }
                else
                {
                    // child element found.
                    result = child as T;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs all dispatcher work queued above Background priority on the calling thread, then
        /// returns. ExitFrame is queued at Background priority, so the nested PushFrame loop first
        /// handles higher-priority items such as input, layout and render; ExitFrame then clears
        /// Continue and the loop ends. Exceptions from the pump are swallowed.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
                Dispatcher.PushFrame(frame);
            }
            catch
            { }
        }

        /// <summary>
        /// Queued by DoEvents. Setting Continue to false makes the PushFrame call for this frame
        /// return once this callback finishes.
        /// </summary>
        private static Object ExitFrame(Object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        /// <summary>
        /// Pumps the dispatcher until one of two conditions ends the wait. Each pass first checks
        /// breakLoopInnerCondition and returns 0 if it is true; otherwise it calls DoEvents and
        /// continues only while whileCondition holds, returning -1 once that turns false. The break
        /// check comes before the first pump, so a condition that is already true returns 0 without
        /// pumping.
        /// </summary>
        public static int StopWhile(Func<bool> breakLoopInnerCondition, Func<bool> whileCondition)
        {
            do
            {
                if (breakLoopInnerCondition.Invoke())
                {
                    return 0;
                }

                Util.DoEvents();
            }
            while (whileCondition.Invoke());
            return -1;
        }

        /// <summary>
        /// Calls task with a null argument, pumps the dispatcher, and repeats while whileCondition
        /// is true. The condition is tested after each pass, so the task and the pump always run at
        /// least once.
        /// </summary>
        public static void RunWhile(Func<bool> whileCondition, Action<object> task)
        {
            do
            {
                task.Invoke(null);
                Util.DoEvents();
            }
            while (whileCondition.Invoke());
        }

        #endregion

        #region Interaction Helper

        /// <summary>
        /// Builds an InteractionInputBox, sets whether it takes password input, and raises it
        /// through notification as a dialog request with the given modality. The same object is
        /// returned, so the caller reads its state after Raise returns.
        /// </summary>
        static public InteractionInputBox ShowInputBox(GenericInteractionRequestObj notification, string prompt, string defaultResponse = "", string caption = "", bool PasswordInput = false, ModalityType modality = ModalityType.Global)
        {
            var confirmation = new InteractionInputBox(caption, prompt, defaultResponse, modality);
            confirmation.IsPasswordInput = PasswordInput;

            notification.Raise(new GenericInteractionRequestEventArgs(confirmation, modality, "", InteractionRequestType.Dialog));

            return confirmation;
        }

        /// <summary>
        /// Raises an InteractionMsgBox the same way and returns its ResultButton, read immediately
        /// after Raise returns.
        /// </summary>
        static public InteractionMsgboxButton ShowMsgBox(GenericInteractionRequestObj notification, string messageBoxText, string caption = "", InteractionMsgboxButton buttons = InteractionMsgboxButton.OK, MessageBoxImage icon = MessageBoxImage.Information, InteractionMsgboxButton defaultResult = InteractionMsgboxButton.OK, ModalityType modality = ModalityType.Global)
        {
            var confirmation = new InteractionMsgBox(caption, messageBoxText, buttons, icon, defaultResult, modality);

            notification.Raise(new GenericInteractionRequestEventArgs(confirmation, modality, "", InteractionRequestType.Dialog));

            return confirmation.ResultButton;
        }

        #endregion

        /// <summary>
        /// Formats a date-time as a #-delimited literal in month/day/year order with a 24-hour
        /// time, the date form that Access SQL reads. d2 pads to two digits, so month 3, day 5 at
        /// 14:07:09 becomes #03/05/yyyy 14:07:09#. The year is written in full because d2 sets only
        /// a minimum width, and fractions of a second are dropped.
        /// </summary>
        public static string DateTimeSQL(DateTime dt)
        {
            try
            {
                int d = dt.Day;
                int m = dt.Month;
                int a = dt.Year;
                int h = dt.Hour;
                int mi = dt.Minute;
                int s = dt.Second;

                return "#" + String.Format("{0:d2}/{1:d2}/{2:d2} {3:d2}:{4:d2}:{5:d2}", m, d, a, h, mi, s) + "#";
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Decodes a WMA file through WmaStream into a temporary wave file written by
        /// WaveWriterYeti in the stream's own format, then returns that file's bytes. Once its path
        /// has been obtained, the temp file is deleted in the finally block whether or not decoding
        /// succeeded. Errors are not wrapped.
        /// </summary>
        public static byte[] GetWMAFileBytes(string filename)
        {
            string tempFile = "";
            try
            {
                using (WmaStream ws = new WmaStream(filename))
                {
                    byte[] buff = new byte[ws.SampleSize * 2];
                    tempFile = Path.GetTempFileName();
                    AudioWriter awr = new WaveWriterYeti(new System.IO.FileStream(tempFile, System.IO.FileMode.Create), ws.Format);

                    int count;
                    try
                    {
                        while ((count = ws.Read(buff, 0, buff.Length)) > 0)
                        {
                            awr.Write(buff, 0, count);
                        }
                    }
                    finally
                    {
                        // The writer is closed here, before GetFileBytes reads the temp file back
                        // below.
                        awr.Close();
                    }
                }
                return ValdeRix.Util.GetFileBytes(tempFile);
            }
            finally
            {
                if (tempFile.Length > 0)
                    File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Never returns normally, because every path throws. A LocalHandledException, or an
        /// exception whose message already starts with "MyError: ", is rethrown as is, so nested
        /// helpers wrap an error only once. Anything else becomes a new Exception with "MyError: ",
        /// the original message, a new line, "em:", another new line and DeclaringType.Method, plus
        /// " linha: n" when the first frame of ex has a line number.
        /// </summary>
        public static void ThrowProcError(Exception ex, MethodBase mn)
        {
            if (ex is LocalHandledException)
                throw ex;

            int line = 0;
            string msg = ex.Message;

            // The length test runs before Substring so that a message shorter than the prefix
            // cannot throw there. A message that is exactly "MyError: " fails the test and is
            // wrapped again.
            if (msg.Length > "MyError: ".Length && (msg.Substring(0, "MyError: ".Length) == "MyError: "))   //se já for Excepção do Wm3 não faz humbug
                throw ex;

            try
            {
                // Frame 0 of the exception's trace is where the exception was thrown. Without
                // debug symbols the line is 0 and the " linha" part is left out, and any failure
                // reading the trace is ignored.
                line = new StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
            }
            catch { }

            throw new Exception("MyError: " + ex.Message + Environment.NewLine + "em: " + Environment.NewLine + mn.DeclaringType.Name + "." + mn.Name + (line > 0 ? " linha: " + line : ""));
        }

        /// <summary>
        /// Overload used by the argument checks, where the caller passes its own line from new
        /// StackFrame(0, true). Unlike the other overload it does not test for
        /// LocalHandledException, so such an exception passed here gets wrapped.
        /// </summary>
        public static void ThrowProcError(int line, Exception ex, MethodBase mn)
        {
            string msg = ex.Message;

            if (msg.Length > "MyError: ".Length && (msg.Substring(0, "MyError: ".Length) == "MyError: "))   //se já for Excepção do Wm3 não faz humbug
                throw ex;

            throw new Exception("MyError: " + ex.Message + Environment.NewLine + "em: " + Environment.NewLine + mn.DeclaringType.Name + "." + mn.Name + (line > 0 ? " linha: " + line : ""));
        }

        /// <summary>
        /// Shows an error in a message box instead of throwing. A LocalHandledException shows its
        /// bare message. A message already wrapped by ThrowProcError has every "MyError: " removed
        /// and keeps its location text. Any other message gets "em: Type.Method", plus the line of
        /// the first stack frame when that is known.
        /// </summary>
        public static void ShowEventHandlerError(Exception ex, MethodBase mn)
        {
            if (ex is LocalHandledException)
            {
                Util.MessageBox(ex.Message);
                return;
            }

            string msg = ex.Message;

            if (msg.Length > "MyError: ".Length && (ex.Message.Substring(0, "MyError: ".Length) == "MyError: "))   //se já for Excepção do Wm3 não faz humbug
            {
                msg = msg.Replace("MyError: ", "");
            }
            else
            {
                StackTrace stack = new StackTrace(ex, true);
                if (stack.FrameCount > 0)
                {
                    var fr = stack.GetFrame(0);
                    int line = fr.GetFileLineNumber();
                    msg = ex.Message + Environment.NewLine + "em: " + mn.DeclaringType.Name + "." + mn.Name + (line > 0 ? " linha: " + line : "");
                }
                else
                {
                    msg = ex.Message + Environment.NewLine + "em: " + mn.DeclaringType.Name + "." + mn.Name;
                }
            }
            Util.MessageBox(msg);
        }

        /// <summary>
        /// Reads an embedded resource of the assembly that contains Util as text; resourceName must
        /// be the full manifest name. A name that matches nothing gives a null stream, which the
        /// StreamReader constructor rejects, and ThrowProcError wraps that exception. A value is
        /// therefore returned only on success.
        /// </summary>
        public static string LoadTextResource(string resourceName)
        {
            string resource = null;
            try
            {
                using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    using (StreamReader reader = new StreamReader(str))
                    {
                        resource = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
            return resource;
        }

        /// <summary>
        /// Compacts a password-protected Access database with DAO into a temporary file, opens and
        /// closes the compacted copy with the same password, forces a flush, and then replaces the
        /// original with it. Failures are wrapped by ThrowProcError, and a failure before the
        /// original is deleted leaves the original file in place.
        /// </summary>
        public static void CompactAccessDatabase(string filename, string psw)
        {
            dao.Database db = null;
            bool dbOpened = true;
            try
            {
                string tempFile = Path.GetTempFileName();
                // GetTempFileName creates the file, so it is deleted at once: CompactDatabase
                // writes a new database to the destination path and needs that path to be free.
                File.Delete(tempFile);

                dao._DBEngine dbEngine = (dao._DBEngine)new dao.DBEngine();
                // The password is passed in the last argument, the one that describes the source
                // database.
                dbEngine.CompactDatabase(filename, tempFile, ";LANGID=0x0409;CP=1252;COUNTRY=0", 0, ";LANGID=0x0409;CP=1252;COUNTRY=0;PWD=" + psw);
                db = dbEngine.OpenDatabase(tempFile, -1, 0, @"MS Access;PWD=" + psw);
                // dbOpened is false only while db is open and not yet closed by this code, so the
                // finally block closes db again only if this Close threw.
                dbOpened = false;
                db.Close();
                dbOpened = true;

                dbEngine.BeginTrans();
                // An empty transaction committed with dbForceOSFlush makes DAO flush its writes to
                // disk before the files are swapped.
                dbEngine.CommitTrans((int)dao.CommitTransOptionsEnum.dbForceOSFlush);

                // The original is deleted before the move because File.Move fails when the
                // destination exists. Between these two calls the database exists only under the
                // temp path.
                File.Delete(filename);
                File.Move(tempFile, filename);
                File.Delete(tempFile);
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (db != null && !dbOpened)
                    db.Close();
                db = null;
            }
        }

        /// <summary>
        /// Measures candidate as it would render in the TextBlock's font family, style, weight,
        /// stretch and size, left to right in the current UI culture, and returns its width and
        /// height in device-independent units. Other TextBlock settings, such as wrapping or
        /// padding, are not applied.
        /// </summary>
        public static Size MeasureString(string candidate, TextBlock tb)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch),
                tb.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Returns a new Guid as 32 hex digits, with the hyphens removed.
        /// </summary>
        public static string NewGuid()
        {
            return System.Guid.NewGuid().ToString().Replace("-", "");
        }
    }
}
