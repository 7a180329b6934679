using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ValdeRix.Views
{
    /// <summary>
    /// Code of Resources.xaml: a PasswordBox cannot be bound, so its text is copied into the
    /// property of the view model that its Tag names.
    /// </summary>
    public partial class ResourcesDictionary : ResourceDictionary
    {
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = (PasswordBox)sender;
            PropertyInfo pi = pb.DataContext.GetType().GetProperty((string)pb.Tag);
            pi.SetValue(pb.DataContext, pb.Password, null);
        }
    }
}
