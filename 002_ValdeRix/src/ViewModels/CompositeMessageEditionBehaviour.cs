/*
 * Gives the controls of a composite message editor their behaviour through an attached boolean
 * property. Setting the property to true on a control subscribes the static handler that matches
 * the control's Name, and setting it to false removes that handler; controls with other names are
 * ignored. Every handler finds the CompositeMessage through the sender's DataContext. The load and
 * image handlers read files into its byte properties, the menu handler sets the association icon,
 * and the focus handlers pass focus to a named TextBox in the template. The button handlers
 * forward to commands on the message's Parent.
 */
namespace ValdeRix.ViewModels
{
    using System;
    using Microsoft.Win32;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using WaveLib;

    public class CompositeMessageEditionBehaviour
    {
        /// <summary>
        /// Attached boolean with default false. Its change callback does the subscribing, and WPF
        /// calls it only when the value actually changes, so setting true twice does not subscribe
        /// twice.
        /// </summary>
        public static readonly DependencyProperty CompositeMessageBehaviourProperty =
        DependencyProperty.RegisterAttached(
        "CompositeMessageBehaviour",
        typeof(bool),
        typeof(CompositeMessageEditionBehaviour),
        new UIPropertyMetadata(false, OnCompositeMessageBehaviourPropertyChanged));

        public CompositeMessageEditionBehaviour() 
        {
        }

        public static bool GetCompositeMessageBehaviour(Control item)
        {
            return (bool)item.GetValue(CompositeMessageBehaviourProperty);
        }

        public static void SetCompositeMessageBehaviour(Control item, bool value)
        {
            item.SetValue(CompositeMessageBehaviourProperty, value);
        }

        private static void OnCompositeMessageBehaviourPropertyChanged(
        DependencyObject depObj,
        DependencyPropertyChangedEventArgs e)
        {
            // The wiring is queued on the current thread's dispatcher instead of running inside
            // the callback, so it happens after the property change completes; the object argument
            // passed to the action is unused.
            Dispatcher.CurrentDispatcher.BeginInvoke(
               new Action<object>(
                   o =>
                   {
                       CompositeMessageEditionBehaviour.OnCompositeMessageBehaviourPropertyChanged2(
                       depObj,
                       e
                   );
                   }),
               new object[] { null });
       }
        
        private static void OnCompositeMessageBehaviourPropertyChanged2(
        DependencyObject depObj,
        DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not Controls, and values that are not booleans, are ignored.
            Control c = depObj as Control;
            if (c == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)(e.NewValue))
            {
                // The control's Name selects the handler; the Button and MenuItem casts throw
                // InvalidCastException if a control with one of those names is of another type.
                switch (c.Name)
                {
                    case "btnLoadSound":
                        ((Button)c).Click += btnLoadSound_Click;
                        break;
                    case "btnDelSound":
                        ((Button)c).Click += btnDelSound_Click;
                        break;
                    case "btnSave":
                        ((Button)c).Click += btnSave_Click;
                        break;
                    case "btnCancel":
                        ((Button)c).Click += btnCancel_Click;
                        break;
                    case "btnTest":
                        ((Button)c).Click += btnTest_Click;
                        break;
                    case "btnClear":
                        ((Button)c).Click += btnClear_Click;
                        break;
                    case "txtAdornerMsg1":
                        c.GotKeyboardFocus += txtAdornerMsg1_GotKeyboardFocus;
                        break;
                    case "txtAdornerMsg2":
                        c.GotKeyboardFocus += txtAdornerMsg2_GotKeyboardFocus;
                        break;
                    case "txtAdornerSnd":
                        c.GotKeyboardFocus += txtAdornerSnd_GotKeyboardFocus;
                        break;
                    case "lblImage1":
                        c.MouseDoubleClick += lblImage1_MouseDoubleClick;
                        break;
                    case "lblImage2":
                        c.MouseDoubleClick += lblImage2_MouseDoubleClick;
                        break;
                    case "MenuIcon":
                        ((MenuItem)c).Click += MenuIcon_Click;
                        break;
                }
            }
            else
            {
                // Mirror of the subscribing switch: each name removes exactly the handler that the
                // true branch attached.
                switch (c.Name)
                {
                    case "btnLoadSound":
                        ((Button)c).Click -= btnLoadSound_Click;
                        break;
                    case "btnDelSound":
                        ((Button)c).Click -= btnDelSound_Click;
                        break;
                    case "btnSave":
                        ((Button)c).Click -= btnSave_Click;
                        break;
                    case "btnCancel":
                        ((Button)c).Click -= btnCancel_Click;
                        break;
                    case "btnTest":
                        ((Button)c).Click -= btnTest_Click;
                        break;
                    case "btnClear":
                        ((Button)c).Click -= btnClear_Click;
                        break;
                    case "txtAdornerMsg1":
                        c.GotKeyboardFocus -= txtAdornerMsg1_GotKeyboardFocus;
                        break;
                    case "txtAdornerMsg2":
                        c.GotKeyboardFocus -= txtAdornerMsg2_GotKeyboardFocus;
                        break;
                    case "txtAdornerSnd":
                        c.GotKeyboardFocus -= txtAdornerSnd_GotKeyboardFocus;
                        break;
                    case "lblImage1":
                        c.MouseDoubleClick -= lblImage1_MouseDoubleClick;
                        break;
                    case "lblImage2":
                        c.MouseDoubleClick -= lblImage2_MouseDoubleClick;
                        break;
                    case "MenuIcon":
                        ((MenuItem)c).Click -= MenuIcon_Click;
                        break;
                }
            }
        }

