/*
 * Makes a GridSplitter's own Cursor apply across the whole application while the mouse is over it:
 * MouseEnter sets Mouse.OverrideCursor to it and MouseLeave clears it. The attached bool property
 * adds or removes these two handlers.
 */
namespace ValdeRix.ViewModels {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using DragDrop = System.Windows.DragDrop;

    public class SplitterCursorBehaviour {
        #region Fields

        /// <summary>
        /// Attached property to show the splitter cursor while hovering
        /// </summary>
        public static readonly DependencyProperty SplitterCursorBehaviourProperty =
            DependencyProperty.RegisterAttached("SplitterCursorBehaviour", typeof(bool), typeof(SplitterCursorBehaviour),
            new UIPropertyMetadata(false, OnSplitterCursorBehaviourPropertyChanged));
        #endregion
        #region Properties

        public static bool GetSplitterCursorBehaviour(GridSplitter item) {
            return (bool)item.GetValue(SplitterCursorBehaviour.SplitterCursorBehaviourProperty);
        }

        public static void SetSplitterCursorBehaviour(GridSplitter item, bool value) {
            item.SetValue(SplitterCursorBehaviour.SplitterCursorBehaviourProperty, value);
        }
        #endregion
        #region Methods
        static void OnSplitterCursorBehaviourPropertyChanged(DependencyObject depObj,
            DependencyPropertyChangedEventArgs e) {
            // Add/remove mouse event handlers to override the cursor
            var _ctl = depObj as GridSplitter;
            if (_ctl == null) return;
            // A non-bool value changes nothing, and because WPF calls this only when the value
            // changes, repeated true values add no duplicate handlers.
            if (!(e.NewValue is bool)) return;
            if ((bool)e.NewValue) {
                _ctl.MouseEnter += Splitter_MouseEnter;
                _ctl.MouseLeave += Splitter_MouseLeave;
            }
            else {
                _ctl.MouseEnter -= Splitter_MouseEnter;
                _ctl.MouseLeave -= Splitter_MouseLeave;
            }
        }

        static void Splitter_MouseEnter(Object sender, MouseEventArgs e) {
            // While set, OverrideCursor takes precedence over the Cursor of every element in the
            // application, not just the splitter.
            Mouse.OverrideCursor = (sender as GridSplitter).Cursor;
        }

        static void Splitter_MouseLeave(Object sender, MouseEventArgs e) {
            // Leaving clears OverrideCursor to null, so every element shows its own cursor again.
            Mouse.OverrideCursor = null;
        }
        #endregion
    }
}
