/*
 * Lets XAML turn a grayscale effect on for any Control through the attached ApplyGrayscale
 * property. Setting it true subscribes one shared static handler to the control's IsEnabledChanged
 * event, and setting it false unsubscribes it. From then on, each change of enable state assigns a
 * new GrayscaleEffect: DesaturationFactor is 1 while the control is enabled and 0 while it is
 * disabled.
 */
using System.Data;
using System.Data.OleDb;
using System.IO.Compression;
using Microsoft.Win32;
using System.Windows;

namespace ValdeRix.ViewModels {
    public class GrayscaleAttachedBehaviour {
        public GrayscaleAttachedBehaviour() {

        }

        /// <summary>
        /// Defaults to false, so no handler is attached until a control sets the property to true.
        /// </summary>
        public static readonly DependencyProperty ApplyGrayscaleProperty =
            DependencyProperty.RegisterAttached(
                "ApplyGrayscale",
                typeof(bool),
                typeof(GrayscaleAttachedBehaviour),
                new PropertyMetadata(false, OnApplyGrayscalePropertyChanged));

        public static bool GetApplyGrayscale(System.Windows.Controls.Control item) {
            return (bool)item.GetValue(ApplyGrayscaleProperty);
        }

        public static void SetApplyGrayscale(System.Windows.Controls.Control item, bool value) {
            item.SetValue(ApplyGrayscaleProperty, value);
        }

        private static void OnApplyGrayscalePropertyChanged(
            DependencyObject depObj,
            DependencyPropertyChangedEventArgs e) {
            var associatedObject = depObj as System.Windows.Controls.Control;
            if (associatedObject == null) return;
            if (!(e.NewValue is bool)) return;

            // This only hooks or unhooks the handler, so no effect is applied until IsEnabled next
            // changes. Unhooking leaves whatever Effect was last assigned on the control.
            if ((bool)e.NewValue) {
                // Hook 'IsEnabledChanged' event handler
                associatedObject.IsEnabledChanged += AssociatedObject_IsEnabledChanged;
            } else {
                // Unhook 'IsEnabledChanged' event handler
                associatedObject.IsEnabledChanged -= AssociatedObject_IsEnabledChanged;
            }

        }

        private static void AssociatedObject_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var item = sender as UIElement;
            var effect = new Controls.GrayscaleEffect();
            if (item.IsEnabled) {
                effect.DesaturationFactor = 1;
                item.Effect = effect;
            } else {
                effect.DesaturationFactor = 0;
                item.Effect = effect;
            }
        }

    }
}
