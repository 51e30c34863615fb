// Stand-in for Xamarin.Forms.Platform.Android's WebViewRenderer and FormsWebViewClient: the Forms web view
// shown in a stand-in Android web view; page loads become the element's Navigating/Navigated events, and
// the element's scripts run in the Android web view.
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((IWebViewController)e.OldElement).EvaluateJavaScriptRequested -= EvaluateJavaScript;
            }
            if (e.NewElement != null)
            {
                ((IWebViewController)e.NewElement).EvaluateJavaScriptRequested += EvaluateJavaScript;
                if (Control == null)
                {
                    SetNativeControl(new AWebView(Context));
                    Control.SetWebViewClient(new FormsWebViewClient(this));
                }
                e.NewElement.Source?.Load(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Element.Source?.Load(this);
            }
        }

        private Task<string> EvaluateJavaScript(string script)
        {
            return Task.FromResult(Control.EvaluateJavascript(script));
        }

        public void LoadHtml(string html, string baseUrl)
        {
            Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);
        }

        public void LoadUrl(string url)
        {
            Control.LoadUrl(url);
        }
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        private readonly WebViewRenderer renderer;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            this.renderer = renderer;
        }

        private IWebViewController Controller => renderer.Element;

        public override void OnPageStarted(AWebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
            // Here a Navigating handler's Cancel does not stop the load, and Navigated below
            // always reports Success, unlike Xamarin.Forms.
            Controller?.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url));
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(AWebView view, string url)
        {
            Controller?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
            base.OnPageFinished(view, url);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    using global::Android.Views;
    using AndroidX.ViewPager.Widget;
    using Google.Android.Material.BottomNavigation;
    using Google.Android.Material.Tabs;
    using AndroidSpecific = Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

    /// <summary>Tabs: its first child holds the pager (the tab pages' views) and the tab bar, at the top
    /// (TabLayout) or, when the page asks for it, at the bottom (BottomNavigationView). The screen shows
    /// the tabs' titles from the Forms page.</summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        private ViewPager pager;

        public TabbedPageRenderer(Context context) : base(context)
        {
        }

        internal override ViewGroup ChildContainer => pager ?? (ViewGroup)this;

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && pager == null)
            {
                var layout = new ViewGroup(Context);
                pager = new ViewPager(Context);
                layout.AddView(pager);
                layout.AddView(AndroidSpecific.TabbedPage.GetToolbarPlacement(e.NewElement) == AndroidSpecific.ToolbarPlacement.Bottom
                    ? new BottomNavigationView(Context) : (ViewGroup)new TabLayout(Context));
                AddView(layout);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(TabbedPage.CurrentPage))
            {
                pager.SetCurrentItem(Element.Children.IndexOf(Element.CurrentPage), false);
            }
        }
    }
}
