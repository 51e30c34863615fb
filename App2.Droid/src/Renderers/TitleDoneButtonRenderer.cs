/*
 * Styles the native text view of every TitleDoneButton with the TitleDoneButton text appearance
 * style once an element is attached.
 */
using Android.Content;
using App2.Droid.Renderers;
using App2.Views;
using AView = Android.Views.View;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(TitleDoneButton), typeof(TitleDoneButtonRenderer))]
namespace App2.Droid.Renderers
{
    public class TitleDoneButtonRenderer : LabelRenderer
    {
        public TitleDoneButtonRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Control is the native TextView built by the base LabelRenderer.
                Control.SetTextAppearance(Resource.Style.TitleDoneButton);
            }
        }
    }
}
