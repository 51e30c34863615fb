/*
 * Replaces the default page-change animation of a Forms tabbed page on Android. After the base
 * renderer builds its views, it locates the native ViewPager and TabLayout. It then installs a
 * transformer that keeps page content still while the pager moves. A recursive child search is
 * also provided for finding views of a given type.
 */
using Android.Content;
using Android.Views;
using Android.Animation;
using AndroidX.ViewPager.Widget;
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms.Platform.Android;
using App2.Droid.Renderers;
using StackLayout = Xamarin.Forms.StackLayout;
using View = Android.Views.View;
using Google.Android.Material.Tabs;
using AViewgroup = Android.Views.ViewGroup;
using Java.Lang;
using App2.Views;
using Xamarin.Forms;
using Java.Interop;
using Android.Runtime;

[assembly: ExportRenderer(typeof(CustomTabbedPage), typeof(CustomTabbedPageRenderer))]
namespace App2.Droid.Renderers
{
    public class CustomTabbedPageRenderer : TabbedPageRenderer
    {
        ViewPager viewPager;
        TabLayout tabLayout;

        public CustomTabbedPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);


            // Only the direct children of the renderer's first child are scanned; the last
            // ViewPager and TabLayout seen are kept.
            AViewgroup viewGroup = (AViewgroup)GetChildAt(0);

            for (int i = 0; i < viewGroup.ChildCount; i++)
            {
                View view = viewGroup.GetChildAt(i);

                if (view is ViewPager)
                {
                    viewPager = (ViewPager)view;
                }
                else if (view is TabLayout)
                {
                    tabLayout = (TabLayout)view;
                }
            }



            // The true argument draws pages in reverse order, so later pages are drawn beneath
            // earlier ones.
            viewPager.SetPageTransformer(true, new NoAnimationPageTransformer());
        }





        /// <summary>
        /// Depth-first search that returns the first view of type T, checking each child before
        /// descending into it; null input, an empty group or no match all yield null.
        /// </summary>
        T FindChildOfType<T>(AViewgroup viewGroup) where T : View
        {
            if (viewGroup == null || viewGroup.ChildCount == 0)
            {
                return null;
            }

            for (int i = 0; i < viewGroup.ChildCount; i++)
            {
                View child = viewGroup.GetChildAt(i);

                T requestedTypeChild = child as T;

                if (requestedTypeChild != null)
                {
                    return requestedTypeChild;
                }

                if (child is AViewgroup)
                {
                    T foundType = FindChildOfType<T>((AViewgroup)child);
                    if (foundType != null)
                    {
                        return foundType;
                    }
                }
            }

            return null;
        }

        public class NoAnimationPageTransformer : Java.Lang.Object, ViewPager.IPageTransformer
        {
            public void TransformPage(View view, float position)
            {
                // Both signs reduce to ScrollX = width × position. For width 1000 and position
                // −0.25, ScrollX is −250, which cancels the pager's 250 px offset so the content
                // appears not to slide.
                if (position < 0)
                {
                    view.ScrollX = (int)(view.Width * position);
                }

                if (position > 0)
                {
                    view.ScrollX = -(int)(view.Width * -position);
                }

                if (position == 0)
                {
                    view.ScrollX = 0;
                }
            }
        }
    }
}
