/*
 * A templated WPF control that draws one crossword cell and turns focus on that cell into puzzle
 * navigation. After its template is applied it looks up its border, ordinal and text box parts,
 * then sends ordinal clicks and selection of its CrossWordChar data context to the text box as
 * focus. When the text box gains focus, the cell's character becomes current in its parent's
 * character view and one of its words becomes the current word. Top and Left turn the character's
 * grid X and Y into pixel offsets using the cell size of the puzzle's CrossWord.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ValdeRix.ViewModels;

namespace ValdeRix.Controls
{
    public class CrossWordCharVw : Views.ViewControlBase
    {
        public CrossWordCharVw() : base()
        {

        }

        static CrossWordCharVw()
        {
            // Points the default style key at this type so the control uses its own theme style,
            // which must supply the named parts that OnApplyTemplate looks up.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CrossWordCharVw), new FrameworkPropertyMetadata(typeof(CrossWordCharVw)));
        }

        public static DependencyProperty PuzzleViewProperty = DependencyProperty.Register("PuzzleView", typeof(CrossWordVw), typeof(CrossWordCharVw), new PropertyMetadata(null));
        public static DependencyProperty BorderProperty = DependencyProperty.Register("Border", typeof(Border), typeof(CrossWordCharVw), new PropertyMetadata(null));
        public static DependencyProperty TextBoxProperty = DependencyProperty.Register("TextBox", typeof(TextBox), typeof(CrossWordCharVw), new PropertyMetadata(null));
        public static DependencyProperty OrdinalProperty = DependencyProperty.Register("Ordinal", typeof(TextBlock), typeof(CrossWordCharVw), new PropertyMetadata(null));
        public static DependencyProperty PlaceHolderProperty = DependencyProperty.Register("PlaceHolder", typeof(bool), typeof(CrossWordCharVw), new PropertyMetadata(false));

        public CrossWordVw PuzzleView
        {
            get
            {
                return (CrossWordVw)GetValue(PuzzleViewProperty);
            }
            set
            {
                // The object comparison is by reference, so assigning the instance already stored
                // skips SetValue.
                if (value != GetValue(PuzzleViewProperty))
                {
                    SetValue(PuzzleViewProperty, value);
                }
            }
        }

        public Border Border
        {
            get
            {
                return (Border)GetValue(BorderProperty);
            }
            set
            {
                if (value != GetValue(BorderProperty))
                {
                    SetValue(BorderProperty, value);
                }
            }
        }

        public TextBox TextBox
        {
            get
            {
                return (TextBox)GetValue(TextBoxProperty);
            }
            set
            {
                if (value != GetValue(TextBoxProperty))
                {
                    SetValue(TextBoxProperty, value);
                }
            }
        }

        public TextBlock Ordinal
        {
            get
            {
                return (TextBlock)GetValue(OrdinalProperty);
            }
            set
            {
                if (value != GetValue(OrdinalProperty))
                {
                    SetValue(OrdinalProperty, value);
                }
            }
        }
        
        public bool PlaceHolder
        {
            get
            {
                return (bool)GetValue(PlaceHolderProperty);
            }
            set
            {
                // Both sides are unboxed to bool here, so the check compares values rather than
                // references.
                if (value != (bool)GetValue(PlaceHolderProperty))
                {
                    SetValue(PlaceHolderProperty, value);
                }
            }
        }

        /// <summary>
        /// X and Y read straight from the DataContext, which must be a CrossWordChar or the cast
        /// throws.
        /// </summary>
        public int X
        {
            get
            {
                var UIPuzzle = (CrossWordChar)this.DataContext;
                return UIPuzzle.X;
            }
        }
        public int Y
        {
            get
            {
                var UIPuzzle = (CrossWordChar)this.DataContext;
                return UIPuzzle.Y;
            }
        }

        /// <summary>
        /// Top and Left need PuzzleView set with a CrossWord DataContext; for example Y = 3 with
        /// CellHeight 30 gives Top = 90, and X = 2 with CellWidth 25 gives Left = 50.
        /// </summary>
        public double Top
        {
            get
            {
                return this.Y * ((CrossWord)this.PuzzleView.DataContext).CellHeight;
            }
        }
        public double Left
        {
            get
            {
                return this.X * ((CrossWord)this.PuzzleView.DataContext).CellWidth;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Ordinal and TextBox are used right after lookup, so the template must provide
            // ordinalPart as a TextBlock and textboxPart as a TextBox.
            this.Border = (Border)this.Template.FindName("borderPart", this);
            this.Ordinal = (TextBlock)this.Template.FindName("ordinalPart", this);
            this.Ordinal.MouseLeftButtonDown += OrdinalMouseLeftButtonDown;
            this.TextBox = (TextBox)this.Template.FindName("textboxPart", this);
            // The data context must already be a CrossWordChar here, since the next step
            // subscribes to its PropertyChanged so that selection set in the view model moves
            // keyboard focus into this cell.
            this.TextBox.GotFocus += GotFocusHandler;
            (this.DataContext as CrossWordChar).PropertyChanged += this.PropertyChangedHandler;
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            var uiPuzzleChar = sender as CrossWordChar;
            // Reacts only when this cell's own character turns IsSelected true; deselection leaves
            // focus where it is.
            if (e.PropertyName == "IsSelected" && sender == this.DataContext && uiPuzzleChar.IsSelected )
            {
                this.TextBox.Focus();
            }

        }

        private void OrdinalMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the ordinal number hands focus to the text box so the same GotFocus logic
            // runs.
            this.TextBox.Focus();
        }

        private void GotFocusHandler(object sender, RoutedEventArgs e)
        {
            // A focus event raised for the control itself is passed on to its text box and handled
            // no further.
            if (sender == this)
            {
                this.TextBox.Focus();
                return;
            }
            var txt = sender as TextBox;
            // Selecting all the text lets a typed letter replace the one already in the cell.
            txt.SelectAll();
            var puzzleChar = (CrossWordChar)txt.DataContext;
            // Keeps the current item of the parent's Characters view in step with the focused
            // cell.
            puzzleChar.Parent.Characters.View.MoveCurrentTo(puzzleChar);
            // Placeholder cells never change the current word.
            if(!puzzleChar.PlaceHolder)
            {
                // If there's more than one word for the character choose a different orientation when
                // Already current orientation.
                if (puzzleChar.Words.Count > 1)
                {
                    // Only Words[0] and Words[1] are examined; when the first is horizontal it
                    // becomes current unless the second is already current, so refocusing a
                    // crossing cell keeps the orientation in use, and when neither word is
                    // horizontal nothing changes.
                    if (puzzleChar.Words[0].Orientation == CrossWordOrientation.HORIZONTAL )
                    {
                        if(puzzleChar.Words[1] != puzzleChar.Parent.CurrentWord)
                        {
                            puzzleChar.Words[0].SetAsCurrentWord();
                        }
                    }
                    else if (puzzleChar.Words[1].Orientation == CrossWordOrientation.HORIZONTAL)
                    {
                        if (puzzleChar.Words[0] != puzzleChar.Parent.CurrentWord)
                        {
                            puzzleChar.Words[1].SetAsCurrentWord();
                        }
                    }
                }
                else if(puzzleChar.Words.Count > 0)
                {
                    // A cell with exactly one word makes it current; with no words the current
                    // word stays as it was.
                    puzzleChar.Words[0].SetAsCurrentWord();
                }
            }
        }
        
    }
}
