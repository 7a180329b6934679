/*
 * A window that hosts whatever view model is set as its DataContext and, while closing, lets that
 * view model react before the normal close continues. Errors raised during that notification are
 * reported to the user rather than thrown.
 */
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
using System.Reflection;
using System.Windows.Markup;


namespace ValdeRix.Views
{
    /// <summary>
    /// Ventana contenedora de templates.
    /// </summary>
    public partial class DataTemplateVw : Window
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DataTemplateVw()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Sobrecarga del evento cerrando la ventana.
        /// </summary>
        /// <param name="e">Argumentos del evento.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Any exception from the view model is caught and shown through
            // Util.ShowEventHandlerError, so a failing handler cannot break the window's closing
            // sequence.
            try
            {
                //Notificar cierre.
                IClosingNotifiable iCN = this.DataContext as IClosingNotifiable;
                // A null DataContext, or one that does not implement IClosingNotifiable, makes the
                // 'as' cast yield null, and the notification is skipped.
                if (iCN != null)
                    iCN.OnWindowClosing(this);
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // In finally, so the base Closing logic runs whether or not the notification
                // threw.
                base.OnClosing(e);
            }
        }
        #endregion
    }
}
