/*
 * Shows the element's document in the pdf.js viewer bundled with the app's assets.
 */
using System;
using System.Net;
using App2.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(DisplayPDF.Droid.CustomWebViewRenderer))]
namespace DisplayPDF.Droid
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var customWebView = Element as PdfWebView;
                // Lets the viewer, running from a file URL, fetch documents from other origins.
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                // Encoding stops & or ? in the address from splitting the viewer's query.
                Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(customWebView.Uri)}");
            }
        }
    }
}
