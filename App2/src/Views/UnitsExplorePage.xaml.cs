/*
 * Shows a chosen set of units two ways: as a list rendered by a bundled HTML page inside a web
 * view, and as pins on a map. The page reads unit data from App.Current.UnitList, filtered to the
 * IDs it was given and to units active in the external system. Tapping a unit in the web page or a
 * pin's info window looks the unit up again by ID and pushes a UnitPage. Both paths share the
 * isOpening flag, so only one push runs at a time. A segment control switches between list and
 * map, and the map is filled with pins only the first time it is shown.
 */
using _WELVOTRO.MobileCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace App2.Views
{
    /// <summary>
    /// A map pin that also carries the ID of the unit it stands for, so the info-window click
    /// handler can find that unit again.
    /// </summary>
    public class UnitPin : Pin
    {
        public int UnitID { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitsExplorePage : ContentPage
    {
        bool IsMapInitialized;
        /// <summary>
        /// Set while a UnitPage push is in progress; both the web callback and OnSelectionInMap
        /// check it so rapid taps do not push several pages.
        /// </summary>
        bool isOpening;
        bool showOffers;
        NavigationBar.TitleViewGrid titleViewGrid;
        private List<int> unitIDList = new List<int>();

        /// <summary>
        /// Reads the HTML from the app package before building the page, because the constructor is
        /// synchronous and needs the HTML ready for the web view.
        /// </summary>
        public static async Task<UnitsExplorePage> NewPageAsync(List<int> unitIDList, bool showOffers, bool firstPage)
        {
            var html = await AppHelper.GetAppPackageFileAsStringAsync("React/app/unitlist.html");
            return new UnitsExplorePage(unitIDList, showOffers, firstPage, html);
        }

        public UnitsExplorePage(List<int> unitIDList, bool showOffers, bool firstPage, string html)
        {
            InitializeComponent();
            this.showOffers = showOffers;
            this.unitIDList = unitIDList;
            // Only the first page gets the close button and the "Enheter" title; otherwise
            // titleViewGrid stays null, which is why the appearing handlers use ?.
            if (firstPage)
            {
                var closeButton = new NavigationBar.TitleCloseButton();
                closeButton.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => { Close_Tapped(this, null); })
                });

                titleViewGrid = new NavigationBar.TitleViewGrid();
                titleViewGrid.Children.Add(closeButton);
                titleViewGrid.Children.Add(new NavigationBar.TitleLabel() { Text = "Enheter" });

                NavigationPage.SetTitleView(this, titleViewGrid);
            }
            SegmentChangedCommand = new Command(Handle_SegmentValueChanged);
            BindingContext = this;
            // Runs after BindingContext is set, and puts the web view into the list layout.
            SetWebView(html, list);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleViewGrid?.OnAppearing(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid?.OnDisappearing(null);
        }

        void SetWebView(string html, StackLayout parent)
        {
            var webView = new ExtendedWebView(true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 640,
                HeightRequest = 400,
                DynamicSize = false
            };
            // The web page calls this with the unit ID as a string. One that is not an int opens nothing.
            webView.RegisterJavaScriptActionCallback("openunit", (string unitID) =>
            {
                // The callback may arrive off the main thread, and navigation and the isOpening
                // flag are handled on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!int.TryParse(unitID, out int unitIDX))
                    {
                        return;
                    }
                    if (isOpening)
                    {
                        return;
                    }
                    isOpening = true;
                    // An ID that parsed but is not in UnitList clears the flag and opens nothing.
                    var unit = App.Current.UnitList.FirstOrDefault(m => m.UnitID == unitIDX);
                    if (unit == null)
                    {
                        isOpening = false;
                        return;
                    }
                    var unitPage = new UnitPage(unit, showOffers, false);
                    await this.Navigation.PushAsyncSingle(unitPage, true);
                    isOpening = false;
                });
            });

            // The web page pulls its data through this call: units whose IDs are in unitIDList and
            // that are active, sorted by name, as JSON with Microsoft-style dates
            // ("\/Date(...)\/").
            webView.RegisterJavascriptFunctionCallback("GetUnitList", (string args) =>
            {
                var unitList = App.Current.UnitList.Where(m => unitIDList.Contains(m.UnitID)).Where(m => m.IsActiveInExternalSystem).OrderBy(m => m.UnitName).ToList();
                var settings = new JsonSerializerSettings()
                {
                    DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                };
                var jsonUnitList = JsonConvert.SerializeObject(unitList, settings);

                return jsonUnitList;
            });

            var source = new HtmlWebViewSource
            {
                BaseUrl = Path.Combine(DependencyService.Get<IBaseUrl>().Get(), "React/"),
                Html = html
            };

            webView.Source = source;
            parent.Children.Add(webView);
        }

        async void OnSelectionInMap(object sender, PinClickedEventArgs e)
        {
            // Only UnitPin instances subscribe to this handler, in SetPinsAndZoom, so the cast
            // holds for the pins created there.
            var pin = (UnitPin)sender;
            if (isOpening)
            {
                return;
            }
            isOpening = true;
            var unit = App.Current.UnitList.FirstOrDefault(m => m.UnitID == pin.UnitID);
            if (unit == null)
            {
                isOpening = false;
                return;
            }
            var unitPage = new UnitPage(unit, showOffers, false);
            await this.Navigation.PushAsyncSingle(unitPage, true);
            isOpening = false;
        }

        public System.Windows.Input.ICommand SegmentChangedCommand { get; }

        void Handle_SegmentValueChanged(object sender)
        {
            // Segment 0 shows the list and segment 1 the map; any other value changes nothing.
            switch (SegControl.SelectedSegment)
            {
                case 0:
                    map.IsVisible = false;
                    list.IsVisible = true;
                    break;
                case 1:
                    list.IsVisible = false;
                    // Pins are added once; switching back to the map later only makes it visible
                    // again, so pins are not added a second time.
                    if (!IsMapInitialized)
                    {
                        IsMapInitialized = true;
                        SetPinsAndZoom();
                    }
                    map.IsVisible = true;
                    break;
            }
        }

        async void SetPinsAndZoom()
        {
            var pins = new List<UnitPin>();
            // Uses the same filter as GetUnitList but does not sort; units without a position from
            // PositionHelper get no pin.
            var unitList = App.Current.UnitList.Where(m => unitIDList.Contains(m.UnitID)).Where(m => m.IsActiveInExternalSystem).ToList();
            foreach (var unit in unitList)
            {
                var position = PositionHelper.Position(unit);
                if (position != null)
                {
                    var pin = new UnitPin
                    {
                        Label = unit.UnitName,
                        Address = unit.VisitAddress,
                        Type = PinType.Place,
                        Position = new Position(position.Latitude, position.Longitude),
                        UnitID = unit.UnitID
                    };
                    pin.InfoWindowClicked += OnSelectionInMap;
                    pins.Add(pin);
                }
            }

            foreach (var pin in pins)
            {
                map.Pins.Add(pin);
            }

            if (pins.Count > 0)
            {
                // kmInLongitude works out to 1000 × 8.9e-6 = 0.0089 degrees, which is added as a
                // margin on each side of the pins' bounding box.
                double kmInLatitude = 1000;
                double mPerKm = 8.9e-6;
                double pi = 0.018;
                double kmInLongitude = kmInLatitude * mPerKm;
                var minLatitude = pins.Min(m => m.Position.Latitude) - kmInLongitude;
                var maxLatitude = pins.Max(m => m.Position.Latitude) + kmInLongitude;
                // The longitude margin is divided by Math.Cos(latitude × 0.018); at latitude 59
                // that is cos(1.062) ≈ 0.487, giving about 0.0183 degrees.
                var minLongitude = pins.Min(m => m.Position.Longitude) - kmInLongitude / Math.Cos(minLatitude * pi);
                var maxLongitude = pins.Max(m => m.Position.Longitude) + kmInLongitude / Math.Cos(maxLatitude * pi);
                var spanLatitude = maxLatitude - minLatitude;
                var spanLongitude = maxLongitude - minLongitude;

                // Centres the region on the midpoint of the padded box, with the box's full widths
                // as the spans.
                var span = new MapSpan(new Position(minLatitude + spanLatitude / 2, minLongitude + spanLongitude / 2), spanLatitude, spanLongitude);
                map.MoveToRegion(span);
            }
            else
            {
                // With no pins, the map centres on the device position with a 10 km radius; if no
                // position is returned, the map region is left unchanged.
                var position = await PositionHelper.GetMyPosition();
                if (position != null)
                {
                    var span = MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromKilometers(10));
                    map.MoveToRegion(span);
                }
            }
        }

        /// <summary>
        /// Stops repeated taps on the close button from calling PopModalAsync more than once.
        /// </summary>
        bool HasClosed;
        async void Close_Tapped(object sender, EventArgs e)
        {
            if (HasClosed)
            {
                return;
            }
            HasClosed = true;
            await this.Navigation.PopModalAsync();
        }
    }
}
