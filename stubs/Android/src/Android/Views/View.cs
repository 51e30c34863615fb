// Stand-in for Android.Views.View and ViewGroup: a view keeps what the app sets on it (padding, background,
// outline, scroll, flags) and raises Click/LongClick when the touchscreen (StandIn host) presses it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private ViewTreeObserver viewTreeObserver;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public ViewGroup Parent { get; internal set; }

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent != null)
                {
                    view = view.Parent;
                }
                return view;
            }
        }

        /// <summary>
        /// Every view in a tree shares its root's observer here, while in Android a view that is
        /// not attached gets its own observer, merged into the window's when it is attached.
        /// </summary>
        public ViewTreeObserver ViewTreeObserver => RootView == this ? viewTreeObserver ?? (viewTreeObserver = new ViewTreeObserver()) : RootView.ViewTreeObserver;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>A finger's tap: raises Click; false when nothing listens (the view does not take taps).</summary>
        public bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A finger's long press: raises LongClick; false when nothing listens.</summary>
        public bool PerformLongClick()
        {
            if (LongClick == null)
            {
                return false;
            }
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Places the view (pixels, relative to its parent), as a layout pass does.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
            if (OutlineProvider != null)
            {
                OutlineProvider.GetOutline(this, Outline);
            }
        }

        public Drawable Background { get; set; }

        public int BackgroundResource { get; private set; }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackgroundResource(int resid)
        {
            // Only the id is kept and Background is left as it was, whereas Android loads the
            // resource's drawable and makes it the background.
            BackgroundResource = resid;
        }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        private ViewOutlineProvider outlineProvider;

        public ViewOutlineProvider OutlineProvider
        {
            get => outlineProvider;
            set
            {
                outlineProvider = value;
                value?.GetOutline(this, Outline);
            }
        }

        /// <summary>The outline the provider last gave.</summary>
        public Outline Outline { get; } = new Outline();

        public bool ClipToOutline { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public int ScrollX { get; set; }

        public bool WillNotDraw { get; private set; }

        public void SetWillNotDraw(bool willNotDraw)
        {
            WillNotDraw = willNotDraw;
        }

        /// <summary>How often the view asked to be redrawn.</summary>
        public int InvalidateCount { get; private set; }

        public void Invalidate()
        {
            // Nothing is redrawn; the call only adds to the count, whereas Android schedules a
            // redraw of the view.
            InvalidateCount++;
        }

        /// <summary>The part of the screen the window shows: the screen less the status bar and the keyboard.</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Set(0, StandIn.Phone.StatusBarHeightPixels, StandIn.Phone.WidthPixels, StandIn.Phone.HeightPixels - StandIn.Phone.KeyboardHeightPixels);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public void AddView(View child)
        {
            // A child that already has a parent is moved here, while Android's addView throws
            // IllegalStateException for such a child until it is removed from its parent.
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public abstract void GetOutline(View view, Outline outline);
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            listeners.Add(listener);
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim)
        {
            listeners.Remove(victim);
        }

        /// <summary>Tells the listeners a layout pass ended (the screen calls it after laying out the window).</summary>
        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in listeners.ToArray())
            {
                listener.OnGlobalLayout();
            }
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 0x2000,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
    }
}

namespace Android.Views.InputMethods
{
    internal static class Namespace
    {
    }
}