        /// <summary>
        /// Loads a sound file into the message. Wave and wma files become bytes that must parse as
        /// PCM or IEEE float wave data; mp3 bytes are kept unchanged and also written to a temp
        /// file. Any exception inside the try is reported through Util.ShowEventHandlerError.
        /// </summary>
        private static void btnLoadSound_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".mp3";
            dlg.Filter = "Arquivos de som (.wav;.wave;.wma;.mp3)|*.wav;*.wave;*.wma;*.mp3";

            Nullable<bool> result = dlg.ShowDialog();
            
            // Cancelling or closing the dialog yields false or null, and nothing changes.
            if (result != true)
                return; 
            
            Nullable<bool> showDialog = result;
            if (!(showDialog.GetValueOrDefault() == true && showDialog.HasValue))
            {
                return;
            }
            try
            {
                byte[] bytes = null;
                string filename = dlg.FileName;

                FileInfo fInfo = new FileInfo(filename);
                // Example: a file of 3,145,729 bytes is refused with a message box, while one of
                // exactly 3,145,728 bytes is accepted.
                if (fInfo.Length > 3145728/*3 * 1024 * 1024*/)
                {
                    Util.MessageBox(
                    "O tamanho máximo de arquivos de som é 3 Mb." + Environment.NewLine +
                    "Você deve combinar sugestões curtas nas suas programações.",
                    "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.Cancel, MessageBoxOptions.None);
                    return;
                }
                // The button's DataContext is the message being edited.
                CompositeMessage msg = ((sender as Control).DataContext as CompositeMessage);

                if (!filename.ToLower().EndsWith(".mp3"))
                {
                    if (filename.ToLower().EndsWith(".wma"))
                    {
                        // wma data is converted by Util.GetWMAFileBytes and then faces the same
                        // wave check as a .wav file.
                        bytes = Util.GetWMAFileBytes(filename);
                    }
                    else if (filename.ToLower().EndsWith(".wav") || filename.ToLower().EndsWith(".wave"))
                    {
                        using (FileStream fs = File.OpenRead(filename))
                        {
                            bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, (int)fs.Length);
                        }
                    }
                    //Testa se é processável
                    WaveStream audioStream;
                    WaveFormat format;
                    // Trial parse. If the bytes are not usable wave data the exception skips the
                    // final assignment, so SoundBytes keeps its old clip. An extension that is
                    // neither wma nor wav leaves bytes null, and the MemoryStream constructor
                    // throws, which the catch reports.
                    audioStream = new WaveStream(new System.IO.MemoryStream(bytes));
                    if (audioStream.Length == 0)
                    {
                        throw new LocalHandledException("Arquivo inválido.");
                    }
                    format = audioStream.Format;

                    if (format.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_PCM && format.wFormatTag != (ushort)WaveFormatFriendly.WAVE_FORMAT_IEEE_FLOAT)
                    {
                        throw new LocalHandledException("Apenas arquivos de som convertíveis para Wave do tipo PCM são aceitos.");
                    }
                    // Set only after both checks pass.
                    msg.SoundIsMp3 = false;
                }
                else //MP3 file
                {
                    // Setting this flag also turns PlaySoundReversed off through the SoundIsMp3
                    // setter.
                    msg.SoundIsMp3 = true;
                    using (FileStream fs = File.OpenRead(filename))
                    {
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, (int)fs.Length);
                    }
                    // The mp3 content is written to a temp file, and its path is stored on the
                    // message.
                    msg.TempSoundFilename = Util.SaveDataInTempFile(bytes, "mp3");
                }

