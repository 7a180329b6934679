using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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
    /// Ventana de edición de categorias.
    /// </summary>
    public partial class CategoryEditVw : Window
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CategoryEditVw()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Cambiar el zoom del contenido de la ventana modal.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<System.Double> e)
        {
            //Escalar visualización.
            if (MainContent.IsVisible)
            {
                // Slider range 50..200 maps to a scale of 0.5..2.0; for example, 150 gives 1.5 on
                // both axes. LayoutTransform makes the grid re-measure at the new size, so the
                // surrounding layout follows.
                ScaleTransform st = new ScaleTransform((double)e.NewValue / 100.0, (double)e.NewValue / 100.0);
                MainContent.LayoutTransform = st;
            }
        }

        /// <summary>
        /// Este evento se llama cuando se aplica el template. Se va a cambiar de layout así que ocurre este evento.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The restore is queued on the dispatcher so it runs after this call has returned, not
            // during template application.
            base.OnApplyTemplate();
            //Adecuar el valor del slider.
            this.Dispatcher.BeginInvoke(
                new Action<Object>((Object o) =>
                {
                    this.AdjustSlider();

                }), DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// Ajusta el valor del slider para que mantenga el valor anterior.
        /// </summary>
        private void AdjustSlider()
        {
            try
            {                   
                // The key is the DataContext's runtime type name, so every window bound to the
                // same view model type shares one stored zoom.
                string viewModel = this.DataContext.GetType().Name;
                // A null DataContext or missing settings throws here and is swallowed; the slider
                // then keeps its XAML default of 100.
                if (Settings.Instance.ResizeSliderValues.ContainsKey(viewModel))
                    this.MainSlider.Value = Settings.Instance.ResizeSliderValues[viewModel];
            }
            catch { }
        }

        /// <summary>
        /// Handler del evento cerrado de la ventana.
        /// </summary>
        /// <param name="sender">Quien lanza el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            //Salvar el Scale de layout.
            string viewModel = this.DataContext.GetType().Name;
            // Unlike AdjustSlider, nothing here catches a null DataContext.
            if (Settings.Instance.ResizeSliderValues.ContainsKey(viewModel))
            {
                // Exact double comparison: any difference counts as a change and marks the
                // settings dirty.
                if (Settings.Instance.ResizeSliderValues[viewModel].CompareTo(this.MainSlider.Value) != 0)
                {
                    // Remove then Add replaces the stored value for this key.
                    Settings.Instance.ResizeSliderValues.Remove(viewModel);
                    Settings.Instance.ResizeSliderValues.Add(viewModel, this.MainSlider.Value);
                    Settings.Instance.MarkDirty(true);
                }
            }
            else
            {
                Settings.Instance.ResizeSliderValues.Add(viewModel, this.MainSlider.Value);
                Settings.Instance.MarkDirty(true);
            }
        }

        #endregion
    }
}
