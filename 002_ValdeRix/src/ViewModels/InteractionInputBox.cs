using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ValdeRix.Commands;
using ValdeRix.Interactions;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// View model of an input box: a caption, a prompt, an icon, result buttons and the
    /// text response typed by the user.
    /// </summary>
    public class InteractionInputBox : ViewModelBase
    {
        System.Windows.Input.ICommand resultCommand;
        /// <summary>
        /// Until a button is pressed, Result reads as No.
        /// </summary>
        InteractionMsgboxButton result = InteractionMsgboxButton.No;
        InteractionMsgboxButton buttons;
        string prompt;
        bool m_IsPasswordInput;
        string response;
        string defaultResponse;
        System.Windows.MessageBoxImage icon;
        string caption;

        /// <summary>
        /// The view model acts as its own model. Only the public constructor, which sets up the
        /// command, is meant to be used.
        /// </summary>
        private InteractionInputBox(){
            this.Model = this;
        }

        public InteractionInputBox(string _caption, string _prompt, string _defaultResponse, ModalityType _modality) : this()
        {
            this.Caption = _caption;
            this.Prompt = _prompt;
            this.DefaultResponse = _defaultResponse;
            // The response starts equal to the default, so OK without typing returns the default
            // text.
            this.Response = _defaultResponse;
            this.Modality = _modality;

            this.Icon = System.Windows.MessageBoxImage.Question;
            // OK and Cancel are combined as flags, and both buttons are shown.
            this.Buttons = InteractionMsgboxButton.OK | InteractionMsgboxButton.Cancel;
            this.resultCommand = new RelayCommand<InteractionMsgboxButton?>(this.ExecuteResultCommand, this.CanExecuteResultCommand);
        }

        /// <summary>
        /// The button that closed the input box.
        /// </summary>
        /// <value>The result.</value>
        public virtual InteractionMsgboxButton Result
        {
            get { return result; }
            set
            {
                result = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// The command invoked when one of the result buttons is pressed.
        /// </summary>
        /// <value>The result command.</value>
        public virtual System.Windows.Input.ICommand ResultCommand
        {
            get { return resultCommand; }
            set
            {
                resultCommand = value;
                OnPropertyChanged("ResultCommand");
            }
        }

        /// <summary>
        /// This defines the buttons that will be populated in the message.
        /// </summary>
        /// <value>The buttons.</value>
        /// <remarks>This property is a bitwise field, so multiple values can be combined to define
        /// multiple buttons for the input box.</remarks>
        public virtual InteractionMsgboxButton Buttons
        {
            get { return buttons; }
            set
            {
                buttons = value;
                OnPropertyChanged("Buttons");
            }
        }

        /// <summary>
        /// This is the message text within the body of the message
        /// </summary>
        /// <value>The body.</value>
        public string Prompt
        {
            get { return prompt; }
            set
            {
                prompt = value;
                OnPropertyChanged("Prompt");
            }
        }

        public bool IsPasswordInput
        {
            get { return this.m_IsPasswordInput; }
            set
            {
                if (this.m_IsPasswordInput != value)
                {
                    this.m_IsPasswordInput = value;
                    OnPropertyChanged("IsPasswordInput");
                }
            }
        }

        public string Response
        {
            get { return response; }
            set
            {
                response = value;
                OnPropertyChanged("Response");
            }
        }

        public string DefaultResponse
        {
            get { return defaultResponse; }
            set
            {
                defaultResponse = value;
                OnPropertyChanged("DefaultResponse");
            }         
        }

        /// <summary>
        /// This defines the icon that will appear in the message
        /// </summary>
        /// <value>The icon.</value>
        public virtual System.Windows.MessageBoxImage Icon
        {
            get { return icon; }
            set {
                icon = value;
                OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// For MVVM frameworks which don't have a proper Value Converter support, provide helper images
        /// </summary>
        public ImageSource IconImage
        {
            // A new converter is created on every read. The icon image follows Icon only when a
            // binding reads this again, because setting Icon does not announce IconImage.
            get
            {
                SystemIconConverter converter = new SystemIconConverter();
                return (ImageSource)converter.Convert(null, typeof(System.Windows.MessageBoxImage), this.Icon, null);
            }
        }

        /// <summary>
        /// This data for the caption of the message box window
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            get { return caption; }
            set {
                caption = value;
                OnPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// This method is called when a result button is pressed.  The result is set to the button that was
        /// pressed.  Overridable.
        /// </summary>
        /// <param name="arg">The arg.</param>
        protected virtual void ExecuteResultCommand(InteractionMsgboxButton? arg)
        {
            // arg must hold a value: the button parameter is required, and a null one throws here
            // before the dialog is closed.
            this.Result = arg.Value;
            GenericInteractionRequestEventArgs e = new GenericInteractionRequestEventArgs(this, this.Modality, "", InteractionRequestType.Dialog);
            // Closing is requested through the notification after Result is set, so listeners can
            // already read the chosen button.
            this.CloseNotification.Raise(e);
        }

        protected virtual bool CanExecuteResultCommand(InteractionMsgboxButton? arg)
        {
            return true;
        }

        private void ExecuteCloseCommand(object arg)
        {
            CloseNotification.Raise(new GenericInteractionRequestEventArgs(arg, ModalityType.None, "", InteractionRequestType.Dialog));
        }
    }
}
