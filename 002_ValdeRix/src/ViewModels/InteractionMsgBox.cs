/*
 * View model for a message-box style dialog. It holds the caption, text, icon and a set of
 * buttons, and exposes one HasXxxButton flag per button for the view. All buttons share a single
 * ResultCommand, which is passed the chosen button as its parameter. Running it stores that choice
 * in ResultButton and raises CloseNotification with this instance, so a listener can close the
 * dialog and then read ResultButton. Until a button is pressed, ResultButton holds the default
 * result passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ValdeRix.Commands;
using ValdeRix.ViewModels;
using ValdeRix.Interactions;
using System.Windows.Interop;



namespace ValdeRix.ViewModels
{
    public class InteractionMsgBox : ViewModelBase
    {
        private ICommand resultCommand;
        private MessageBoxImage icon;
        private string caption;
        private string messageBoxText;
        private InteractionMsgboxButton buttons;
        /// <summary>
        /// Starts as No, but the public constructor always replaces it with the caller's default
        /// result.
        /// </summary>
        private InteractionMsgboxButton resultButton = InteractionMsgboxButton.No;

        /// <summary>
        /// Sets Model to this instance and creates the command. It is chained first from the public
        /// constructor, so the command exists before any property is assigned.
        /// </summary>
        private InteractionMsgBox()
        {
            Model = this;
            resultCommand = new RelayCommand<InteractionMsgboxButton?>(ExecuteResultCommand, CanExecuteResultCommand);
        }

        public InteractionMsgBox(string _caption, string _messageBoxText, InteractionMsgboxButton _buttons, MessageBoxImage _icon, InteractionMsgboxButton _defaultResult, ModalityType _modality)
            : this()
        {
            MessageBoxText = _messageBoxText;
            Caption = _caption;
            Buttons = _buttons;
            Icon = _icon;
            // The default result is what ResultButton reports if the dialog closes without
            // ResultCommand running.
            ResultButton = _defaultResult;
            Modality = _modality;
        }

        public virtual ICommand ResultCommand
        {
            get { return resultCommand; }
            set { resultCommand = value; OnPropertyChanged("ResultCommand"); }
        }

        public virtual InteractionMsgboxButton ResultButton
        {
            get { return resultButton; }
            set { resultButton = value; OnPropertyChanged("ResultButton"); }
        }


        public virtual MessageBoxImage Icon
        {
            get { return icon; }
            set { icon = value; OnPropertyChanged("Icon"); }
        }

        /// <summary>
        /// A new SystemIconConverter is built on every read. It is passed null as the value and
        /// Icon as the converter parameter, and its result is cast to ImageSource.
        /// </summary>
        public ImageSource IconImage
        {
            get
            {
                SystemIconConverter converter = new SystemIconConverter();
                return (ImageSource)converter.Convert(null, typeof(MessageBoxImage), Icon, null);
            }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; OnPropertyChanged("Caption"); }
        }

        public virtual string MessageBoxText
        {
            get { return messageBoxText; }
            set { messageBoxText = value; OnPropertyChanged("MessageBoxText"); }
        }

        public virtual InteractionMsgboxButton Buttons
        {
            get { return buttons; }
            set { buttons = value; OnPropertyChanged("Buttons"); }
        }

        /// <summary>
        /// Each HasXxxButton test is true only when every bit of that button's value is set in
        /// buttons. A combined Buttons value therefore turns on several of these flags at once.
        /// </summary>
        public bool HasOkButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.OK) == InteractionMsgboxButton.OK);
            }
        }

        public bool HasCancelButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.Cancel) == InteractionMsgboxButton.Cancel);
            }
        }

        public bool HasAbortButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.Abort) == InteractionMsgboxButton.Abort);
            }
        }

        public bool HasRetryButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.Retry) == InteractionMsgboxButton.Retry);
            }
        }

        public bool HasIgnoreButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.Ignore) == InteractionMsgboxButton.Ignore);
            }
        }

        public bool HasYesButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.Yes) == InteractionMsgboxButton.Yes);
            }
        }

        public bool HasNoButton
        {
            get
            {
                return ((buttons & InteractionMsgboxButton.No) == InteractionMsgboxButton.No);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if the command parameter is null, because arg.Value is
        /// read without a check. ResultButton is set before CloseNotification is raised, so the
        /// listener can read the choice.
        /// </summary>
        private void ExecuteResultCommand(InteractionMsgboxButton? arg)
        {
            ResultButton = arg.Value;
            GenericInteractionRequestEventArgs args = new GenericInteractionRequestEventArgs(this, Modality, "", InteractionRequestType.Dialog);
            CloseNotification.Raise(args);
        }

        /// <summary>
        /// Always true, so the buttons are never disabled by the command.
        /// </summary>
        private bool CanExecuteResultCommand(InteractionMsgboxButton? arg)
        {
            return true;
        }
        private void ExecuteCloseCommand(object arg)
        {
            CloseNotification.Raise(new GenericInteractionRequestEventArgs(arg, ModalityType.None, "", InteractionRequestType.Dialog));
        }
    }
}
