/*
 * Shows the details of one unit. The constructor fills the labels from the unit's fields, dims any
 * that are empty, and adds tap actions that open a map, a website or the phone dialer. On first
 * appearance the page works out the distance to the unit. If offers are enabled, it also loads the
 * extended settings and lists the offers this unit performs, and each one opens an OfferPage. The
 * close button pops the modal page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    using CommonMark;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitPage : ContentPage
    {
        /// <summary>
        /// Set by the two-argument constructor and read by every handler and helper below.
        /// </summary>
        Unit unit;
        /// <summary>
        /// Controls both whether the offers section is visible and whether OnAppearing fetches
        /// offers.
        /// </summary>
        bool ShowOffers;
        /// <summary>
        /// Makes sure the distance and offers load only on the first appearance, not each time the
        /// page reappears after returning from an OfferPage.
        /// </summary>
        bool isInitiated;
        /// <summary>
        /// Guards against double taps, so that only one modal page is popped.
        /// </summary>
        bool HasClosed;

        /// <summary>
        /// Replaced with a new list on every SetDataInGUI call, including when the request failed.
        /// </summary>
        public List<Offer> offers { get; set; }

        public UnitPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When firstPage is true the page is shown modally: the scroll view is pulled up by
        /// SafeTopPadding so the image sits under the status bar, and the fade bar and close button
        /// stay. Otherwise a navigation bar replaces them.
        /// </summary>
        public UnitPage(Unit unit, bool showOffers = false, bool firstPage = false)
        {
            ShowOffers = showOffers;

            // Must run before any named element such as offersdropper is touched.
            InitializeComponent();

            if (!ShowOffers)
            {
                offersdropper.IsVisible = false;
            }

            this.unit = unit;

            if (firstPage)
            {
                scrollView.Margin = new Thickness(0, -App.Current.SafeTopPadding, 0, 0);
            }
            else
            {
                topFadeBar.IsVisible = false;
                closebutton.IsVisible = false;
                NavigationPage.SetHasNavigationBar(this, true);
            }
            // Places a 60x60 close button at the left edge, just below the safe top area.
            var size = 60;
            AbsoluteLayout.SetLayoutBounds(closebutton, new Rectangle(0, App.Current.SafeTopPadding, size, size));

            if (!string.IsNullOrWhiteSpace(unit.BackgroundImage))
            {
                image.Source = unit.BackgroundImage;
            }

            labelUnitname.Text = unit.UnitName;
            Title = unit.UnitName;

            labelAddress.Text = AppHelper.Address(unit);
            // Tests the label text, so an address of only whitespace also counts as missing.
            if (string.IsNullOrWhiteSpace(labelAddress.Text))
            {
                labelAddress.Text = "Address saknas";
                InactivateField(labelAddress);
            }
            else
            {
                labelAddress.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ShowOnMap(); }) });
                AutomationProperties.SetHelpText(labelAddress, "Klicka här för att visa på karta");
            }

            if (string.IsNullOrWhiteSpace(unit.UnitHyperLink))
            {
                labelWeb.Text = "Hemsida saknas";
                InactivateField(labelWeb);
                InactivateField(labelWebIcon);
            }
            else
            {
                labelWeb.Text = "Hemsida";
                // The whole container is the tap target, not only the label.
                labelWebContainer.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
                { 
                    AppHelper.OpenUriSafe(unit.UnitHyperLink.Trim()); 
                }) 
                });
                AutomationProperties.SetHelpText(labelWeb, "Klicka här för att öppna hemsida");
            }

            if (string.IsNullOrWhiteSpace(unit.ContactPhoneNumber))
            {
                labelPhone.Text = "Telefonnummer saknas";
                InactivateField(labelPhone);
                InactivateField(labelPhoneIcon);
            }
            else
            {
                // The label shows the cleaned number. The tap handler reads the label text at tap
                // time and removes spaces, so "08 123 45" is dialled as "0812345".
                labelPhone.Text = AppHelper.TrimCrap(unit.ContactPhoneNumber);
                labelPhoneContainer.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => {
                        string number = labelPhone.Text;
                        number = number.Replace(" ", "");
                        // If no IDialer is registered the tap does nothing, and any exception from
                        // dialling is swallowed.
                        var dialer = DependencyService.Get<IDialer>();
                        if (dialer != null)
                        {
                            try
                            {
                                dialer.Dial(number);
                            }
                            catch
                            {
                            }
                        }
                    })
                });
                AutomationProperties.SetHelpText(labelPhone, "Klicka här för att ringa upp");
            }

            // The listing row is shown only when the SHOWRESIDENTLISTING setting key exists and
            // the resident is listed at this very unit.
            labelListingContainer.IsVisible = App.Current.Settings.SettingList.Any(m => m.Key == "SHOWRESIDENTLISTING") && App.Current.ResidentProfile.ListedAtUnit.UnitID == unit.UnitID;

            if (string.IsNullOrWhiteSpace(unit.Description))
            {
                descriptiondropper.IsVisible = false;
            }
            else
            {
                SetDescription();
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (!isInitiated)
            {
                isInitiated = true;

                // Coordinates are strings, and both must be non-blank before a distance is
                // attempted.
                if (!string.IsNullOrWhiteSpace(unit.Longitude) && !string.IsNullOrWhiteSpace(unit.Latitude))
                {
                    // Awaited first, so the distance request finishes before the offer request
                    // starts.
                    await SetDistance();
                }
                else
                {
                    labelDistance.Text = "Enhetens position saknas";
                    InactivateField(labelDistance);
                    InactivateField(labelDistanceIcon);
                }

                if (ShowOffers)
                {
                    await GetData();
                }
            }
        }


        async void Close_Tapped(object sender, EventArgs e)
        {
            if (HasClosed)
            {
                return;
            }

            HasClosed = true;
            await Navigation.PopModalAsync();
        }

        async Task SetDistance()
        {
            // A blank result is treated as the user's own position being unavailable.
            string distance = await PositionHelper.Distance(unit);
            if (string.IsNullOrWhiteSpace(distance))
            {
                labelDistance.Text = "Din position är inte tillgänglig";
                InactivateField(labelDistance);
                InactivateField(labelDistanceIcon);
            }
            else
            {
                labelDistance.Text = distance;
                labelDistanceContainer.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { ShowOnMap(); }) });
                AutomationProperties.SetHelpText(labelDistance, "Klicka här för att visa på karta");
            }
        }



        void SetDescription()
        {
            // The stylesheet is a relative link, so it resolves against the BaseUrl that the
            // platform's IBaseUrl supplies below.
            string head = "\r\n<head>\r\n<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>\r\n<link rel='stylesheet' href='default.css' >\r\n</head>";
            // The description is Markdown, turned into HTML by CommonMark before being wrapped in
            // the body.
            string body = "\r\n<body>" + CommonMarkConverter.Convert(unit.Description) + "</body>";
            string html = "<html>" + head + body + "</html>";

            ExtendedWebView webView = new ExtendedWebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 640,
                HeightRequest = 8,
            };

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();

            htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            htmlSource.Html = html;
            webView.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            webView.Source = htmlSource;
            webView.BindingContextChanged += (sender, args) => {
                htmlSource.BindingContext = htmlSource.BindingContext;
            };
            descriptiondropper.Children.Add(webView);
        }

        void ShowOnMap()
        {
            // Prefers the postal address. With none, it falls back to "lat,lng": latitude " 59.3 "
            // and longitude "18.0" give "59.3,18.0". With neither, nothing happens.
            string address = AppHelper.Address(unit);
            if (string.IsNullOrWhiteSpace(address))
            {
                if (string.IsNullOrWhiteSpace(unit.Latitude) || string.IsNullOrWhiteSpace(unit.Longitude))
                {
                    return;
                }
                address = unit.Latitude.Trim() + "," + unit.Longitude.Trim();
            }

            string path = "";
            // Only iOS and Android get a URI. On other platforms the empty path is passed to
            // OpenUriSafe.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    path = $"http://maps.apple.com/?q={System.Net.WebUtility.UrlEncode(address)}";
                    break;
                case Device.Android:
                    // The geo:0,0?q= form lets the Android maps app search for the query instead
                    // of centring on fixed coordinates.
                    path = $"geo:0,0?q={System.Net.WebUtility.UrlEncode(address)}";
                    break;
            }
            App2.AppHelper.OpenUriSafe(path);
        }

        /// <summary>
        /// Used for both text labels and their icon labels. The LightTextColor resource must exist
        /// in the application resources.
        /// </summary>
        void InactivateField(Label lbl)
        {
            // dim text color on labels with no value
            lbl.TextColor = (Color)Application.Current.Resources["LightTextColor"];
        }

        /// <summary>
        /// Handles a tap on a ListView row. It ignores null items, pushes an OfferPage, then clears
        /// the selection so the same row can be tapped again.
        /// </summary>
        async void OnSelection(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            var page = OfferPage.CreateOfferPage((Offer)e.Item, unit.UnitID);
            await Navigation.PushAsyncSingle(page);

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Shows the loading indicator only while the request runs. If the user is logged out it
        /// returns without building the list. On any other failure it shows the empty-offers state
        /// and then runs the general error handling.
        /// </summary>
        async Task GetData()
        {
            offerLoading.IsVisible = true;

            var resp = await App.Current.GetExtendedSettingsResponse(true);

            offerLoading.IsVisible = false;

            var isLoggedOut = await ServiceClient.IsLoggedOut(resp);
            if (isLoggedOut)
            {
                return;
            }

            if (ServiceClient.IsOk(resp))
            {
                SetDataInGUI(resp);
            }
            else
            {
                SetDataInGUI(null);
                await ServiceClient.HandleGeneralError(resp.Result);
            }
        }

        /// <summary>
        /// Filters in stages: keep the offer groups that have the SHOWINUNITPAGE setting, merge
        /// their collection IDs without duplicates, take the offers in those collections sorted by
        /// name, then keep those whose PerformingUnitIDList contains this unit. For example, group
        /// A with collections 1 and 2 and group B with 2 give {1,2}.
        /// </summary>
        void SetDataInGUI(GetExtendedSettingsResponse resp)
        {
            offers = new List<Offer>();

            List<Int32> unitids = unit.ProductIDList ?? new List<Int32>();

            // A null response, or a missing group or offer list, leaves the list empty.
            if (resp != null)
            {
                if (resp.OfferGroupList != null && resp.OfferList != null)
                {
                    var offergroups = resp.OfferGroupList.Where(m => m.SettingList.Any(n => n.Key == "SHOWINUNITPAGE"));

                    var offercollectionids = offergroups.SelectMany(m => m.OfferCollectionIDList).Distinct();

                    var offersinoffercollection = resp.OfferList.Where(m => offercollectionids.Contains(m.OfferCollectionID)).OrderBy(m => m.OfferName);

                    offers = offersinoffercollection.Where(m => m.PerformingUnitIDList.Contains(unit.UnitID)).ToList();
                }
            }

            // An empty result shows the no-offers label and hides the offer container.
            if (offers.Count() == 0)
            {
                labelNoOffers.IsVisible = true;
                offerdropper.IsVisible = false;
            }


            foreach (var offer in offers)
            {
                // Each item's tap command captures its own loop offer, so tapping opens the
                // matching OfferPage.
                var offerItem = new OfferListItem2(offer);
                offerItem.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => 
                    {
                        var page = OfferPage.CreateOfferPage(offer, unit.UnitID);
                        await Navigation.PushAsyncSingle(page);
                    }) 
                });
                offerdropper.Children.Add(offerItem);
            }
        }
    }
}
