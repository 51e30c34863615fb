/*
 * Hosts the shared ExtendedWebView in a native Android WebView. On attach, OnElementChanged
 * subscribes to LeavePageEvent and sets the WebView settings and clients. It can register the
 * jsBridge interface and inject helper script into inline HTML, then loads the element's Url by
 * POST or GET. An element swap or disposal runs CleanupResources to undo that setup.
 */
using Android.Content;
using Android.Webkit;
using Java.Interop;
using System.Text;
using App2.Droid;
using Java.Lang;
using Android.App;
using System;
using Xamarin.Forms;
using Android.Views;
using Object = Java.Lang.Object;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration;

[assembly: ExportRenderer(typeof(App2.ExtendedWebView), typeof(ExtendedWebViewRenderer))]
namespace App2.Droid
{
    public class ExtendedWebViewRenderer : WebViewRenderer
    {
        public ExtendedWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                CleanupResources(e.OldElement as ExtendedWebView);
            }
            
            if (e.NewElement != null)
            {
                var extendedWebViewNew = e.NewElement as ExtendedWebView;
                extendedWebViewNew.LeavePageEvent += ExtendedWebView_LeavePage;

                Control.Settings.MediaPlaybackRequiresUserGesture = false;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                // The chrome client is built from MainActivity.Instance, so the activity must
                // already be assigned before any of these web views is rendered.
                Control.Settings.SetSupportMultipleWindows(extendedWebViewNew.SupportMultipleWindows);

                var webViewClient = new ExtendedWebViewClient(this, extendedWebViewNew);
                Control.SetWebViewClient(webViewClient);
                Control.SetWebChromeClient(new ExtendedWebChromeClient(MainActivity.Instance));

                // The name "jsBridge" is shared by AddJavascriptInterface, the injected script and
                // RemoveJavascriptInterface, so all three must change together.
                if (extendedWebViewNew.UseJavaScriptCallbacks)
                {
                    Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                    if (extendedWebViewNew.Source is HtmlWebViewSource HtmlWebViewSourceNew)
                    {
                        var html = HtmlWebViewSourceNew.Html;
                        // Adds the helpers after every literal "<head>" tag, so HTML without that
                        // exact tag gets none. Both send {name, args} as JSON.
                        // invoke4USAppFunction wraps the bridge's synchronous result in a resolved
                        // Promise so page code can await it.
                        html = html.Replace("<head>", $"<head><script>\r\n" +
                                                       $"                            function invoke4USAppAction(name, args){{\r\n" +
                                                       $"                                var dataFromJS = JSON.stringify({{ name: name, args: args }});\r\n" +
                                                       $"                                jsBridge.invokeAction(dataFromJS);\r\n" +
                                                       $"                            }}\r\n" +
                                                       $"                            function invoke4USAppFunction(name, args){{\r\n" +
                                                       $"                                var dataFromJS = JSON.stringify({{ name: name, args: args }});\r\n" +
                                                       $"                                let promise = new Promise(function(resolve, reject) {{\r\n" +
                                                       $"                                    resolve(jsBridge.invokeFunction(dataFromJS));\r\n" +
                                                       $"                                }});\r\n" +
                                                       $"                                return promise;\r\n" +
                                                       $"                            }}\r\n" +
                                                       $"                        </script>");
                        HtmlWebViewSourceNew.Html = html;
                    }
                }
            }

            // This runs on every element change. PostData wins: "a=1" is posted to Url as three
            // UTF-8 bytes. Without PostData, a non-null Url is loaded by GET, and with neither
            // nothing is loaded.
            if (Control != null && Element is ExtendedWebView currentElement)
            {
                if (currentElement.PostData != null)
                {
                    var postData = Encoding.UTF8.GetBytes(currentElement.PostData);
                    Control.PostUrl(currentElement.Url, postData);
                }
                else if (currentElement.Url != null)
                {
                    Control.LoadUrl(currentElement.Url);
                }
            }
        }

        /// <summary>
        /// Loading about:blank unloads whatever the current page is running.
        /// </summary>
        void ExtendedWebView_LeavePage(object sender, System.EventArgs e)
        {
            Control.LoadUrl("about:blank");
        }

        /// <summary>
        /// The bridge is removed only if it was added, and unsubscribing stops the element's event
        /// from keeping this renderer reachable.
        /// </summary>
        void CleanupResources(ExtendedWebView oldExtendedWebView)
        {
            if(oldExtendedWebView.UseJavaScriptCallbacks)
            {
                Control.RemoveJavascriptInterface("jsBridge");
            }
            oldExtendedWebView.LeavePageEvent -= ExtendedWebView_LeavePage;
            oldExtendedWebView.Cleanup();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanupResources(Element as ExtendedWebView);
            }

            base.Dispose(disposing);
        }
    }
}
