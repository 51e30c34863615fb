/*
 * Renders TitleLabel elements with the standard Android label renderer, then gives the native text
 * view the TitleLabelStyle text appearance each time a new element is attached.
 */
using Android.Content;
using App2.Droid.Renderers;
using App2.Views;
using App2.Views.NavigationBar;
using AView = Android.Views.View;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(TitleLabel), typeof(TitleLabelRenderer))]
namespace App2.Droid.Renderers
{
    public class TitleLabelRenderer : LabelRenderer
    {
        public TitleLabelRenderer(Context context) : base(context)
        {

        }
        /// <summary>
        /// This also runs when an element is detached; NewElement is then null, so the style is
        /// left untouched.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Must follow base.OnElementChanged, which creates Control. TitleLabelStyle is
                // reapplied for every newly attached element.
                Control.SetTextAppearance(Resource.Style.TitleLabelStyle);
            }
        }
    }
}
