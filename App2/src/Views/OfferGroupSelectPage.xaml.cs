/*
 * Builds a page for one offer group. The group's key/value settings style a banner: its texts,
 * font sizes, colours, image and opacity. Markdown from the settings is shown as HTML in a web
 * view, and each offer gets a tappable item that opens that offer's page. The constructor does all
 * the setup and calls SetWebView. The web view and the offer list start hidden and are revealed by
 * the size handler once the web view's height request leaves its initial 8. Close_Tapped pops the
 * modal page, and HasClosed makes every tap after the first return early.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferGroupSelectPage : ContentPage
    {
        /// <summary>
        /// Assigned before InitializeComponent and read again by SetWebView for the markdown
        /// setting.
        /// </summary>
        OfferGroup OfferGroup;
        /// <summary>
        /// Created in SetWebView and checked in the size handler to decide when to reveal content.
        /// </summary>
        ExtendedWebView extendedWebView;

        public OfferGroupSelectPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set on the first close tap so that later taps return early.
        /// </summary>
        bool HasClosed = false;

        public OfferGroupSelectPage(OfferGroup offerGroup, List<OfferAndGivenOffer> offerAndGivenOfferList, bool firstPage)
        {
            this.OfferGroup = offerGroup;
            InitializeComponent();

            // As the first page, the scroll view is pulled up by the safe top padding and label1
            // is pushed down by the same amount. With a padding of 44, the scroll margin top is
            // -44 and label1's top margin grows by 44.
            if (firstPage)
            {
                scrollView.Margin = new Thickness(0, -App.Current.SafeTopPadding, 0, 0);
                label1.Margin = new Thickness(label1.Margin.Left, label1.Margin.Top + App.Current.SafeTopPadding, label1.Margin.Right, label1.Margin.Bottom);
            }
            else
            {
                topFadeBar.IsVisible = false;
                closebutton.IsVisible = false;
                NavigationPage.SetHasNavigationBar(this, true);
            }


            // Any non-blank value turns the setting on; the value itself is never parsed.
            bool invertedFontSizes = !String.IsNullOrWhiteSpace(AppHelper.ValueForKey(offerGroup.SettingList, "BANNERFONTSIZESINVERTED", ""));
            // Either key variant selects the layout with text shown below the image.
            bool imageabovetext = !String.IsNullOrWhiteSpace(AppHelper.ValueForKey(offerGroup.SettingList, "BANNERIMAGEABOVETEXT", "")) || !String.IsNullOrWhiteSpace(AppHelper.ValueForKey(offerGroup.SettingList, "BANNERIMAGEABOVETEXT_WINDOW", "")) ;
            if (imageabovetext)
            {
                label2.IsVisible = false;
                label1.IsVisible = false;
                // Both sizes are read before either is assigned, so the swap uses the original
                // sizes.
                var label1FontSize = label1Below.FontSize;
                var label2FontSize = label2Below.FontSize;
                label1Below.FontSize = invertedFontSizes ? label2FontSize : label1FontSize;
                label2Below.FontSize = invertedFontSizes ? label1FontSize : label2FontSize;
                label1Below.Text = offerGroup.ShortDescription;
                label2Below.Text = offerGroup.LongDescription;

                // The frame height follows the screen width; a width of 400 gives a height of 160.
                double framesize = App.Current.ScreenWidth / 2.5;
                frame.HeightRequest = framesize;
            }
            else
            {
                labelContainerBelow.IsVisible = false;
                label2.Text = offerGroup.LongDescription;
                label1.Text = offerGroup.ShortDescription;

                string fontsize = AppHelper.ValueForKey(offerGroup.SettingList, "BANNERFONTSIZE", "");

                // A missing or non-numeric value falls back to 30. Only label2 gets this size, but
                // the inversion below can then move it to label1.
                if (!int.TryParse(fontsize, out int parsedFontSize))
                {
                    parsedFontSize = 30;
                }
                label2.FontSize = parsedFontSize;

                var label1FontSize = label1.FontSize;
                var label2FontSize = label2.FontSize;
                label1.FontSize = invertedFontSizes ? label2FontSize : label1FontSize;
                label2.FontSize = invertedFontSizes ? label1FontSize : label2FontSize;

                // Unlike the flags above, the key only needs to be present, even with a blank
                // value.
                bool inverted = offerGroup.SettingList.Any(m => m.Key == "BANNERFONTINVERTED" || m.Key == "BANNERFONTINVERTED_WINDOW");
                AppHelper.SetFontColor(label2, inverted, true);
                AppHelper.SetFontColor(label1, inverted, true);
            }


            SetWebView();

            string bgcolor = AppHelper.ValueForKey(offerGroup.SettingList, "BANNERBGCOLOR", "");
            if (!string.IsNullOrWhiteSpace(bgcolor))
            {
                // If the hex text can't be converted, the catch uses the theme's image background
                // colour instead.
                try
                {
                    frame.BackgroundColor = Color.FromHex(bgcolor);
                }
                catch
                {
                    frame.BackgroundColor = (Color)Application.Current.Resources["ImageBackgroundColor"];
                }
            }
            else
            {
                frame.BackgroundColor = (Color)Application.Current.Resources["ImageBackgroundColor"];
            }

            var opacity = AppHelper.ValueForKey(offerGroup.SettingList, "BANNERIMAGEOPACITY", "1.0");
            // The invariant culture makes "0.5" parse the same on every device locale; unparsable
            // text keeps the XAML opacity.
            if (Double.TryParse(opacity, NumberStyles.Any, CultureInfo.InvariantCulture, out double convertedOpacity))
            {
                offerimage.Opacity = convertedOpacity;
            }

            // Without a BANNERIMAGESOURCE setting, the first offer's background image is used;
            // with an empty list, the fallback passed is null.
            var imagesource = AppHelper.ValueForKey(offerGroup.SettingList, "BANNERIMAGESOURCE", offerAndGivenOfferList.FirstOrDefault()?.Offer.BackgroundImage);
            offerimage.Source = imagesource;

            // Each tap command captures the current loop item, so every control opens its own
            // offer.
            foreach (var offerAndGivenOffer in offerAndGivenOfferList)
            {
                var control = new OfferListItem2(offerAndGivenOffer.Offer);

                control.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        // Only offers that were already given are checked; if CanBeUsedNow
                        // refuses, its title and message are shown and nothing is opened.
                        if (offerAndGivenOffer.GivenOffer != null)
                        {
                            (bool okToContinue, string title, string message) = offerAndGivenOffer.GivenOffer.CanBeUsedNow();
                            if (!okToContinue)
                            {
                                await Application.Current.MainPage.DisplayAlert(title, message, "OK");
                                return;
                            }
                        }

                        var offerPage = OfferPage.CreateOfferPage(offerAndGivenOffer.Offer, cameFromUnitID: null, firstPage: false, header: offerGroup.ShortDescription, givenOffer: offerAndGivenOffer.GivenOffer);

                        await Navigation.PushAsyncSingle(offerPage);
                    })
                });
                offersdropper.Children.Add(control);
            }

        }

        private void SetWebView()
        {
            string markdownText = AppHelper.ValueForKey(OfferGroup.SettingList, "BANNERMARKDOWN", "");

            // With no markdown, the offer list is made visible at once instead of waiting for the
            // web view to resize.
            if (String.IsNullOrWhiteSpace(markdownText))
            {
                offersdropper.Opacity = 1;
            }

            string head = $@"
<head>
<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>
<link rel='stylesheet' href='default.css' >
</head>";

            // CommonMark converts the markdown to HTML, and default.css in the head is resolved
            // against the platform's BaseUrl.
            string body = "\r\n<body>" + CommonMark.CommonMarkConverter.Convert(markdownText) + "</body>";
            string html = "<html>" + head + body + "</html>";

            // A HeightRequest of 8 marks the view as not yet sized to its content, which the size
            // handler relies on.
            extendedWebView = new ExtendedWebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 640,
                HeightRequest = 8,
            };

            var htmlSource = new HtmlWebViewSource();
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            htmlSource.Html = html;
            extendedWebView.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            extendedWebView.Source = htmlSource;
            extendedWebView.BindingContextChanged += (object sender, EventArgs args) =>
            {

                htmlSource.BindingContext = htmlSource.BindingContext;
            };

            // Kept invisible until the size handler sees a real height, so the unsized view never
            // flashes.
            extendedWebView.Opacity = 0;
            extendedWebView.SizeChanged += ExtendedWebView_SizeChanged;
            descriptiondropper.Children.Add(extendedWebView);
        }

        private void ExtendedWebView_SizeChanged(object sender, EventArgs ev)
        {
            // While HeightRequest is still 8, the view hasn't been sized to its content, so both
            // stay hidden.
            if (extendedWebView.HeightRequest == 8)
            {
                return;
            }

            // On iOS both views fade in over 250 ms; on other platforms they appear at once.
            if (Device.RuntimePlatform == "iOS")
            {
                extendedWebView.FadeTo(1, 250);
                offersdropper.FadeTo(1, 250);
            }
            else
            {
                extendedWebView.Opacity = 1;
                offersdropper.Opacity = 1;
            }
        }


        private async void Close_Tapped(object sender, EventArgs e)
        {
            if (HasClosed)
            {
                return;
            }

            // Set before awaiting, so a second tap during the pop animation returns without
            // popping again.
            HasClosed = true;
            await Navigation.PopModalAsync();
        }

    }
}
