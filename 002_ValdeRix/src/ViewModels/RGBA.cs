/*
 * Holds a colour as four separately settable, serializable byte channels, turns one into a WPF
 * SolidColorBrush on request, and compares two instances channel by channel rather than by
 * reference.
 */
using System;
using System.Windows.Media;

namespace ValdeRix.ViewModels {
    [Serializable]
    public class RGBA {
        public RGBA(byte r, byte g, byte b, byte a):this() {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public RGBA() {
        }

        public static SolidColorBrush GetSolidColor(RGBA rgba) {
            return new SolidColorBrush(new Color() { R = rgba.R, G = rgba.G, B = rgba.B, A = rgba.A });
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public bool IsEqual(RGBA obj) {
            return this.R == obj.R && this.G == obj.G && this.B == obj.B && this.A == obj.A;
        }
    }
}
