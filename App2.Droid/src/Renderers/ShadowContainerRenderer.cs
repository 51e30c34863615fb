/*
 * Gives each ShadowContainer's native view group the shadow_bck drawable resource as its
 * background whenever a new element is attached.
 */
using Android.Content;
using App2.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using AFrame = Android.Widget.FrameLayout;

[assembly: ExportRenderer(typeof(App2.UserControles.ShadowContainer), typeof(ShadowContainerRenderer))]
namespace App2.Droid.Renderers
{
    public class ShadowContainerRenderer : VisualElementRenderer<StackLayout>
    {
        public ShadowContainerRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                this.ViewGroup.SetBackgroundResource(Resource.Drawable.shadow_bck);
            }

        }

    }
}
