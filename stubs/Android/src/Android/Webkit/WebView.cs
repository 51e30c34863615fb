// Stand-in for Android.Webkit: a web view that keeps what the app loads into it (URL, POST body, HTML),
// its settings, clients and script bridges. There is no browser engine: a load runs the client's
// page-started/finished callbacks on the main loop; the touchscreen follows links (Navigate) and plays
// the page's script calls into a bridge (CallJavascriptInterface, off the main thread as on Android);
// the scripts the app runs in the page are kept (Scripts).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }

        bool IsForMainFrame { get; }

        string Method { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        public const string ResourceVideoCapture = "android.webkit.resource.VIDEO_CAPTURE";
        public const string ResourceAudioCapture = "android.webkit.resource.AUDIO_CAPTURE";

        private readonly string[] resources;

        public PermissionRequest(string[] resources)
        {
            this.resources = resources;
        }

        public string[] GetResources()
        {
            return resources;
        }

        /// <summary>What the app answered: the granted resources, or null until it grants; Denied once it denies.</summary>
        public string[] Granted { get; private set; }

        public bool Denied { get; private set; }

        public void Grant(string[] resources)
        {
            Granted = resources;
        }

        public void Deny()
        {
            Denied = true;
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool SupportMultipleWindows { get; private set; }

        public void SetSupportMultipleWindows(bool support)
        {
            SupportMultipleWindows = support;
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request)
        {
            request.Deny();
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
#pragma warning disable CS0612
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
#pragma warning restore CS0612
        }

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }
    }

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The page loaded last (its URL, the POST body sent with it, the HTML loaded as data).</summary>
        public string Url { get; private set; }

        public byte[] PostData { get; private set; }

        public string Html { get; private set; }

        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();

        public WebChromeClient WebChromeClient { get; private set; } = new WebChromeClient();

        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        /// <summary>The scripts the app ran in the page since it loaded, in order.</summary>
        public List<string> Scripts { get; } = new List<string>();

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        public void AddJavascriptInterface(Java.Lang.Object @object, string name)
        {
            JavascriptInterfaces[name] = @object;
        }

        public void RemoveJavascriptInterface(string name)
        {
            JavascriptInterfaces.Remove(name);
        }

        public void LoadUrl(string url)
        {
            Load(url, null, null);
        }

        public void PostUrl(string url, byte[] postData)
        {
            Load(url, postData, null);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Load(baseUrl ?? "about:blank", null, data);
        }

        private void Load(string url, byte[] postData, string html)
        {
            Url = url;
            PostData = postData;
            Html = html;
            Scripts.Clear();
            StandIn.MainLoop.Post(() =>
            {
                if (Url == url)
                {
                    WebViewClient.OnPageStarted(this, url, null);
                    WebViewClient.OnPageFinished(this, url);
                }
            });
        }

        /// <summary>The app runs a script in the page. No engine runs it: it is kept, and its value is JSON null,
        /// but for the height of a page loaded as HTML (document.body.scrollHeight): 20 for each 40 characters of its text.</summary>
        public string EvaluateJavascript(string script)
        {
            Scripts.Add(script);
            if (Html != null && script.Contains("document.body.scrollHeight"))
            {
                string text = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(Html, "<head>.*?</head>", "", System.Text.RegularExpressions.RegexOptions.Singleline), "<[^>]+>", "").Trim();
                return (20 * Math.Max(1, (text.Length + 39) / 40)).ToString();
            }
            return "null";
        }

        /// <summary>The page follows a link (a tap in it, or a redirect): the client may take it over, else it loads.</summary>
        public bool Navigate(string url)
        {
            if (WebViewClient.ShouldOverrideUrlLoading(this, new Request(url)))
            {
                return false;
            }
            LoadUrl(url);
            return true;
        }

        /// <summary>The page's script calls a bridge method (name.method(data)); returns what the method returned.</summary>
        public string CallJavascriptInterface(string name, string method, string data)
        {
            if (!JavascriptInterfaces.TryGetValue(name, out var bridge))
            {
                throw new InvalidOperationException("The page has no script object " + name);
            }
            var target = bridge.GetType().GetMethods()
                .FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
                    && (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name) == method);
            if (target == null)
            {
                throw new InvalidOperationException(name + " has no method " + method);
            }
            // Android calls a bridge method on a thread of its own, not the main one; the main loop runs meanwhile.
            var call = System.Threading.Tasks.Task.Run(() => target.Invoke(bridge, new object[] { data }) as string);
            while (!call.IsCompleted)
            {
                StandIn.MainLoop.Run(TimeSpan.FromMilliseconds(10));
            }
            return call.GetAwaiter().GetResult();
        }

        private class Request : IWebResourceRequest
        {
            public Request(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }

            public bool IsForMainFrame => true;

            public string Method => "GET";
        }
    }
}
