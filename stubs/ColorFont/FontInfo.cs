// Stand-in for the ColorFont library's FontInfo: a font with a colour. It is kept inside
// BinaryFormatter blobs, so it holds plain values and rebuilds the WPF objects when asked.
using System;
using System.Windows;
using System.Windows.Media;

namespace ColorFont
{
    [Serializable]
    public class FontInfo
    {
        private readonly string familyName;
        private readonly double size;
        private readonly string style;
        private readonly int stretch;
        private readonly int weight;
        private readonly byte a, r, g, b;

        public FontInfo(FontFamily family, double size, FontStyle style, FontStretch stretch, FontWeight weight, SolidColorBrush brushColor)
        {
            familyName = family.Source;
            this.size = size;
            this.style = style.ToString();
            this.stretch = stretch.ToOpenTypeStretch();
            this.weight = weight.ToOpenTypeWeight();
            Color c = brushColor.Color;
            a = c.A;
            r = c.R;
            g = c.G;
            b = c.B;
        }

        public FontFamily Family => new FontFamily(familyName);

        public double Size => size;

        public FontStyle Style => (FontStyle)new FontStyleConverter().ConvertFromInvariantString(style);

        public FontStretch Stretch => FontStretch.FromOpenTypeStretch(stretch);

        public FontWeight Weight => FontWeight.FromOpenTypeWeight(weight);

        public Color Color => Color.FromArgb(a, r, g, b);

        public SolidColorBrush BrushColor => new SolidColorBrush(Color);
    }
}
