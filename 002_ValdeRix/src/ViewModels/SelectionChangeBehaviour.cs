/*
 * Lets XAML bind an ICommand to a Selector so that each SelectionChanged event runs the command
 * with the selector's current SelectedItem as its argument. Setting the attached property
 * subscribes one shared static handler, and that handler reads the command back from the property
 * each time the event fires. Because of that, binding a different command later needs no new
 * subscription.
 */
namespace ValdeRix.ViewModels {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class SelectionChangeBehaviour {
        #region Fields
        /// <summary>
        /// Attached property to run a command when the selection changes
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty =
            DependencyProperty.RegisterAttached("SelectionChanged", typeof(ICommand), typeof(SelectionChangeBehaviour),
            new UIPropertyMetadata(OnChangedSelectionChangedProperty));
        #endregion

        #region Methods
        static ICommand GetSelectionChanged(ItemsControl obj) {
            return (ICommand)obj.GetValue(SelectionChangedProperty);
        }

        public static void SetSelectionChanged(ItemsControl obj, ICommand value) {
            obj.SetValue(SelectionChangedProperty, value);
        }

        static void OnChangedSelectionChangedProperty(DependencyObject depObj,
            DependencyPropertyChangedEventArgs e) {
            // A null or non-command value returns here before any subscription is changed; with no
            // command stored, the handler finds nothing to run.
            if (!(e.NewValue is ICommand)) return;

            var _sel = depObj as System.Windows.Controls.Primitives.Selector;

            if (_sel == null) return;
            if (e.NewValue != null) {
                // Removed first so a rebound or re-set command leaves a single subscription.
                _sel.SelectionChanged -= SelectionChangedEventHandler;
                _sel.SelectionChanged += SelectionChangedEventHandler;
            }
            else {
                _sel.SelectionChanged -= SelectionChangedEventHandler;
            }
        }

        public static void SelectionChangedEventHandler(Object sender, SelectionChangedEventArgs e) {
            var _sel = sender as System.Windows.Controls.Primitives.Selector;
            if (_sel != null) {
                // CanExecute is not checked before Execute, and when the selection becomes empty,
                // SelectedItem is null and the command receives null.
                var cmd = _sel.GetValue(SelectionChangedProperty) as ICommand;
                if (cmd != null) {
                    // fire the command
                    cmd.Execute(_sel.SelectedItem);
                }
            }
        }
        #endregion
    }
}
