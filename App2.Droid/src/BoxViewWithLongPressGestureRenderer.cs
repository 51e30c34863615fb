/*
 * Native renderer for the long-press box view that turns the Android view's Click and LongClick
 * events into the element's press and long-press events.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BoxViewWithLongPressGestureRenderer = App2.Droid.BoxViewWithLongPressGestureRenderer;

[assembly: ExportRenderer(typeof(App2.Views.BoxViewWithLongPressGesture), typeof(BoxViewWithLongPressGestureRenderer))]
namespace App2.Droid
{
    public class BoxViewWithLongPressGestureRenderer : BoxRenderer
    {
        public BoxViewWithLongPressGestureRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            // Handlers are wired only when there was no previous element, so a later element
            // change does not subscribe a second pair to the same native view.
            if (e.OldElement == null)
            {
                LongClick += (s, a) =>
                {
                    (Element as App2.Views.BoxViewWithLongPressGesture).RaiseLongPressEvent();
                };
                
                Click += (s, a) =>
                {
                    (Element as App2.Views.BoxViewWithLongPressGesture).RaisePressEvent();
                };
            }
        }
    }
}
