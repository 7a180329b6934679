/*
 * A dialog window whose content and behaviour come entirely from its XAML markup; the code-behind
 * only loads that markup when the window is built.
 */
using System.Windows;
using System.Windows.Controls;
using ValdeRix.Properties;
using System.Windows.Threading;
using ValdeRix.ViewModels;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing.Interop;
using System.Windows.Controls.Primitives;

namespace ValdeRix.Views
{
    /// <summary>
    /// Ventana generica de cuadro de diálogo.
    /// </summary>
    public partial class GenericDialog : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GenericDialog()
        {
            InitializeComponent();
        }
    }
}