                // Assigning the new clip discards the cached reversed bytes in CompositeMessage.
                msg.SoundBytes = bytes;
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Clearing SoundBytes also discards the reversed cache, and SoundFileName then reads as an
        /// empty string.
        /// </summary>
        private static void btnDelSound_Click(object sender, RoutedEventArgs e)
        {
            ((CompositeMessage)(sender as Control).DataContext).SoundBytes = null;
        }
        private static void MenuIcon_Click(object sender, RoutedEventArgs e)
        {
            AssociationIcon icon = AssociationIcon.None;
            // OriginalSource is the menu item actually clicked, which may be a child of MenuIcon.
            // Its Tag must hold an AssociationIcon, and a failed cast is reported instead of
            // thrown. The message comes from the sender, the control the handler is attached to.
            object tag = ((MenuItem)e.OriginalSource).Tag;
            try
            {
                icon = (AssociationIcon)tag;
                ((CompositeMessage)(sender as Control).DataContext).AssociationIcon = icon;
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
            }

        }
        private static void txtAdornerMsg1_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus is passed on to the TextBox named txtMsg1 found under the sender's
            // TemplatedParent.
            TextBox txt = Util.FindChild<TextBox>((sender as TextBox).TemplatedParent, "txtMsg1");
            txt.Focus();
        }
        private static void txtAdornerMsg2_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same redirection, to the TextBox named txtMsg2.
            TextBox txt = Util.FindChild<TextBox>((sender as TextBox).TemplatedParent, "txtMsg2");
            txt.Focus();
        }
        private static void txtAdornerSnd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same redirection, to the TextBox named txtSound.
            TextBox txt = Util.FindChild<TextBox>((sender as TextBox).TemplatedParent, "txtSound");
            txt.Focus();
        }
        private static void lblImage1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click picks an image file whose bytes replace Image1Bytes, which also drops
            // the assigned Image1 so the view decodes the new picture. Cancelling leaves the image
            // unchanged.
            OpenFileDialog dlg = new OpenFileDialog();

            // CheckFileExists makes the dialog refuse names that do not exist; FilterIndex counts
            // from 1, so the image filter is preselected.
            dlg.CheckFileExists = true;
            dlg.Filter =
                "Arquivos de imagem(*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF)|*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF"
                + "|Todos os arquivos (*.*)|*.*";
            dlg.FilterIndex = 1;

            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results 
            if (result == true)
            {
                // Open document 
                string filename = dlg.FileName;

                ((CompositeMessage)(sender as Control).DataContext).Image1Bytes =
                    Util.GetFileBytes(filename);
            }
        }
        private static void lblImage2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same flow as the first image, filling Image2Bytes.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;

            dlg.Filter =
                "Arquivos de imagem(*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF)|*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF"
                + "|Todos os arquivos (*.*)|*.*";
            dlg.FilterIndex = 1;


            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                // Open document 
                string filename = dlg.FileName;

                ((CompositeMessage)(sender as Control).DataContext).Image2Bytes =
                    Util.GetFileBytes(filename);
            }
        }
        private static void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Save, Clear, Cancel and Test all delegate to commands on the message's Parent,
            // passing the message itself as the command parameter.
            Control msgControl = (sender as Control);
            ((CompositeMessage)msgControl.DataContext).Parent.CommandSaveMessage.Execute(msgControl.DataContext);
        }
        private static void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to CommandClearMessageData on the Parent.
            Control msgControl = (sender as Control);
            ((CompositeMessage)msgControl.DataContext).Parent.CommandClearMessageData.Execute(msgControl.DataContext);
        }
        private static void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to CommandCancelMessageEdition on the Parent.
            Control msgControl = (sender as Control);
            ((CompositeMessage)msgControl.DataContext).Parent.CommandCancelMessageEdition.Execute(msgControl.DataContext);
        }
        private static void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to CommandTestMessage on the Parent.
            Control msgControl = (sender as Control);
            ((CompositeMessage)msgControl.DataContext).Parent.CommandTestMessage.Execute(msgControl.DataContext);
        }
    }
}
