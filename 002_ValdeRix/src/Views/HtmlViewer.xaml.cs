/*
 * Shows the page at URL in an embedded browser control. If the user ticks a checkbox before
 * pressing the button, the window appends IdAnnounce as a line to announces.txt under the user's
 * local application data folder. The checkbox is hidden when no announce id is set. If opening the
 * page fails, the window closes itself.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ValdeRix.Properties;
using System.Windows.Threading;
using ValdeRix.ViewModels;
using System.IO;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing.Interop;
using System.Reflection;


namespace ValdeRix.Views
{
    /// <summary>
    /// Ventana para visualizar imagen en HTML.
    /// </summary>
    public partial class HtmlViewer : Window
    {
        #region Properties

        /// <summary>
        /// URL de la imagen.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Id del anuncio visualizado por el cliente.
        /// </summary>
        public string IdAnnounce { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public HtmlViewer()
        {
            InitializeComponent();
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Handler del evento Cargado.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Viewer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without an id there is nothing to record, so the option is hidden.
                if (String.IsNullOrEmpty(IdAnnounce))
                    this.ckCiente.Visibility = Visibility.Hidden;
                // new Uri throws on a null or malformed URL, and the catch then closes the window.
                this.Viewer.Navigate(new Uri(this.URL));                
            }
            catch
            {
                // Close is queued on the dispatcher instead of being called here, so it runs only
                // after the Loaded handler has returned.
                this.Dispatcher.BeginInvoke(
                    new Action<Object>((Object o) =>
                    {
                        Close();

                    }), null);
            }
        }

        /// <summary>
        /// Handler evento click del botón.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, and .Value throws when it is null; that exception
                // goes to the catch below.
                if (this.ckCiente.IsChecked.Value)
                {
                    // The path is LocalApplicationData\Lorsavan\ValdeRix 4.0\announces.txt. The
                    // folder is not created here, so if it is missing the write fails and the
                    // error is shown.
                    string announceFile = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorsavan" + "\\" + "ValdeRix 4.0"), "announces.txt");
                    System.IO.StreamWriter outfile = null;
                    // A missing file is created with CreateText. An existing file is opened for
                    // appending as UTF-8 with a 2,000,000-character buffer, so earlier ids are
                    // kept, one per line.
                    if (!System.IO.File.Exists(announceFile))
                        outfile = System.IO.File.CreateText(announceFile);
                    else
                        outfile = new System.IO.StreamWriter(announceFile, true, System.Text.Encoding.UTF8, 2000000);

                    outfile.WriteLine(this.IdAnnounce);
                    outfile.Flush();
                    outfile.Close();
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
            // This is outside the try, so the window closes even when saving the id failed.
            this.Close();
        }
        #endregion
    }
}
