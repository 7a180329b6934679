/*
 * Runs a login window that checks a typed user id and password against the record returned by
 * UserData.Fetch and, on success, exposes that record through User before closing. Callers read
 * User and Canceled after the window closes: Cancel sets Canceled, a successful OK sets User, and
 * closing any other way leaves both at their defaults. While the window is loaded, it also listens
 * for bubbled WPF validation errors and forwards them to the ViewModelBase in DataContext. The
 * view model keeps each entry keyed by data item and friendly property name.
 */
#region USING DIRECTIVES

using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ValdeRix.ViewModels;

#endregion

namespace ValdeRix.Views
{
    /// <summary>
    /// Interaction logic for LoginVw.xaml
    /// </summary>
    public partial class LoginVw : Window
    {
        #region FIELDS

        /// <summary>
        /// Holds the validation handler registered in Loaded so that Unloaded can pass the same
        /// delegate instance to RemoveHandler.
        /// </summary>
        private RoutedEventHandler _objErrorEventRoutedEventHandler;

        #endregion

        #region PROPERTY DEFINITION

        #region USER : UserData

        /// <summary>
        /// Gets or sets the User property. 
        /// </summary>
        public UserData User { get; set; }

        #endregion USER : UserData
        #region CANCELED : bool
        /// <summary>
        /// Gets or sets the Canceled property. 
        /// </summary>
        public bool Canceled { get; set; }
        #endregion CANCELED : bool
        #endregion PROPERTY DEFINITION

        #region CONSTRUCTOR

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginVw"/> class.
        /// </summary>
        public LoginVw()
        {
            this.InitializeComponent();
            this.Unloaded += new RoutedEventHandler(ControlBase_Unloaded);
            this.Loaded += new RoutedEventHandler(ControlBase_Loaded);
        }
        #endregion

        #region UPDATE SOURCE EXCEPTION -
        private void ExceptionValidationErrorHandler(object sender, RoutedEventArgs e)
        {
            // The cast relies on this handler being registered only for Validation.ErrorEvent,
            // whose arguments are ValidationErrorEventArgs.
            ValidationErrorEventArgs objValidationError = (ValidationErrorEventArgs)e;

            ViewModelBase objViewModelEntity = this.DataContext as ViewModelBase;
            // Without a view model there is nowhere to record the error.
            if (objViewModelEntity == null)
            {
                return;
            }

            BindingExpression objBindingExpression = (BindingExpression)objValidationError.Error.BindingInError;
            // The data item's ToString and the binding path together identify the entry. The path
            // is then replaced by the view model's friendly name, and that name is the key used
            // for both adding and removing.
            string strEntityIndentify = objBindingExpression.DataItem.ToString();
            string strNickName = objBindingExpression.ParentBinding.Path.Path;

            strNickName = objViewModelEntity.GetPropertyFriendlyName(strNickName);

            StringBuilder objErrorMessage = new StringBuilder(1024);


            if ((objValidationError.Error.RuleInError is ExceptionValidationRule))
            {
                if (objViewModelEntity != null)
                {
                    // Reads every current error on the source element, not just the one in this
                    // event. The message therefore combines all exception-rule errors on that
                    // control, one line each, each prefixed with the friendly name.
                    foreach (ValidationError objError in
                        Validation.GetErrors(objValidationError.OriginalSource as
                        DependencyObject))
                    {
                        if ((objError.RuleInError is ExceptionValidationRule))
                        {
                            objErrorMessage.AppendFormat("{0} tem erro ", strNickName);

                            // Uses the inner exception's message when one exists and falls back to
                            // ErrorContent otherwise.
                            if ((objError.Exception == null || objError.Exception.InnerException == null))
                            {
                                objErrorMessage.AppendLine(objError.ErrorContent.ToString());
                            }
                            else
                            {
                                objErrorMessage.AppendLine(objError.Exception.InnerException.Message);
                            }
                        }
                    }

                    // Added stores a new entry and Removed deletes by the same data-item and name
                    // pair, so both keys must be built the same way for a removal to match.
                    if (objValidationError.Action == ValidationErrorEventAction.Added)
                    {
                        objViewModelEntity.AddUIValidationError(new UIValidationError(strEntityIndentify, strNickName, objErrorMessage.ToString()));


                    }
                    else if (objValidationError.Action == ValidationErrorEventAction.Removed)
                    {
                        objViewModelEntity.RemoveUIValidationError(strEntityIndentify, strNickName);
                    }
                    else
                    {
                        Util.ThrowProcError(new System.Diagnostics.StackFrame(0, true).GetFileLineNumber(), new ArgumentOutOfRangeException("Action", objValidationError.Action, "Action value was not programmed."), System.Reflection.MethodInfo.GetCurrentMethod());
                    }
                }
            }
            else
            {
                // For any other rule type, an Added event clears the stored entry for this
                // property instead of adding one.
                if (objValidationError.Action == ValidationErrorEventAction.Added)
                {
                    objViewModelEntity.RemoveUIValidationError(strEntityIndentify, strNickName);
                }
            }
        }
        #endregion

        #region CONTROL BASE : EVENT -
        private void ControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            _objErrorEventRoutedEventHandler = new RoutedEventHandler(ExceptionValidationErrorHandler);
            // Passing true for handledEventsToo means errors still arrive here even if an element
            // below already marked the event handled.
            this.AddHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler, true);
        }

        private void ControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters the stored delegate and clears the field; a later Loaded creates and
            // registers a fresh one.
            this.RemoveHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler);
            _objErrorEventRoutedEventHandler = null;
        }

        #endregion

        #region WIDGET : EVENT -

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Canceled lets the caller tell a deliberate cancel from a close after a successful
            // login.
            this.Canceled = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = App.AppTitle + " - Login";
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only id shows a message box and returns focus to the field
            // without looking up any user.
            if (UserId.Text.Trim().Length == 0)
            {
                Util.MessageBox(
                        "Fantando informar a identificação do usuário.",
                        "Lorsavan ValdeRix 4.0",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk,
                        MessageBoxResult.Cancel,
                MessageBoxOptions.None);
                UserId.Focus();
                return;
            }
            if (UserPsw.Text.Trim().Length == 0)
            {
                Util.MessageBox(
                        "Faltando informar a senha do usuário.",
                        "Lorsavan ValdeRix 4.0",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk,
                        MessageBoxResult.Cancel,
                MessageBoxOptions.None);
                UserPsw.Focus();
                return;
            }
            // The id is trimmed for the lookup, but the password below is compared exactly as
            // typed, so leading or trailing spaces in it count.
            UserData tmpUser = UserData.Fetch(UserId.Text.Trim());
            if (tmpUser == null)
            {
                // Only one failure hint shows at a time: an unknown user shows WrongUserInfo, and
                // a wrong password shows WrongPswInfo together with PswReminder.
                WrongUserInfo.Visibility = Visibility.Visible;
                WrongPswInfo.Visibility = Visibility.Collapsed;
                PswReminder.Visibility = Visibility.Collapsed;
                UserId.Focus();
                return;
            }
            if (tmpUser.Password != UserPsw.Text)
            {
                WrongUserInfo.Visibility = Visibility.Collapsed;
                WrongPswInfo.Visibility = Visibility.Visible;
                PswReminder.Visibility = Visibility.Visible;
                UserPsw.Focus();
                return;
            }
            // User stays null unless both checks pass, so a non-null User after closing signals a
            // successful login.
            this.User = tmpUser;
            this.Close();
        }

        #endregion

    }
}
