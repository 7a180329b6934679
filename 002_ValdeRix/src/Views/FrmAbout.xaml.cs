using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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
    /// Ventana de propiedades o de apertura.
    /// </summary>
    public partial class frmAbout : Window
    {
        #region Variables Publicas

        /// <summary>
        /// Indica si la ventana está cargando.
        /// </summary>
        public bool Loading { get; set; }
        #endregion

        #region Variables privadas.
        private Brush oldc;

        private UpdateProgressBarDelegate updatePbDelegate;

        private DispatcherTimer dt;

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public frmAbout()
        {
            InitializeComponent();            
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Handler del evento clic en el boton OK.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hanlder del evento que se levanta cuando se carga la ventana.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Loading)
            {
                this.tbWarning.Visibility = Visibility.Hidden;
                this.btnOK.Visibility = Visibility.Hidden;
                tbLoading.Visibility = Visibility.Visible;
                ProgBar.Minimum = 0;
                // With 200 added every 200 ms, reaching 14000 takes 70 ticks, about 14 seconds.
                ProgBar.Maximum = 14000;
                ProgBar.Value = 0;
                updatePbDelegate = new UpdateProgressBarDelegate(ProgBar.SetValue);
                ProgBar.Visibility = Visibility.Visible;
                // Background priority lets ticks wait behind other queued dispatcher work, so the
                // real duration can exceed 14 seconds.
                dt = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 200), DispatcherPriority.Background,
                                         new EventHandler(dt_tick), Dispatcher.CurrentDispatcher);
                dt.Start();
            }
        }

        /// <summary>
        /// Handler del evento tick del timer - dispatchertimer.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void dt_tick(object sender, EventArgs e)
        {
            if (ProgBar.Value < ProgBar.Maximum)
            {
                this.ProgBar.Value += 200;
                // If App.FrmAbout has been cleared elsewhere, the splash ends on this tick without
                // waiting for the bar to fill.
                if (App.FrmAbout == null)
                {
                    dt.Stop();
                    // Loading must be false before Close(), or OnClosing cancels the close.
                    Loading = false;
                    App.MainWindow.Show();
                    Close();
                }
            }
            else
            {
                dt.Stop();
                Loading = false;
                // Cleared here so the rest of the app sees that the splash has finished.
                App.FrmAbout = null; ;
                App.MainWindow.Show();
                Close();
            }
        }

        /// <summary>
        /// Sobrecarga del evento cerrando la ventana.
        /// </summary>
        /// <param name="e">Argumentos del evento.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this.Loading)
            {
                // While loading, every close request is refused, including the user's. Only
                // dt_tick ends the splash, after it clears Loading.
                e.Cancel = true;
                return;
            }
            base.OnClosing(e);
        }
    }

    #endregion
}
