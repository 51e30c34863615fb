/*
 * Paints a two-colour linear gradient as the native background of a GradientColorStack. When the
 * element first attaches, the renderer copies its colours and direction, maps the direction to a
 * GradientDrawable orientation and sets the drawable as the view's background. Later property
 * changes update the stored values and request a redraw.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using App2.Droid.Renderers;
using App2.Views;
using Java.Nio;
using Java.Text;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(GradientColorStack), typeof(GradientColorStackRenderer))]
namespace App2.Droid.Renderers
{
    public class GradientColorStackRenderer : VisualElementRenderer<StackLayout>
    {
        private Color StartColor { get; set; }
        private Color EndColor { get; set; }
        private GradientColorDirection GradientColorDirection { get; set; }

        public GradientColorStackRenderer(Context context) : base(context)
        {
            // A fixed 5×5 px layout parameter object is assigned before the Forms layout takes
            // over the view's size.
            var layoutParams = new ViewGroup.LayoutParams(5, 5);
            LayoutParameters = layoutParams;
            // Views that are ViewGroups skip drawing by default, so this keeps draw and
            // invalidation passes active for this view.
            SetWillNotDraw(false);
        }
        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            // Runs only when an element is first attached, not when one element replaces another
            // or when it is detached.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            try
            {
                // The cast yields null for a plain StackLayout, and a failure anywhere in this
                // block leaves the background unchanged.
                GradientColorStack view = e.NewElement as GradientColorStack;
                StartColor = view.StartColor;
                EndColor = view.EndColor;
                GradientColorDirection = view.GradientColorDirection;


                GradientDrawable.Orientation orientation;

                switch (GradientColorDirection)
                {
                    case GradientColorDirection.Horizontal:
                        orientation = GradientDrawable.Orientation.LeftRight;
                        break;
                    case GradientColorDirection.Vertical:
                        orientation = GradientDrawable.Orientation.TopBottom;
                        break;
                    case GradientColorDirection.Diagonal:
                        // BlTr runs from bottom-left to top-right and TlBr from top-left to
                        // bottom-right; an unmapped direction throws and no background is set.
                        orientation = GradientDrawable.Orientation.BlTr;
                        break;
                    case GradientColorDirection.DiagonalReverse:
                        orientation = GradientDrawable.Orientation.TlBr;
                        break;
                    default:
                        throw new Exception("Unknown GradientColorDirection");
                }

                var gradientDrawable = new GradientDrawable(
                    orientation,
                    new int[] { StartColor.ToAndroid().ToArgb(), EndColor.ToAndroid().ToArgb() });

                ViewCompat.SetBackground(this, gradientDrawable);

            }
            catch (Exception)
            {
            }


        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each matching property updates only its stored value and invalidates the view; the
            // background drawable built at attach time is not rebuilt here.
            if (e.PropertyName == nameof(GradientColorStack.StartColor))
            {
                StartColor = (sender as GradientColorStack).StartColor;
                Invalidate();
                return;
            }

            if (e.PropertyName == nameof(GradientColorStack.EndColor))
            {
                EndColor = (sender as GradientColorStack).EndColor;
                Invalidate();
                return;
            }

            if (e.PropertyName == nameof(GradientColorStack.GradientColorDirection))
            {
                GradientColorDirection = (sender as GradientColorStack).GradientColorDirection;
                Invalidate();
            }
        }
    }
}
