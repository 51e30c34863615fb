// Stand-in for Android.Views.Window: the activity's window keeps its flags, status-bar colour and the
// light/dark status-bar appearance the app sets.
using System;
using Android.Graphics;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    [Flags]
    public enum WindowInsetsControllerAppearance
    {
        LightStatusBars = 8,
    }

    public interface IWindowInsetsController
    {
        int SystemBarsAppearance { get; }

        void SetSystemBarsAppearance(int appearance, int mask);
    }

    public class Window : Java.Lang.Object
    {
        public Window(Android.Content.Context context)
        {
            DecorView = new ViewGroup(context);
            DecorView.Layout(0, 0, StandIn.Phone.WidthPixels, StandIn.Phone.HeightPixels);
        }

        /// <summary>The window's top view: the screen's whole area; the app's content sits in it.</summary>
        public ViewGroup DecorView { get; }

        public WindowManagerFlags Flags { get; private set; }

        public int StatusBarColor { get; private set; }

        public IWindowInsetsController InsetsController { get; } = new InsetsControllerState();

        public void SetStatusBarColor(Color color)
        {
            // The colour is stored whatever the flags are, while on Android it shows only with
            // DrawsSystemBarBackgrounds set and TranslucentStatus cleared.
            StatusBarColor = color.ToArgb();
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        private class InsetsControllerState : Java.Lang.Object, IWindowInsetsController
        {
            public int SystemBarsAppearance { get; private set; }

            public void SetSystemBarsAppearance(int appearance, int mask)
            {
                SystemBarsAppearance = (SystemBarsAppearance & ~mask) | (appearance & mask);
            }
        }
    }
}
