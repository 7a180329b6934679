/*
 * Adds drag support to any FrameworkElement through the DoDragDrop attached property, which
 * subscribes four mouse and drag handlers when set to true and removes them when set to false. A
 * left-button press selects the element's ResourceBase DataContext and stores the screen cursor
 * position in the StartPoint attached property. Later mouse moves compare the cursor with that
 * point and, once the system drag distance is exceeded while the left button is held, start a Copy
 * drag whose payload is the DataContext under the "Resource" format. The static IsDragging flag is
 * shared by every element using the behaviour and blocks re-entry while a drag runs. A recorded
 * right-button press makes the next left-held move re-base the start point instead of dragging.
 */
namespace ValdeRix.ViewModels {
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using DragDrop = System.Windows.DragDrop;

    public class ResourceDragDropBehaviour {
        #region Fields

        /// <summary>
        /// Flag to guard against nested drag drop invokations
        /// </summary>
        static bool _isDragging = false;

        /// <summary>
        /// Attached properties to add drag drop support
        /// </summary>
        public static readonly DependencyProperty DoDragDropProperty =
            DependencyProperty.RegisterAttached("DoDragDrop", typeof(bool), typeof(ResourceDragDropBehaviour),
            new UIPropertyMetadata(false, OnDragDropPropertyChanged));

        /// <summary>
        /// Keeps the last left-press position separately for each element, in screen pixels taken
        /// from the Windows Forms cursor position, starting at (0,0) until the first press.
        /// </summary>
        public static readonly DependencyProperty StartPointProperty =
            DependencyProperty.RegisterAttached("StartPoint", typeof(System.Drawing.Point), typeof(ResourceDragDropBehaviour), new UIPropertyMetadata(new System.Drawing.Point(0, 0)));

        #endregion

        // Fix the MouseRightButtonDown behaivour on one control
        static object SourceMouseRightButtonDown = null;

        #region Properties

        /// <summary>
        /// Gets/sets flag on whether a drag operation is in progress
        /// </summary>
        public static bool IsDragging {
            // One static value serves all elements, so while any element is dragging, every
            // element's mouse-move handler returns early.
            get { return _isDragging; } set { _isDragging = value; }
        }

        public static bool GetDoDragDrop(FrameworkElement obj) {
            return (bool)obj.GetValue(ResourceDragDropBehaviour.DoDragDropProperty);
        }

        public static void SetDoDragDrop(FrameworkElement obj, bool value) {
            obj.SetValue(ResourceDragDropBehaviour.DoDragDropProperty, value);
        }

        public static System.Drawing.Point GetStartPoint(FrameworkElement obj) {
            return (System.Drawing.Point)obj.GetValue(ResourceDragDropBehaviour.StartPointProperty);
        }

