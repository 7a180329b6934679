using System.Windows;
using ColorFont;
using ValdeRix.ViewModels;

namespace ValdeRix.Views
{
    /// <summary>
    /// The borderless window in which the Exhibitor flashes each message (its Content).
    /// </summary>
    public partial class MessageDisplay : Window
    {
        public MessageDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the message font, zoom and transparency of the settings and places the window
        /// at the configured position of the work area.
        /// </summary>
        public void ShowMessage()
        {
            Settings settings = Settings.Instance;
            FontInfo font = settings.MsgFont;
            FontFamily = font.Family;
            FontSize = font.Size * settings.ExtraZoomFactor.Value;
            FontStyle = font.Style;
            FontStretch = font.Stretch;
            FontWeight = font.Weight;
            Foreground = font.BrushColor;
            Opacity = 1 - settings.TextTransparency / 100;
            UpdateLayout();

            Rect area = SystemParameters.WorkArea;
            switch (settings.MessagePosition)
            {
                case MessagePositions.TopLeft:
                    Left = area.Left;
                    Top = area.Top;
                    break;
                case MessagePositions.TopRight:
                    Left = area.Right - ActualWidth;
                    Top = area.Top;
                    break;
                case MessagePositions.BottomLeft:
                    Left = area.Left;
                    Top = area.Bottom - ActualHeight;
                    break;
                case MessagePositions.BottomRight:
                    Left = area.Right - ActualWidth;
                    Top = area.Bottom - ActualHeight;
                    break;
                default:
                    Left = area.Left + (area.Width - ActualWidth) / 2;
                    Top = area.Top + (area.Height - ActualHeight) / 2;
                    break;
            }
            Visibility = Visibility.Visible;
        }
    }
}
