/*
 * Abstract base for templated controls that pass binding exception errors into the ViewModelBase
 * held in DataContext. Each time a template is applied, it subscribes its Loaded and Unloaded
 * handlers and attaches a Validation.ErrorEvent handler. The stored delegate field records whether
 * that handler is attached: Loaded attaches it when the field is null, and Unloaded removes it and
 * sets the field to null. The handler adds or removes UIValidationError entries keyed by the bound
 * item's ToString() and the property's friendly name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using ValdeRix.ViewModels;

namespace ValdeRix.Views
{
    public abstract class ViewControlBase : Control
    {
        public ViewControlBase() { }
        /// <summary>
        /// The setup runs after base.OnApplyTemplate, once for every template application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MyInitializeThis();
        }
        private void MyInitializeThis()
        {
            // Removed first so a template applied again leaves a single subscription.
            this.Unloaded -= new RoutedEventHandler(ControlBase_Unloaded);
            this.Unloaded += new RoutedEventHandler(ControlBase_Unloaded);
            this.Loaded -= new RoutedEventHandler(ControlBase_Loaded);
            this.Loaded += new RoutedEventHandler(ControlBase_Loaded);
            // Attached here and on Loaded only when the field is null, so a control that loads
            // after applying its template, or applies it again, is not registered twice.
            if (_objErrorEventRoutedEventHandler == null)
            {
                _objErrorEventRoutedEventHandler = new RoutedEventHandler(ExceptionValidationErrorHandler);
                this.AddHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler, true);
            }
        }
        /// <summary>
        /// Collects all exception-rule errors on the source element into one message, one line per
        /// error. It records that message on Added and removes it on Removed. An Added error from
        /// any other rule clears the stored entry for the same owner and property.
        /// </summary>
        private void ExceptionValidationErrorHandler(object sender, RoutedEventArgs e)
        {
            ValidationErrorEventArgs args = (ValidationErrorEventArgs)e;
            ViewModelBase viewModel = this.DataContext as ViewModelBase;
            BindingExpression be = (BindingExpression)args.Error.BindingInError;
            if (be.DataItem == null) { return; }
            // Without a view model there is nowhere to record the error.
            if (viewModel == null) { return; }

            string ownerId = be.DataItem.ToString();
            string propName = be.ParentBinding.Path.Path;
            propName = viewModel.GetPropertyFriendlyName(propName);
            StringBuilder sbMsg = new StringBuilder(1024);

            if (args.Error.RuleInError is ExceptionValidationRule)
            {
                if (viewModel != null)
                {
                    // GetErrors returns every current error on the element, so one
                    // UIValidationError covers all exception-rule errors for this property.
                    foreach (ValidationError err in Validation.GetErrors((DependencyObject)args.OriginalSource))
                    {
                        if (err.RuleInError is ExceptionValidationRule)
                        {
                            sbMsg.AppendFormat("{0} tem erro ", propName);
                            if (err.Exception == null || err.Exception.InnerException == null)
                                sbMsg.AppendLine(err.ErrorContent.ToString());
                            else
                                sbMsg.AppendLine(err.Exception.InnerException.Message);
                        }
                    }
                    // Any action other than Added or Removed is reported through
                    // Util.ThrowProcError, together with the current file line number.
                    switch (args.Action)
                    {
                        case ValidationErrorEventAction.Added:
                            viewModel.AddUIValidationError(new UIValidationError(ownerId, propName, sbMsg.ToString()));
                            break;
                        case ValidationErrorEventAction.Removed:
                            viewModel.RemoveUIValidationError(ownerId, propName);
                            break;
                        default:
                            Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(),
                                new ArgumentOutOfRangeException("Action", args.Action,
                                "Action value was not programmed."), MethodInfo.GetCurrentMethod());
                            break;
                    }
                }
            }
            else
            {
                if (args.Action == ValidationErrorEventAction.Added)
                    viewModel.RemoveUIValidationError(ownerId, propName);
            }
        }
        public bool IsClosed { get; set; }

        /// <summary>
        /// Null means no validation handler is attached; otherwise it is the instance passed to
        /// AddHandler, which is later given to RemoveHandler.
        /// </summary>
        private RoutedEventHandler _objErrorEventRoutedEventHandler;

        /// <summary>
        /// Attaches the handler again after an Unloaded has cleared the field, for example when the
        /// control is loaded a second time.
        /// </summary>
        private void ControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (_objErrorEventRoutedEventHandler == null)
            {
                _objErrorEventRoutedEventHandler = new RoutedEventHandler(ExceptionValidationErrorHandler);
                this.AddHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler, true);
            }
        }
        /// <summary>
        /// Detaches the handler and clears the field, so the next Loaded or template application
        /// can attach it again.
        /// </summary>
        private void ControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_objErrorEventRoutedEventHandler != null)
            {
                this.RemoveHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler);
                _objErrorEventRoutedEventHandler = null;
            }
        }
    }
}
