/*
 * Raises or resizes the given Forms elements while the Android soft keyboard is showing. Init
 * hooks a listener onto the activity's decor view. On each global layout pass the listener
 * compares the window's visible frame with the full root height. It then either slides every
 * element up by the keyboard height or grows each element's HeightRequest. Clear detaches the
 * listener so Init can run again.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Widget.Inline;
using App2;
using App2.Droid;
using App2.Helpers;
using App2.UserControles;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.Helpers.KeyboardManager))]
namespace App2.Droid.Helpers
{
    public class KeyboardManager : IKeyboardManager
    {
        /// <summary>
        /// Guards Init and Clear, so a repeated Init is ignored (its new arguments included) until
        /// Clear has run.
        /// </summary>
        bool _isInitialized;
        Android.Views.View activityRootView;
        List<VisualElement> visualElementList;
        CustomGlobalLayoutListener listener;

        public void Init(List<VisualElement> visualElementList, Adjustment adjustment, double? collapsedHeight = null)
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            this.visualElementList = visualElementList;
            // The decor view spans the whole window, so the visible display frame measured from it
            // shrinks when the keyboard covers part of the screen.
            activityRootView = MainActivity.Instance.Window.DecorView;


            listener = new CustomGlobalLayoutListener(activityRootView, visualElementList, adjustment, collapsedHeight);
            activityRootView.ViewTreeObserver.AddOnGlobalLayoutListener(listener);
        }

        public void Clear()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Resetting the flag after removal lets a later Init attach a fresh listener with new
            // elements and settings.
            activityRootView.ViewTreeObserver.RemoveOnGlobalLayoutListener(listener);
            _isInitialized = false;

        }

        public class CustomGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            Adjustment adjustment;
            /// <summary>
            /// Baseline gap in dp between root height and visible frame, caused by system bars
            /// rather than the keyboard; it is subtracted from every later measurement.
            /// </summary>
            int statusBarHeight;
            readonly Android.Views.View activityRootView;
            readonly List<VisualElement> visualElementList;
            double? collapsedHeight;
            public CustomGlobalLayoutListener(Android.Views.View activityRootView, List<VisualElement> visualElementList, Adjustment adjustment, double? collapsedHeight)
            {
                this.activityRootView = activityRootView;
                this.visualElementList = visualElementList;
                this.adjustment = adjustment;
                this.collapsedHeight = collapsedHeight;

                // Taken at construction, when the keyboard is normally hidden; if the window is
                // not laid out yet this can be 0, and the first layout pass then supplies it.
                statusBarHeight = GetHeightDiff();
            }

            public void OnGlobalLayout()
            {
                var heightDiff = GetHeightDiff();

                // The first pass with a zero baseline only records it and moves nothing.
                if (statusBarHeight == 0)
                {
                    statusBarHeight = heightDiff;
                    return;
                }

                // Example: root 800 dp and visible 776 dp give baseline 24; with the keyboard open
                // the visible frame is 476 dp, so 324 − 24 = 300 dp of keyboard.
                heightDiff = heightDiff - statusBarHeight;

                // A gap of 100 dp or less is treated as bar or layout noise rather than a
                // keyboard, which resets the elements to their rest state.
                bool visible = heightDiff > 100;
                var h = visible ? heightDiff : 0;

                for (int i = 0; i < visualElementList.Count; i++)
                {
                    var visualElememt = visualElementList.ElementAt(i);

                    // Pan mode animates each element up by h over 100 ms and back to 0 when
                    // hidden. Other modes set the height to collapsedHeight plus the keyboard
                    // height, or collapsedHeight alone, so a collapsed height must be supplied.
                    if (adjustment == Adjustment.PanWithKeyboard)
                        visualElememt.TranslateTo(0, -1 * h, 100);
                    else
                        visualElememt.HeightRequest = visible ? (collapsedHeight.Value + heightDiff) : collapsedHeight.Value;

                }
            }

            private int GetHeightDiff()
            {
                var r = new Android.Graphics.Rect();
                activityRootView.GetWindowVisibleDisplayFrame(r);

                // Pixel difference converted to dp and truncated; e.g. 660 px at density 2.75
                // gives 240.
                return (int)((activityRootView.RootView.Height - r.Height()) / MainActivity.Instance.Resources.DisplayMetrics.Density);
            }
        }


    }
}
