// Stand-in for Android.Widget: text views, buttons, frames and toasts, keeping what the app sets on them.
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;

        /// <summary>The style resource last applied with SetTextAppearance.</summary>
        public int TextAppearance { get; private set; }

        /// <summary>
        /// Only the id is kept here; Android applies the style's text attributes, such as size and
        /// colour.
        /// </summary>
        public void SetTextAppearance(int resId)
        {
            TextAppearance = resId;
        }

        public float ShadowRadius { get; private set; }
        public float ShadowDx { get; private set; }
        public float ShadowDy { get; private set; }
        public Color ShadowColor { get; private set; }

        public void SetShadowLayer(float radius, float dx, float dy, Color color)
        {
            ShadowRadius = radius;
            ShadowDx = dx;
            ShadowDy = dy;
            ShadowColor = color;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast: shown on the phone (StandIn.Phone.Toasts) when Show is called.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// This stub ignores context and duration; on Android, duration sets how long the toast
        /// stays up.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            StandIn.Phone.Toasts.Add(text);
        }
    }
}

namespace Android.Widget.Inline
{
    internal static class Namespace
    {
    }
}
