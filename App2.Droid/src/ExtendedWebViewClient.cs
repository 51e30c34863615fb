/*
 * Extends the Forms web view client with behaviours driven by the extended web view element:
 * sizing its height to the page content, routing chosen links out of the web view, and reporting
 * errors for page and script requests. Height comes from a JavaScript scrollHeight query, retried
 * briefly when a page finishes and then re-read by a one-second timer started on the first page
 * start, both sharing lastHeight.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Webkit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace App2.Droid
{
    public class ExtendedWebViewClient : FormsWebViewClient
    {
        /// <summary>
        /// Element whose settings steer this client and whose HeightRequest it sets.
        /// </summary>
        private readonly ExtendedWebView _extendedWebView;
        private readonly ExtendedWebViewRenderer _renderer;

        /// <summary>
        /// Height last applied to the element; the timer compares against it to skip changes of one
        /// unit or less.
        /// </summary>
        private double lastHeight;
        /// <summary>
        /// Set on the first page start so only one resize timer is created per client, even across
        /// later navigations.
        /// </summary>
        private bool isTimerStarted;

        public ExtendedWebViewClient(ExtendedWebViewRenderer renderer, ExtendedWebView extendedWebView)
            : base(renderer)
        {
            _extendedWebView = extendedWebView;
            _renderer = renderer;
        }

        public async override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            try
            {
                if (_renderer != null)
                {
                    view.Settings.JavaScriptEnabled = true;
                    view.Settings.DomStorageEnabled = true;
                    if (_extendedWebView.DynamicSize)
                    {
                        // Up to 20 attempts 10 ms apart, until the body reports a height above 8,
                        // below which it counts as not laid out yet.
                        int count = 0;
                        while (count < 20)
                        {
                            count++;
                            try
                            {
                                // A non-numeric result throws and is ignored by the empty catch; a
                                // null result converts to 0 and fails the check.
                                double height = System.Convert.ToDouble(await _extendedWebView.EvaluateJavaScriptAsync("(function(){return document.body.scrollHeight;})()"));
                                if (height > 8)
                                {
                                    lastHeight = height;
                                    _extendedWebView.HeightRequest = height;
                                    break;
                                }
                            }
                            catch
                            {
                            }
                            await Task.Delay(10);
                        }
                    }
                }
                // Because the method awaits, the base Forms handling runs only after the height
                // loop ends.
                base.OnPageFinished(view, url);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message ?? "");
            }
        }

        public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            if (_extendedWebView.DynamicSize && !isTimerStarted)
            {
                isTimerStarted = true;
                // Each second the height is re-read on the main thread; returning true keeps the
                // timer repeating.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // The timer ends when the web view is destroyed.
                    if (view.Handle == IntPtr.Zero)
                    {
                        return false;
                    }
                    Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (_extendedWebView != null)
                        {
                            double currentHeight = 0;
                            try
                            {
                                currentHeight = System.Convert.ToDouble(await _extendedWebView.EvaluateJavaScriptAsync("(function(){return document.body.scrollHeight;})()"));
                            }
                            catch
                            { }
                            // Zero means no usable reading; e.g. with lastHeight 600, a reading of
                            // 600.5 changes nothing while 640 updates the request.
                            if (currentHeight != 0 && Math.Abs(lastHeight - currentHeight) > 1)
                            {
                                lastHeight = currentHeight;
                                _extendedWebView.HeightRequest = currentHeight;
                            }
                        }
                    });
                    // The field is readonly, so this stays true unless it was null from the start;
                    // the handle check ends the timer.
                    return _extendedWebView != null;
                });
            }
            base.OnPageStarted(view, url, favicon);
        }

        /// <summary>
        /// Older string-based overload: same order as below but with no allow matcher.
        /// </summary>
        [Obsolete]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            try
            {
                // The first registered action whose Url prefixes the link wins; returning true
                // stops the web view from loading it.
                var urlAction = _extendedWebView.UrlActionList?.FirstOrDefault(m => url.StartsWith(m.Url));
                if (urlAction != null)
                {
                    urlAction.Action();
                    return true;
                }

                if (url.StartsWith("tel:"))
                {
                    var dialer = new PhoneDialer();
                    // Substring(4) strips the tel: prefix, so tel:123 dials 123.
                    dialer.Dial(url.Substring(4), view);
                    return true;
                }
                else if (_extendedWebView.ExternalLaunchUrlPrefixList.Any(prefix => url.StartsWith(prefix)) || url.StartsWith("mailto"))
                {
                    Device.OpenUri(new Uri(url));
                    return true;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
            // Errors such as a null prefix list or an unparsable URI fall through to the base
            // handling.
            return base.ShouldOverrideUrlLoading(view, url);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var urlString = request.Url.ToString();
            try
            {
                var urlAction = _extendedWebView.UrlActionList?.FirstOrDefault(m => urlString.StartsWith(m.Url));
                var matchUrl = _extendedWebView.AllowedUrlMatcher;
                if(urlAction != null)
                {
                    urlAction.Action();
                    return true;
                }
                if (request.Url.Scheme == "tel")
                {
                    var dialer = new PhoneDialer();
                    dialer.Dial(urlString.Substring(4), view);
                    return true;
                }
                else if (matchUrl != null && matchUrl.Invoke(urlString, request.Url.Scheme, request.Url.Host))
                {
                    return false;
                }
                else if (_extendedWebView.ExternalLaunchUrlPrefixList.Any(prefix => urlString.StartsWith(prefix)) || request.Url.Scheme == "mailto")
                {
                    // OpenAsync is not awaited, so true is returned at once and a failed launch is
                    // not seen here.
                    Launcher.OpenAsync(new Uri(urlString));
                    return true;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
            return base.ShouldOverrideUrlLoading(view, request);
        }


        /// <summary>
        /// Counts a failed request as reportable only for http or https paths ending in .html or
        /// .js, the root, or a last segment without a dot; e.g. /app/login passes, /img/logo.png
        /// does not.
        /// </summary>
        private bool UrlLooksLikeJsOrHtml(Android.Net.Uri url)
        {
            var s = url.Scheme;
            if (s == "http" || s == "https")
            {
                var path = url.Path;
                var segs = url.PathSegments;
                if (path.EndsWith(".html") || path.EndsWith(".js") || path == "/" ||
                    (segs.Count > 0 && !segs.Last().Contains('.')))
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            if (_extendedWebView.OnHttpError != null && UrlLooksLikeJsOrHtml(request.Url))
            {
                _extendedWebView.OnHttpError(
                        new ExtendedWebView.WebViewHttpError
                        {
                            Url = request.Url.ToString(),
                            Status = errorResponse.StatusCode
                        }
                    );
            }
            base.OnReceivedHttpError(view, request, errorResponse);
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            if (_extendedWebView.OnLoadError != null && UrlLooksLikeJsOrHtml(request.Url))
            {
                _extendedWebView.OnLoadError(
                        new ExtendedWebView.WebViewLoadError
                        {
                            Url = request.Url.ToString()
                        }
                    );
            }
            base.OnReceivedError(view, request, error);
        }
    }
}
