/*
 * Builds a banner view from one offer group and a list of further offer groups. The first group
 * supplies the banner's background color and its header labels. Each group in the list that
 * AppHelper.ShouldBeVisible accepts becomes a tappable grid row holding an icon tile, a
 * title-and-description label and a right arrow. The settings response is kept in a field so that
 * a tap on a row can reach OpenItem, which picks its destination from keys in the tapped group's
 * settings. Grid rows are counted by hand, so item rows and one-unit separator rows interleave.
 */
using _WELVOTRO.MobileCommon;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListBanner : ContentView
    {
        /// <summary>
        /// OpenItem runs later, on tap, and reads this response to find offers and given offers for
        /// the tapped group.
        /// </summary>
        private GetExtendedSettingsResponse getExtendedSettingsResponse;

        public ListBanner(OfferGroup offerGroup, List<OfferGroup> offerGroupList, GetExtendedSettingsResponse getExtendedSettingsResponse)  
        {
            InitializeComponent();
            this.getExtendedSettingsResponse = getExtendedSettingsResponse;

            // The empty fallback sends a missing or blank setting to the transparent branch below.
            var bGColorString = AppHelper.ValueForKey(offerGroup.SettingList, "BANNERBGCOLOR", "");

            Color gridColor;

            // Whitespace-only values count as missing, so Color.FromHex only sees non-blank text
            // such as "#336699".
            if (!string.IsNullOrWhiteSpace(bGColorString))
            {
                gridColor = Color.FromHex(bGColorString);
            }
            else
            {
                gridColor = Color.Transparent;
            }

            frame.BackgroundColor = gridColor;

            var shortDescriptionValid = !string.IsNullOrWhiteSpace(offerGroup.ShortDescription);
            var longDescriptionValid = !string.IsNullOrWhiteSpace(offerGroup.LongDescription);

            shortDescrLabel.IsVisible = shortDescriptionValid;
            shortDescrLabel.Text = offerGroup.ShortDescription;
            longDescrLabel.IsVisible = longDescriptionValid;
            longDescrLabel.Text = offerGroup.LongDescription;
            // The header stack hides only when both descriptions are blank. With only a short
            // description, the stack shows and just the long label is hidden.
            titleStackLayout.IsVisible = shortDescriptionValid || longDescriptionValid;

            // This counts grid rows, not items. Each item takes one row, and each item except the
            // last adds a separator row, so three items use rows 0 to 4.
            var row = 0;

            var availableOfferCollectionIDList = getExtendedSettingsResponse.OfferList.Select(m => m.OfferCollectionID).ToList();

            // Reassigning the parameter matters. The later Last() check compares against this
            // filtered list, so the separator is left out after the last visible item.
            offerGroupList = offerGroupList
                .Where(m => AppHelper.ShouldBeVisible(m, availableOfferCollectionIDList, getExtendedSettingsResponse.GivenOfferList))
                .ToList();

            foreach (var item in offerGroupList)
            {
                // The icon background falls back from LISTITEMICONBGCOLOR to the item's
                // BANNERBGCOLOR, and then, in the frame below, to the Primary application
                // resource.
                var listItemIconBGColorString = AppHelper.ValueForKey(item.SettingList, "LISTITEMICONBGCOLOR", "");
                if (string.IsNullOrWhiteSpace(listItemIconBGColorString))
                {
                    listItemIconBGColorString = AppHelper.ValueForKey(item.SettingList, "BANNERBGCOLOR", "");
                }

                var listItemIcon = AppHelper.ValueForKey(item.SettingList, "LISTITEMICON", "");

                // Auto height lets the row grow when the label wraps.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // This frame always goes into column 0. It either has the icon glyph laid over it,
                // or holds the image as content, or stays as a plain colored tile.
                var frameIcon = new Frame
                {
                    CornerRadius = 10,
                    BackgroundColor =
                        (!string.IsNullOrWhiteSpace(listItemIconBGColorString))
                            ? Color.FromHex(listItemIconBGColorString)
                            : (Color)Application.Current.Resources["Primary"],
                    HasShadow = false,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    IsClippedToBounds = true
                };
                var iconString = "";

                #region Icons

                // The icon setting is a FontAwesome 4 hex code that is translated to version 5,
                // parsed as hex and cast to one char, so "f007" becomes the char 0xF007. Any
                // exception is swallowed, which leaves iconString empty and lets the image or
                // empty-tile branch run.
                if (!string.IsNullOrWhiteSpace(listItemIcon))
                {
                    try
                    {
                        var listItemIconFA5 = FontAwesome.TranslateUnicodeFrom4To5(listItemIcon);
                        iconString = ((char)int.Parse(listItemIconFA5, System.Globalization.NumberStyles.HexNumber)).ToString();
                    }
                    catch
                    {
                    }
                }

                var bannerImageSource = AppHelper.ValueForKey(item.SettingList, "BANNERIMAGESOURCE", "");

                // A glyph takes priority: the banner image is used only when no icon string came
                // out of the parsing above.
                if (!string.IsNullOrWhiteSpace(iconString))
                {
                    var label = new Label
                    {
                        Text = iconString,
                        FontFamily = "FASolid",
                        TextColor = Color.White,
                        FontSize = 24,
                        VerticalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                    };

                    // The glyph is kept out of the accessibility tree because the whole row is
                    // announced through the overlay box view added later.
                    AutomationProperties.SetIsInAccessibleTree(label, false);

                    grid.Children.Add(frameIcon, 0, row);
                    grid.Children.Add(label, 0, row);

                }
                else if (!string.IsNullOrEmpty(bannerImageSource))
                {
                    var image = new FFImageLoading.Forms.CachedImage
                    {
                        Source = bannerImageSource,
                        Aspect = Aspect.AspectFill,
                        HeightRequest = 40,
                        WidthRequest = 40,
                        DownsampleHeight = 40,
                        DownsampleUseDipUnits = false, // fix for https://github.com/luberda-molinet/FFImageLoading/issues/906
                        Margin = 0,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,

                    };

                    // Zero padding lets the 40 by 40 image fill the frame, and IsClippedToBounds
                    // trims it to the rounded corners.
                    frameIcon.Padding = 0;
                    frameIcon.Content = image;

                    grid.Children.Add(frameIcon, 0, row);
                }
                else
                {
                    grid.Children.Add(frameIcon, 0, row);
                }

                #endregion Icons

                #region Label

                var listItemTitle = AppHelper.ValueForKey(item.SettingList, "LISTITEMTITLE", "");
                var listItemDescription = AppHelper.ValueForKey(item.SettingList, "LISTITEMDESCRIPTION", "");
                // Any non-blank value hides the description, whatever its text, so even "false"
                // hides it.
                var listItemDescriptionHidden = !string.IsNullOrWhiteSpace(AppHelper.ValueForKey(item.SettingList, "LISTITEMDESCRIPTIONHIDDEN", ""));

                string longDescriptionToUse;
                string shortDescriptionToUse;

                // The first line uses LISTITEMTITLE when set, else the group's LongDescription.
                // The second line uses LISTITEMDESCRIPTION, else ShortDescription.
                if (string.IsNullOrWhiteSpace(listItemTitle))
                {
                    longDescriptionToUse = item.LongDescription;
                }
                else
                {
                    longDescriptionToUse = listItemTitle;
                }

                if (string.IsNullOrWhiteSpace(listItemDescription))
                {
                    shortDescriptionToUse = item.ShortDescription;
                }
                else
                {
                    shortDescriptionToUse = listItemDescription;
                }

                var textFormatted = new FormattedString();
                textFormatted.Spans.Add(new Span { Text = longDescriptionToUse, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black });

                // The newline is its own span so that the description starts on a new line under
                // the title.
                if (!listItemDescriptionHidden && !string.IsNullOrWhiteSpace(shortDescriptionToUse))
                {
                    textFormatted.Spans.Add(new Span { Text = Environment.NewLine, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) });
                    textFormatted.Spans.Add(new Span { Text = shortDescriptionToUse, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"] });
                }

                var label1 = new Label
                {
                    FormattedText = textFormatted,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };

                AutomationProperties.SetIsInAccessibleTree(label1, false);

                // The label goes in column 2 and the arrow in column 4, leaving column 0 for the
                // icon.
                grid.Children.Add(label1, 2, row);

                #endregion Label

                RightArrowImage arrowImage = new RightArrowImage
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };

                grid.Children.Add(arrowImage, 4, row);

                #region Tap

                // The lambda captures the foreach variable, which is fresh on each iteration, so
                // each row opens its own group.
                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        await OpenItem(item);
                    })
                };

                // This transparent box spans columns 0 to 4 and is added after the row's other
                // views, so it sits on top and takes taps anywhere in the row.
                var boxView = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                boxView.GestureRecognizers.Add(tapGestureRecognizer);

                AutomationProperties.SetIsInAccessibleTree(boxView, true);
                // FormattedString.ToString joins the span texts, so the accessible name is the
                // title, a newline and the description when shown.
                AutomationProperties.SetName(boxView, textFormatted.ToString());
                AutomationProperties.SetHelpText(boxView, "Knapp");

                // The arguments are left, right, top and bottom, so the box covers columns 0 to 4
                // within this single row.
                grid.Children.Add(boxView, 0, 5, row, row + 1);

                #endregion Tap

                row++;

                // Last() is rescanned on each pass, and the comparison is by reference against the
                // filtered list.
                if (item != offerGroupList.Last())
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = 1 });

                    var boxView1 = new BoxView
                    {
                        BackgroundColor = (Color)Application.Current.Resources["MediumBackgroundColor"],
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 0, 10, 0)
                    };

                    // The separator spans columns 2 to 4, so it starts under the text rather than
                    // the icon. The right margin of 10 keeps it off the edge.
                    grid.Children.Add(boxView1, 2, 5, row, row + 1);

                    row++;
                }
            }
        }

        /// <summary>
        /// The destination depends on whether a key is present, not on its value. ISUNITSPAGELINK
        /// is checked first, so it wins when both keys exist.
        /// </summary>
        private async Task OpenItem(OfferGroup offerGroup)
        {
            if (offerGroup.SettingList.Any(n => n.Key == "ISUNITSPAGELINK"))
            {
                App.Current.GoToUnitsPage();
            }
            else if (offerGroup.SettingList.Any(n => n.Key == "ISOFFERGUIDE"))
            {
                // The offer guide page gets null as its first argument plus the group's two
                // descriptions, and is shown modally in its own navigation page.
                var offerGuidePage = OfferGuidePage.NewNavigationPage(new OfferGuidePage(null, offerGroup.ShortDescription, offerGroup.LongDescription));
                await Navigation.PushModalAsyncSingle(offerGuidePage, true);
            }
            else
            { 
                // Any other group gets its offers and given offers matched from the stored
                // response, and they are shown in a selection page pushed modally.
                var list = OfferAndGivenOffer.GetForOfferGroup(offerGroup, getExtendedSettingsResponse.OfferList, getExtendedSettingsResponse.GivenOfferList);
                var offerGroupSelectPage = new Xamarin.Forms.NavigationPage(new OfferGroupSelectPage(offerGroup, list, true));
                await Navigation.PushModalAsyncSingle(offerGroupSelectPage, true);
            }
        }
    }
}
