/*
 * Attached boolean property that copies command and input bindings onto an element from its
 * DataContext, when that DataContext implements ISetCommandbindings. Setting it to true applies
 * the current DataContext at once and subscribes to DataContextChanged, so later contexts are
 * applied as well. Setting it back to false clears the element's bindings and unsubscribes.
 */
using System.Windows;
using System.Windows.Input;

namespace ValdeRix.ViewModels
{
    public class CommandBindingsBehaviour
    {
        /// <summary>
        /// Registered with false as the default, so the change callback first runs when the
        /// property is set to true.
        /// </summary>
        public static System.Windows.DependencyProperty CommandBindingsProperty =
            System.Windows.DependencyProperty.RegisterAttached("CommandBindings", typeof(bool),
            typeof(CommandBindingsBehaviour), new System.Windows.PropertyMetadata(false, OnCommandBindingsChanged));

        public static bool GetCommandBindings(UIElement obj)
        {
            return (bool)obj.GetValue(CommandBindingsProperty);
        }

        public static void SetCommandBindings(UIElement obj, bool value)
        {
            obj.SetValue(CommandBindingsProperty, value);
        }

        static void OnCommandBindingsChanged(System.Windows.DependencyObject depObj,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Non-FrameworkElement targets are ignored, because DataContext and DataContextChanged
            // belong to FrameworkElement.
            if (!(depObj is System.Windows.FrameworkElement))
                return;

            if (!(e.NewValue is bool))
                return;

            System.Windows.FrameworkElement element = depObj as System.Windows.FrameworkElement;

            // On false the handler is detached; it first runs once with default args, whose null
            // NewValue clears the element's bindings.
            if (!((bool)e.NewValue))
            {
                CBOnDataContextChanged(element, default(System.Windows.DependencyPropertyChangedEventArgs));
                element.DataContextChanged -= CBOnDataContextChanged;
                return;
            }

            // DataContextChanged fires only on later changes, so an existing DataContext is pushed
            // through the handler now, using built args whose NewValue is that context.
            if (element.DataContext != null)
                CBOnDataContextChanged(element, new System.Windows.DependencyPropertyChangedEventArgs(
                    System.Windows.FrameworkElement.DataContextProperty, null, element.DataContext));
            element.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(CBOnDataContextChanged);
        }

        private static void CBOnDataContextChanged(object depObj,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (!(depObj is System.Windows.FrameworkElement))
                return;

            System.Windows.FrameworkElement element = depObj as System.Windows.FrameworkElement;
            // A null new context clears both collections, leaving the element with no command or
            // input bindings.
            if (e.NewValue == null)
            {
                element.CommandBindings.Clear();
                element.InputBindings.Clear();
                return;
            }

            // A context that does not implement ISetCommandbindings, or whose CommandBindings is
            // null, leaves the element's current bindings as they are.
            if (!(element.DataContext is ISetCommandbindings))
                return;

            CommandBindingCollection bindings = (element.DataContext as ISetCommandbindings).CommandBindings;
            if (bindings == null)
                return;

            // Existing entries are cleared before adding, so bindings from an earlier context do
            // not pile up; the input bindings are then replaced the same way.
            element.CommandBindings.Clear();
            foreach (CommandBinding cb in bindings)
                element.CommandBindings.Add(cb);

            InputBindingCollection inputBindings = (element.DataContext as ISetCommandbindings).InputBindings;
            element.InputBindings.Clear();
            foreach (InputBinding ib in inputBindings)
                element.InputBindings.Add(ib);
        }
    }
}
