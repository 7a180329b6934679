/*
 * A templated Selector for the whole puzzle that ties the template's across and down word lists to
 * the puzzle's current word. A selection change in either list scrolls the chosen CrossWordItem
 * into view, makes it current and marks its first ordered character selected, which
 * CrossWordCharVw answers by focusing that cell.
 */
using System.Windows.Controls;
using System.Windows;
using ValdeRix.ViewModels;

namespace ValdeRix.Controls
{
    public class CrossWordVw : System.Windows.Controls.Primitives.Selector
    {
        private ListBox LstHWords;
        private ListBox LstVWords;
        public CrossWordVw() : base()
        {
            
        }

        static CrossWordVw()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CrossWordVw), new FrameworkPropertyMetadata(typeof(CrossWordVw)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // Each list box part is optional; when one is absent its handler is simply not
            // attached.
            this.LstVWords = this.Template.FindName("LstVWords", this) as ListBox;
            if (this.LstVWords != null)
            {
                this.LstVWords.SelectionChanged += this.LstboxSelectionChangedHandler;
            }
            this.LstHWords = this.Template.FindName("LstHWords", this) as ListBox;
            if (this.LstHWords != null)
            {
                this.LstHWords.SelectionChanged += this.LstboxSelectionChangedHandler;
            }
            this.Template.LoadContent();
        }

        private void LstboxSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            var lst = sender as ListBox;
            // A cleared selection is ignored; otherwise the selected item is treated as a
            // CrossWordItem whose OrderedChars holds at least one character.
            if (lst != null && lst.SelectedItem != null)
            {
                lst.ScrollIntoView(lst.SelectedItem);
                var item = lst.SelectedItem as CrossWordItem;
                item.SetAsCurrentWord();
                ((CrossWordChar)item.OrderedChars.GetItemAt(0)).IsSelected = true;
            }
        }
    }
}
