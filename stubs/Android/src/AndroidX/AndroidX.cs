// Stand-in for the AndroidX and Material bindings 003 uses: AppCompatActivity, NotificationManagerCompat,
// ViewCompat, ViewPager, TabLayout, BottomNavigationView.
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

        private IPageTransformer pageTransformer;

        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer)
        {
            pageTransformer = transformer;
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                pageTransformer?.TransformPage(GetChildAt(i), i - item);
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
    }
}
