/*
 * Clips a RoundedStackLayout's native view to a rounded rectangle. The constructor turns on
 * outline clipping, and on attach an outline provider is installed with the element's corner
 * radius converted from dp to pixels. The provider then supplies the outline on every pass.
 */
using Android.Graphics;
using Android.Views;
using System;
using Xamarin.Forms.Platform.Android;
using App2.Views;
using Xamarin.Forms;
using App2.Droid.Renderers;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(RoundedStackLayout), typeof(RoundedStackLayoutRenderer))]
namespace App2.Droid.Renderers
{
    public class RoundedStackLayoutRenderer : VisualElementRenderer<RoundedStackLayout>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<RoundedStackLayout> e)
        {
            base.OnElementChanged(e);

            // The provider is set only on first attach and keeps that radius afterwards.
            if (e.OldElement == null && Element != null)
            {
                try
                {
                    ViewGroup.OutlineProvider = new RoundedOutlineProvider(Element.CornerRadius);
                }
                catch (System.Exception)
                {

                }

            }
        }
        public RoundedStackLayoutRenderer(Android.Content.Context context) : base(context)
        {
            // Without this flag the outline would shape only the shadow and would not clip the
            // children.
            ViewGroup.ClipToOutline = true;
        }
        private class RoundedOutlineProvider : ViewOutlineProvider
        {
            private readonly double _radius;

            public RoundedOutlineProvider(double radius)
            {
                // Example: a CornerRadius of 10 at density 3 gives a 30 px corner.
                _radius = radius * MainActivity.Instance.Resources.DisplayMetrics.Density;
            }

            public override void GetOutline(View view, Outline outline)
            {
                // The outline covers the view's full current size, so it follows resizes.
                outline?.SetRoundRect(0, 0, view.Width, view.Height, (float)_radius);
            }
        }
    }
}
