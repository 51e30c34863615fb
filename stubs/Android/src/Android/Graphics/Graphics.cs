// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, rectangles, outlines and the
// drawables the app sets as backgrounds, kept as values.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Transparent => new Color(0);

        public int ToArgb()
        {
            return argb;
        }

        /// <summary>Parses #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return new Color(colorString.Length == 7 ? unchecked((int)(0xFF000000 | value)) : unchecked((int)value));
            }
            // Colour names such as red, which Android's parseColor accepts, end here with
            // ArgumentException; only the two hex forms parse in this stub.
            throw new ArgumentException("Unknown color: " + colorString);
        }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect()
        {
        }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }

    public class Outline : Java.Lang.Object
    {
        public Rect Rect { get; } = new Rect();

        public float Radius { get; private set; }

        public void SetRoundRect(int left, int top, int right, int bottom, float radius)
        {
            Rect.Set(left, top, right, bottom);
            Radius = radius;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable(Orientation orientation, int[] colors)
        {
            GradientOrientation = orientation;
            Colors = colors;
        }

        public Orientation GradientOrientation { get; }

        public int[] Colors { get; }

        public sealed class Orientation : Java.Lang.Object
        {
            private Orientation()
            {
            }

            public static Orientation LeftRight { get; } = new Orientation();
            public static Orientation TopBottom { get; } = new Orientation();
            public static Orientation BlTr { get; } = new Orientation();
            public static Orientation TlBr { get; } = new Orientation();
        }
    }
}