        public static void SetStartPoint(FrameworkElement obj, System.Drawing.Point value) {
            obj.SetValue(ResourceDragDropBehaviour.StartPointProperty, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// WPF runs this callback only when the stored value actually changes, so setting true
        /// twice does not subscribe the handlers twice.
        /// </summary>
        static void OnDragDropPropertyChanged(DependencyObject depObj,
            DependencyPropertyChangedEventArgs e) {
            // Add/remove mouse event handlers to set up drag drop
            var ctl = depObj as FrameworkElement;

            if (ctl == null) return;
            // A null or non-bool value leaves the current subscriptions as they are.
            if (e.NewValue == null) return;
            if (e.NewValue is bool)
                if ((bool)e.NewValue) {
                    ctl.PreviewMouseLeftButtonDown += HandleMouseDown;
                    ctl.PreviewMouseRightButtonDown += HandlePreviewMouseRightButtonDown;
                    ctl.MouseMove += HandleMouseMove;
                    ctl.PreviewDragOver += HandleDragOver;
                }
                else {
                    ctl.PreviewMouseLeftButtonDown -= HandleMouseDown;
                    ctl.PreviewMouseRightButtonDown -= HandlePreviewMouseRightButtonDown;
                    ctl.MouseMove -= HandleMouseMove;
                    ctl.PreviewDragOver -= HandleDragOver;
                }
        }

        /// <summary>
        /// Marking the tunnelling PreviewDragOver handled stops it from going deeper and suppresses
        /// the paired bubbling DragOver for ordinary handlers inside this element.
        /// </summary>
        static void HandleDragOver(object sender, DragEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the element the right-click started on, so HandleMouseMove can tell that a right
        /// press came between the last left press and this move; any exception here is swallowed.
        /// </summary>
        static void HandlePreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                if (e.RightButton == MouseButtonState.Pressed) SourceMouseRightButtonDown = e.OriginalSource;
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Presses inside a ScrollBar are ignored, so dragging a scroll thumb neither selects the
        /// resource nor primes a drag start point.
        /// </summary>
        static void HandleMouseDown(object sender, MouseButtonEventArgs e) {
            var ctl = sender as FrameworkElement;
            if (Util.FindAncestor<ScrollBar>(e.OriginalSource, "") != null) {
                return;
            }
            if (ctl != null) {
                var res = ctl.DataContext as ResourceBase;
                res.IsSelected = true;
            }
            // The start point is written only for a left press, and every later distance check in
            // HandleMouseMove measures from it.
            if (e.LeftButton == MouseButtonState.Pressed) {
                ctl.SetValue(ResourceDragDropBehaviour.StartPointProperty, 
                             System.Windows.Forms.Control.MousePosition);
            }
        }

        /// <summary>
        /// Either re-bases the start point after a right click or measures how far the cursor has
        /// moved since the last left press and starts a drag once that passes the system threshold.
        /// </summary>
        static void HandleMouseMove(object sender, MouseEventArgs e) {
            if (IsDragging) return;
            if (Util.FindAncestor<ScrollBar>(e.OriginalSource, "") != null) {
                return;
            }
            try {
                var ctl = sender as FrameworkElement;
                // After a right click, the first move with the left button held stores the current
                // position as the new start and returns, so distance built up since an older left
                // press cannot start a drag on that move.
                if (SourceMouseRightButtonDown != null) {
                    if (e.LeftButton == MouseButtonState.Pressed) {
                        ctl.SetValue(ResourceDragDropBehaviour.StartPointProperty, System.Windows.Forms.Control.MousePosition);
                        SourceMouseRightButtonDown = null;
                        return;
                    }
                }
                if (ctl != null) {

                    var currentPos = System.Windows.Forms.Control.MousePosition;
                    var startPos = (System.Drawing.Point) ctl.GetValue(ResourceDragDropBehaviour.StartPointProperty);

                    // Example: start (100,200) and cursor (105,201) give diff (-5,-1); with a
                    // horizontal threshold of 4 the absolute X of 5 starts a drag, while a move of
                    // exactly 4 would not, because the test is strict.
                    var diff = new System.Windows.Vector(startPos.X - currentPos.X, startPos.Y - currentPos.Y);

                    if (e.LeftButton == MouseButtonState.Pressed) {
                        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                            Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {
                            DataObject data = null;
                            // Drop targets must ask for the same "Resource" format name to get the
                            // DataContext object back.
                            data = new DataObject("Resource", ctl.DataContext);
                            IsDragging = true;
                            // DoDragDrop blocks until the drop or cancel, and IsDragging stays
                            // true for that whole time, so mouse moves raised during the drag loop
                            // return at once.
                            DragDrop.DoDragDrop(ctl, data, DragDropEffects.Copy);
                            IsDragging = false;
                        }
                    }
                }
            }
            finally {
                // Clears the flag on every exit, including when DoDragDrop throws, so a failed
                // drag cannot leave all elements stuck with dragging blocked.
                IsDragging = false;
            }
        }

        /// <summary>
        /// Chooses the drag payload by the control's Name: a DataContext that already has the
        /// matching resource type is sent as it is, and a CompositeResource is split into a new
        /// single resource holding only the part that control shows.
        /// </summary>
        static void InitiateControlDragDrop(FrameworkElement ct) {
            DataObject data = null;
            switch (ct.Name) {
                case "tbText":
                    if (ct.DataContext is TextResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    break;
                case "tbText1":
                    if (ct.DataContext is TextResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    else if (ct.DataContext is CompositeResource) {
                        var tr = new TextResource(null, false);
                        tr.Message = ((CompositeResource) ct.DataContext).TextMessage1;
                        data = new DataObject("Resource", tr);
                    }
                    else if (ct.DataContext is DictionaryItemResource) {
                        // A dictionary item is copied into a new instance with only Word and
                        // Translation, so tbText1 and tbText2 give the same payload for it.
                        var di = new DictionaryItemResource(null, false);
                        di.Word = ((DictionaryItemResource) ct.DataContext).Word;
                        di.Translation = ((DictionaryItemResource) ct.DataContext).Translation;
                        data = new DataObject("Resource", di);
                    }
                    break;
                case "tbText2":
                    if (ct.DataContext is TextResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    else if (ct.DataContext is CompositeResource) {
                        var tr = new TextResource(null, false);
                        tr.Message = ((CompositeResource) ct.DataContext).TextMessage2;
                        data = new DataObject("Resource", tr);
                    }
                    else if (ct.DataContext is DictionaryItemResource) {
                        var di = new DictionaryItemResource(null, false);
                        di.Word = ((DictionaryItemResource) ct.DataContext).Word;
                        di.Translation = ((DictionaryItemResource) ct.DataContext).Translation;
                        data = new DataObject("Resource", di);
                    }
                    break;
                case "Image1":
                    if (ct.DataContext is ImageResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    else if (ct.DataContext is CompositeResource) {
                        var ir = new ImageResource(null, false);
                        ir.ImageData = ((CompositeResource) ct.DataContext).Image1Bytes;
                        data = new DataObject("Resource", ir);
                    }
                    break;
                case "Image2":
                    if (ct.DataContext is ImageResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    else if (ct.DataContext is CompositeResource) {
                        var ir = new ImageResource(null, false);
                        ir.ImageData = ((CompositeResource) ct.DataContext).Image2Bytes;
                        data = new DataObject("Resource", ir);
                    }
                    break;
                case "imgSound":
                    if (ct.DataContext is SoundResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    else if (ct.DataContext is CompositeResource) {
                        // imgSound and tbTitle build the same payload, a new sound carrying both
                        // the composite's sound bytes and its title.
                        var sr = new SoundResource(null, false);
                        sr.SoundData = ((CompositeResource) ct.DataContext).SoundBytes;
                        sr.Title = ((CompositeResource) ct.DataContext).Title;
                        data = new DataObject("Resource", sr);
                    }
                    break;
                case "tbTitle":
                    if (ct.DataContext is SoundResource) {
                        data = new DataObject("Resource", ct.DataContext);
                    }
                    else if (ct.DataContext is CompositeResource) {
                        var sr = new SoundResource(null, false);
                        sr.SoundData = ((CompositeResource) ct.DataContext).SoundBytes;
                        sr.Title = ((CompositeResource) ct.DataContext).Title;
                        data = new DataObject("Resource", sr);
                    }
                    break;
            }
            // When no name matches, or the DataContext type fits no branch, data stays null and no
            // drag starts.
            if (data != null) {
                DragDrop.DoDragDrop(ct, data, DragDropEffects.Copy);
            }
        }
        #endregion
    }
}
