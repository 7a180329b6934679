using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValdeRix
{
    /// <summary>
    /// An advertising banner sent by the vendor's server: its text, the link it opens and how it
    /// looks. It travels as a BinaryFormatter blob, so it keeps plain values only.
    /// </summary>
    [Serializable]
    public class AdTextBlockConfig
    {
        private byte[] m_BorderColor = new byte[] { 255, 0, 0, 0 };
        private byte[] m_Foreground = new byte[] { 255, 0, 0, 0 };
        private double[] m_BorderThickness = new double[] { 1, 1, 1, 1 };

        public string Name { get; set; }

        public string Text { get; set; }

        public string Link { get; set; }

        public double FontSize { get; set; } = 12;

        public Color BorderColor
        {
            get { return Color.FromArgb(m_BorderColor[0], m_BorderColor[1], m_BorderColor[2], m_BorderColor[3]); }
            set { m_BorderColor = new byte[] { value.A, value.R, value.G, value.B }; }
        }

        public Color Foreground
        {
            get { return Color.FromArgb(m_Foreground[0], m_Foreground[1], m_Foreground[2], m_Foreground[3]); }
            set { m_Foreground = new byte[] { value.A, value.R, value.G, value.B }; }
        }

        public Thickness BorderThickness
        {
            get { return new Thickness(m_BorderThickness[0], m_BorderThickness[1], m_BorderThickness[2], m_BorderThickness[3]); }
            set { m_BorderThickness = new double[] { value.Left, value.Top, value.Right, value.Bottom }; }
        }

        /// <summary>
        /// The banner's text; its Tag holds the link that a click opens.
        /// </summary>
        public TextBlock GetTextBlock(string name)
        {
            TextBlock tb = new TextBlock();
            tb.Name = name;
            tb.Text = Text;
            tb.Tag = Link;
            tb.FontSize = FontSize;
            tb.Foreground = new SolidColorBrush(Foreground);
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Cursor = System.Windows.Input.Cursors.Hand;
            return tb;
        }
    }
}
