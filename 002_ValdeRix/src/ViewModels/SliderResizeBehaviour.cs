/*
 * Ties a Slider to a Grid through an attached property so that moving the slider scales the grid's
 * layout, reading the slider value as a percentage. The last value is remembered per DataContext
 * type name in Settings.Instance.ResizeSliderValues. Loading the slider restores the stored value
 * and starts listening for changes. Unloading stops listening and writes the value back, marking
 * the settings dirty only when the value is new or different.
 */
namespace ValdeRix.ViewModels {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using DragDrop = System.Windows.DragDrop;

    public class SliderResizeBehaviour {
        #region Fields

        /// <summary>
        /// Attached property binding a slider to the grid it scales
        /// </summary>
        public static readonly DependencyProperty SliderBehaviourProperty =
            DependencyProperty.RegisterAttached("SliderBehaviour", typeof(Grid), typeof(SliderResizeBehaviour),
            new UIPropertyMetadata(null, OnSliderBehaviourPropertyChanged));
        #endregion
        #region Properties

        public static Grid GetSliderBehaviour(Slider item) {
            return (Grid)item.GetValue(SliderResizeBehaviour.SliderBehaviourProperty);
        }

        public static void SetSliderBehaviour(Slider item, Grid value) {
            item.SetValue(SliderResizeBehaviour.SliderBehaviourProperty, value);
        }
        #endregion
        #region Methods
        static void OnSliderBehaviourPropertyChanged(DependencyObject depObj,
            DependencyPropertyChangedEventArgs e) {
            // Add load/unload handlers to restore and store the slider value
            var _ctl = depObj as Slider;
            if (_ctl == null) return;
            // Loaded and Unloaded stay subscribed, so a slider that is loaded again after being
            // unloaded restores and saves its value each time.
            _ctl.Loaded += Slider_Loaded;
            _ctl.Unloaded += Slider_Unloaded;
        }

        static void Slider_Loaded(Object sender, RoutedEventArgs e) {
            var _sld = sender as Slider;
            // Subscribing before the stored value is assigned lets that assignment raise
            // ValueChanged and scale the grid at once; a stored value equal to the current one
            // raises no event.
            _sld.ValueChanged += Slider_ValueChanged;
            // The key is the short runtime type name of the DataContext, so all sliders over view
            // models of the same type share one stored value.
            string typeName = _sld.DataContext.GetType().Name;
            if (Settings.Instance.ResizeSliderValues.ContainsKey(typeName)) {
                _sld.Value = Settings.Instance.ResizeSliderValues[typeName];
            }
        }

        static void Slider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e) {
            var sld = ((Slider)sender);
            var grid = sld.GetValue(SliderResizeBehaviour.SliderBehaviourProperty) as Grid;
            // A hidden grid is rescaled too, so it shows the current scale once it becomes
            // visible.
            if (grid != null) {
                // The value is a percentage: 150 gives ScaleTransform(1.5, 1.5) and 100 gives the
                // natural size; as a LayoutTransform it makes the surrounding layout make room for
                // the scaled size.
                var tr = new System.Windows.Media.ScaleTransform(e.NewValue/100, e.NewValue/100);
                grid.LayoutTransform = tr;
            }
        }

        static void Slider_Unloaded(Object sender, RoutedEventArgs e) {
            var _sld = sender as Slider;
            _sld.ValueChanged -= Slider_ValueChanged;
            string typeName = _sld.DataContext.GetType().Name;
            if (Settings.Instance.ResizeSliderValues.ContainsKey(typeName)) {
                // An existing entry is replaced by removing it and adding it again, and only when
                // the stored and current values differ.
                if (Settings.Instance.ResizeSliderValues[typeName].CompareTo(_sld.Value) != 0) {
                    Settings.Instance.ResizeSliderValues.Remove(typeName);
                    Settings.Instance.ResizeSliderValues.Add(typeName, _sld.Value);
                    Settings.Instance.MarkDirty(true);
                }
            }
            else {
                Settings.Instance.ResizeSliderValues.Add(typeName, _sld.Value);
                Settings.Instance.MarkDirty(true);
            }
        }
        #endregion
    }
}
