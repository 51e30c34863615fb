/*
 * Renders a Markdown string as HTML inside a web view, and builds a new web view each time the
 * body, background color or inverted flag changes. Each of those three property-changed handlers
 * calls SetWebView with the new value plus the current values of the other two, so every rebuild
 * reflects all three. SetWebView converts the Markdown with CommonMark, wraps it in a page that
 * links default.css, and leaves the stack layout holding just the new view. The page starts at
 * StartOpacity; MakeAppear fades it in, and MarkdownLoaded is raised once the web view's height
 * moves off its placeholder.
 */
using CommonMark;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarkdownView : ContentView
    {
        public static BindableProperty BodyProperty =
            BindableProperty.Create(
                nameof(Body),
                typeof(string),
                typeof(MarkdownView),
                defaultValue: "",
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: HandleBodyPropertyChanged);

        public static BindableProperty HtmlHexBackgroundColorProperty =
            BindableProperty.Create(
                nameof(HtmlHexBackgroundColor),
                typeof(string),
                typeof(MarkdownView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: HandleHtmlHexBackgroundColorPropertyChanged);

        public static BindableProperty InvertedColorsProperty =
            BindableProperty.Create(
                nameof(InvertedColors),
                typeof(bool),
                typeof(MarkdownView),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: HandleInvertedColorsPropertyChanged);

        /// <summary>
        /// OneWayToSource means the value set in the constructor is pushed out to a bound source
        /// rather than read from it: 1 on Android, where the page shows at once, and 0 elsewhere,
        /// where MakeAppear must fade it in.
        /// </summary>
        public static BindableProperty StartOpacityProperty =
            BindableProperty.Create(
                nameof(StartOpacity),
                typeof(double),
                typeof(MarkdownView),
                defaultValue: 0.0,
                defaultBindingMode: BindingMode.OneWayToSource);

        /// <summary>
        /// Holds the web view from the latest SetWebView call; it stays null until Body,
        /// HtmlHexBackgroundColor or InvertedColors is first changed.
        /// </summary>
        private ExtendedWebView extendedWebView;

        public MarkdownView()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                StartOpacity = 1;
            }
            else
            {
                StartOpacity = 0;
            }
        }

        public event EventHandler MarkdownLoaded;

        public string Body
        {
            get => (string)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        public string HtmlHexBackgroundColor
        {
            get => (string)GetValue(HtmlHexBackgroundColorProperty);
            set => SetValue(HtmlHexBackgroundColorProperty, value);
        }

        public bool InvertedColors
        {
            get => (bool)GetValue(InvertedColorsProperty);
            set => SetValue(InvertedColorsProperty, value);
        }

        public double StartOpacity
        {
            get => (double)GetValue(StartOpacityProperty);
            set => SetValue(StartOpacityProperty, value);
        }

        public async Task MakeAppear()
        {
            // A StartOpacity of 1 means the web view was created fully visible, so there is
            // nothing to fade.
            if (StartOpacity != 1)
            {
                // The 250 ms fade to full opacity is an animation on a UI element, so it is
                // dispatched to the main thread and awaited there.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await extendedWebView.FadeTo(1, 250);
                });
            }
        }

        private void SetWebView(string bodyIn, bool invertedColors = false, string hexBackgroundColor = null, double startOpacity = 0.0)
        {
            // Removing the previous web view keeps only the newest rendering in the layout.
            stackLayout.Children.Clear();

            var head = "\r\n<head>\r\n<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>\r\n<link rel='stylesheet' href='default.css' >";

            head += "\r\n</head>";

            // With invertedColors true and hexBackgroundColor "#202020" this yields <body
            // class='inverted' style='background-color:#202020'>; with the defaults both
            // attributes are empty strings.
            var bodyContent = $"\r\n<body class='{(invertedColors ? "inverted" : "")}' style='{(hexBackgroundColor != null ? $"background-color:{hexBackgroundColor}" : "")}'>" + CommonMarkConverter.Convert(bodyIn) + "</body>";
            var htmlString = "<html>" + head + bodyContent + "</html>";

            // The HeightRequest of 8 is a placeholder that ExtendedWebView_SizeChanged treats as
            // "not yet sized to content".
            extendedWebView = new ExtendedWebView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 640,
                HeightRequest = 8
            };

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            // The platform IBaseUrl service supplies the base URL against which the relative
            // default.css link is resolved.
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            // Assigning Html directly after the binding sets the generated page as the content
            // shown.
            htmlSource.Html = htmlString;

            extendedWebView.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            extendedWebView.Source = htmlSource;
            extendedWebView.BindingContextChanged += (sender, args) => htmlSource.BindingContext = htmlSource.BindingContext;
            extendedWebView.Opacity = startOpacity;

            extendedWebView.SizeChanged += this.ExtendedWebView_SizeChanged;

            stackLayout.Children.Add(extendedWebView);
        }

        /// <summary>
        /// All three handlers pass the instance's other current property values so a change to one
        /// never resets the others.
        /// </summary>
        static void HandleBodyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (MarkdownView)bindable;
            view.SetWebView((string)newValue, view.InvertedColors, view.HtmlHexBackgroundColor, view.StartOpacity);
        }

        static void HandleHtmlHexBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (MarkdownView)bindable;
            view.SetWebView(view.Body, view.InvertedColors, (string)newValue, view.StartOpacity);
        }

        static void HandleInvertedColorsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (MarkdownView)bindable;
            view.SetWebView(view.Body, (bool)newValue, view.HtmlHexBackgroundColor, view.StartOpacity);
        }

        private void ExtendedWebView_SizeChanged(object sender, EventArgs ev)
        {
            // While HeightRequest is still the placeholder 8 the content height has not been
            // applied, so nothing is raised; any other height raises MarkdownLoaded, which can
            // happen on more than one size change per page.
            if (extendedWebView.HeightRequest == 8) { return; }

            OnMarkdownLoaded(EventArgs.Empty);
        }

        /// <summary>
        /// Raises MarkdownLoaded with this view as sender; being protected virtual, a subclass can
        /// override it to run its own logic when loading completes.
        /// </summary>
        protected virtual void OnMarkdownLoaded(EventArgs e)
        {
            MarkdownLoaded?.Invoke(this, e);
        }
    }
}
