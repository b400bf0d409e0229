// Stand-in for Android.Graphics(.Drawables(.Shapes)): colours with Android's parsing and hue, paints and
// drawables as plain values (nothing is drawn on a headless device).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private static readonly Dictionary<string, uint> s_names = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            ["black"] = 0xFF000000, ["darkgray"] = 0xFF444444, ["gray"] = 0xFF888888, ["lightgray"] = 0xFFCCCCCC,
            ["white"] = 0xFFFFFFFF, ["red"] = 0xFFFF0000, ["green"] = 0xFF00FF00, ["blue"] = 0xFF0000FF,
            ["yellow"] = 0xFFFFFF00, ["cyan"] = 0xFF00FFFF, ["magenta"] = 0xFFFF00FF, ["aqua"] = 0xFF00FFFF,
            ["fuchsia"] = 0xFFFF00FF, ["darkgrey"] = 0xFF444444, ["grey"] = 0xFF888888, ["lightgrey"] = 0xFFCCCCCC,
            ["lime"] = 0xFF00FF00, ["maroon"] = 0xFF800000, ["navy"] = 0xFF000080, ["olive"] = 0xFF808000,
            ["purple"] = 0xFF800080, ["silver"] = 0xFFC0C0C0, ["teal"] = 0xFF008080
        };

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        private Color(uint argb) : this((int)((argb >> 16) & 0xFF), (int)((argb >> 8) & 0xFF), (int)(argb & 0xFF), (int)(argb >> 24))
        {
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color White => new Color(0xFFFFFFFF);
        public static Color Black => new Color(0xFF000000);
        public static Color Transparent => new Color(0u);

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        // "#RRGGBB", "#AARRGGBB" or one of Android's colour names.
        public static Color ParseColor(string colorString)
        {
            // A null string falls through to the IllegalArgumentException below, whereas Android's
            // parseColor throws a NullPointerException for null.
            if (colorString != null && colorString.StartsWith("#")
                && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return new Color(colorString.Length == 7 ? value | 0xFF000000 : value);
            }
            if (colorString != null && s_names.TryGetValue(colorString, out var named))
            {
                return new Color(named);
            }
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        // HSV hue in degrees, 0 to 360.
        public float GetHue()
        {
            float r = R / 255f, g = G / 255f, b = B / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            float delta = max - min;
            if (delta == 0)
            {
                return 0;
            }
            float hue = max == r ? (g - b) / delta : max == g ? 2 + (b - r) / delta : 4 + (r - g) / delta;
            hue *= 60;
            return hue < 0 ? hue + 360 : hue;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public Style CurrentStyle { get; private set; } = Style.Fill;

        public void SetStyle(Style style)
        {
            CurrentStyle = style;
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
        }
    }

    public sealed class PorterDuff
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcOver = new Mode();
            public static readonly Mode SrcIn = new Mode();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Color? FilterColor { get; private set; }

        /// <summary>
        /// The mode is ignored and only the colour is kept; Android instead tints what the drawable
        /// draws by blending that colour with the given mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            FilterColor = color;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape)
        {
            Shape = shape;
        }

        public Shapes.Shape Shape { get; }
        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}
