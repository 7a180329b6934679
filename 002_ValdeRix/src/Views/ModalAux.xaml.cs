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
using System.Threading;


namespace ValdeRix.Views
{
    /// <summary>
    /// Ventana auxiliar que se cierra sola al cabo de un segundo.
    /// </summary>
    public partial class ModalAux : Window
    {
        #region Variables y Propiedades Publicas

        /// <summary>
        /// Última lista de mensajes editada.
        /// </summary>
        public MsgListEdit MessageList { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ModalAux()
        {
            InitializeComponent();
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Handler del evento cargando la ventana.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued below render priority so the window is drawn before the pause starts.
            this.Dispatcher.BeginInvoke(
               new Action<Object>((Object o) =>
               {
                   this.SleepAWhile();

               }), DispatcherPriority.ContextIdle, null);
        }

        /// <summary>
        /// Duerme esta ventana unos segundos.
        /// </summary>
        private void SleepAWhile()
        {
            // The sleep blocks this window's dispatcher thread for one second, so no input is
            // handled during it. The window then closes on its own.
            Thread.Sleep(1000);
            this.Close();
        }
        #endregion
    }
}
