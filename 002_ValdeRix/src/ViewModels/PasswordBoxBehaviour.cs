/*
 * Lets a view model receive a PasswordBox's password: setting the attached BoundProperty hooks the
 * box's PasswordChanged event, and each change writes the password, by reflection, into the
 * DataContext property that BoundProperty names.
 */
namespace ValdeRix.ViewModels {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Attached behaviour for a PasswordBox, whose password cannot be bound: each change is copied
    /// into the property of the DataContext that BoundProperty names, e.g.
    /// vm:PasswordBoxBehaviour.BoundProperty="NewPassword".
    /// </summary>
    public class PasswordBoxBehaviour {
        public static readonly DependencyProperty BoundPropertyProperty =
            DependencyProperty.RegisterAttached("BoundProperty", typeof(string), typeof(PasswordBoxBehaviour),
            new UIPropertyMetadata(null, OnBoundPropertyChanged));

        public static string GetBoundProperty(PasswordBox item) {
            return (string)item.GetValue(BoundPropertyProperty);
        }

        public static void SetBoundProperty(PasswordBox item, string value) {
            item.SetValue(BoundPropertyProperty, value);
        }

        static void OnBoundPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
            var pb = depObj as PasswordBox;
            if (pb == null) return;
            // The handler is removed first so that setting the property again does not attach it
            // twice; a null value leaves the box unhooked.
            pb.PasswordChanged -= PasswordChanged;
            if (e.NewValue != null) pb.PasswordChanged += PasswordChanged;
        }

        static void PasswordChanged(object sender, RoutedEventArgs e) {
            var pb = (PasswordBox)sender;
            // The property is looked up on the DataContext's runtime type at each change, and the
            // value is copied only from the box to the view model.
            pb.DataContext.GetType().GetProperty(GetBoundProperty(pb)).SetValue(pb.DataContext, pb.Password, null);
        }
    }
}
