/*
 * Renders OTPAutoFillEntry exactly as a borderless entry, since nothing is added to
 * BorderlessEntryRenderer.
 */
using App2.Droid;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(App2.Views.OTPAutoFillEntry), typeof(OTPAutoFillEntryRenderer))]
namespace App2.Droid
{
    internal class OTPAutoFillEntryRenderer : BorderlessEntryRenderer
    {
        public OTPAutoFillEntryRenderer(Android.Content.Context context) : base(context)
        {
        }
    }
}
