using System;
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
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Diagnostics;


namespace ValdeRix.Views
{
    /// <summary>
    /// Ventana para presentar un anuncio.
    /// </summary>
    public partial class AdsVw : Window
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AdsVw()
        {
            InitializeComponent();
        }
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the absolute URI to the shell, which opens it in the program registered for
            // that scheme. A malformed or unhandled link throws out of this handler.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the navigation as done here. This stops the RichTextBox from routing it any
            // further.
            e.Handled = true;
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Handler del evento cargado de la ventana.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HyperLink1.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
        }

        /// <summary>
        /// Handler del evento cerrando de la ventana.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Window_Closing(object sender, EventArgs e)
        {
            // Removing needs a delegate equal to the one added in Window_Loaded: the same method
            // on the same instance.
            HyperLink1.RequestNavigate -= new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
        }

        /// <summary>
        /// Handler del evento click de botón.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
