using System.Windows;

namespace ValdeRix.Views
{
    /// <summary>
    /// Shown after unregistering: the registration code of the copy that was unregistered.
    /// </summary>
    public partial class Desregistro : Window
    {
        public Desregistro()
        {
            InitializeComponent();
        }

        public string Key
        {
            get { return txtKey.Text; }
            set { txtKey.Text = value; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
