/*
 * Shows a stream container kept on the shared view, so one FrameLayout outlives renderer
 * instances.
 */
using App2.Droid;
using Xamarin.Forms;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

[assembly: ExportRenderer(typeof(App2.Views.VideoStreamView), typeof(VideoStreamViewRenderer))]
namespace App2.Droid
{
    public class VideoStreamViewRenderer : ViewRenderer<App2.Views.VideoStreamView, FrameLayout>
    {
        public VideoStreamViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<App2.Views.VideoStreamView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                // A new layout is made only when none is stored or its Java peer is gone, shown by
                // a zero Handle.
                if (Element.StreamContainer == null || ((FrameLayout)Element.StreamContainer).Handle == System.IntPtr.Zero)
                {
                    Element.StreamContainer = new FrameLayout(Context);
                }

                var fl = (FrameLayout)Element.StreamContainer;
                (fl.Parent as Android.Views.ViewGroup)?.RemoveView(fl);
                SetNativeControl(fl);

                SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
