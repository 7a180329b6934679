/*
 * WPF window that draws the FT text at its top-left corner once Posicionada is true; FT must be
 * assigned before Posicionada is set, since OnRender passes it straight to DrawText.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualBasic.CompilerServices;

namespace WraperDeCom {
    public partial class Window4 : Window {
        public FormattedText FT;
        public bool Posicionada;

        public Window4() {
            this.Loaded += new RoutedEventHandler(Window4_Loaded);
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext) {
            base.OnRender(drawingContext);
            if (Posicionada == true) {
                drawingContext.DrawText(FT, new Point(0, 0));
            }
        }

        private void Window4_Loaded(object sender, RoutedEventArgs e) {

        }
    }
}
