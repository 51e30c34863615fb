// Stand-in for the AndroidX and Material bindings 003 uses: AppCompatActivity, NotificationManagerCompat,
// ViewCompat, ViewPager, TabLayout, BottomNavigationView.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        /// <summary>The app's notification switch in the phone's settings.</summary>
        public bool AreNotificationsEnabled()
        {
            return StandIn.Phone.NotificationsEnabled;
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackground(Android.Views.View view, Drawable background)
        {
            view.Background = background;
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    /// <summary>Shows one of its pages (children) at a time; switching runs the page transformer over each page.</summary>
    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context)
        {
        }

        public IPageTransformer PageTransformer { get; private set; }

        public int CurrentItem { get; private set; }

        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer)
        {
            PageTransformer = transformer;
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            CurrentItem = item;
            for (int i = 0; i < ChildCount; i++)
            {
                PageTransformer?.TransformPage(GetChildAt(i), i - item);
            }
        }

        public interface IPageTransformer
        {
            void TransformPage(Android.Views.View page, float position);
        }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : ViewGroup
    {
        public TabLayout(Context context) : base(context)
        {
        }

        /// <summary>The tab titles, in order.</summary>
        public List<string> Tabs { get; } = new List<string>();
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : ViewGroup
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }

        /// <summary>0 auto, 1 selected only, 2 labeled, -1 unlabeled.</summary>
        public int LabelVisibilityMode { get; set; } = -1;

        public List<string> Tabs { get; } = new List<string>();
    }
}
