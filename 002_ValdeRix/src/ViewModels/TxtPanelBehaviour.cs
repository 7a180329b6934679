/*
 * Limits how tall a TextBlock grows through a SizeChanged handler that the attached bool property
 * adds or removes. Each growth past the current MinHeight raises MinHeight to the new height, so
 * the block never shrinks back. Once the actual height goes past 250, both Height and MinHeight
 * are fixed at 250.
 */
namespace ValdeRix.ViewModels {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using DragDrop = System.Windows.DragDrop;

    public class TxtPanelBehaviour {
        #region Fields

        /// <summary>
        /// Attached property to limit the growth of a text panel
        /// </summary>
        public static readonly DependencyProperty TxtPanelBehaviourProperty =
            DependencyProperty.RegisterAttached("TxtPanelBehaviour", typeof(bool), typeof(TxtPanelBehaviour),
            new UIPropertyMetadata(false, OnTxtPanelBehaviourPropertyChanged));
        #endregion
        #region Properties

        public static bool GetTxtPanelBehaviour(TextBlock item) {
            return (bool)item.GetValue(TxtPanelBehaviour.TxtPanelBehaviourProperty);
        }

        public static void SetTxtPanelBehaviour(TextBlock item, bool value) {
            item.SetValue(TxtPanelBehaviour.TxtPanelBehaviourProperty, value);
        }
        #endregion
        #region Methods
        static void OnTxtPanelBehaviourPropertyChanged(DependencyObject depObj,
            DependencyPropertyChangedEventArgs e) {
            // Add/remove the size changed handler
            var _ctl = depObj as TextBlock;
            if (_ctl == null) return;
            if (!(e.NewValue is bool)) return;
            if ((bool)e.NewValue) {
                _ctl.SizeChanged += SizeChangedEventHandler;
            }
            else {
                _ctl.SizeChanged -= SizeChangedEventHandler;
            }
        }

        /// <summary>
        /// Example: with MinHeight 0, a height of 120 sets MinHeight to 120; a later growth to 300
        /// sets Height and MinHeight to 250, after which the height stays at 250 and is not greater
        /// than MinHeight, so nothing more happens. Any exception is swallowed.
        /// </summary>
        static void SizeChangedEventHandler(Object sender, SizeChangedEventArgs e) {
            var tb = sender as TextBlock;
            try {
                // Only growth beyond the current MinHeight is acted on; a shrinking text never
                // lowers the panel's minimum.
                if (tb.ActualHeight > tb.MinHeight) {
                    if (tb.ActualHeight > 250) {
                        tb.Height = 250;
                        tb.MinHeight = 250;
                    }
                    else {
                        tb.MinHeight = tb.ActualHeight;
                        if (tb.ActualHeight > 250) {
                            tb.Height = 250;
                        }
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
