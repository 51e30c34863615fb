/*
 * Lists the units where a booking can be made and lets the user pick one, then opens the time page
 * for that unit. On appearing, the page loads time slots through the shared BookingManager, unless
 * they are already loaded and still current. HandleServerResponse turns the reply into an ordered,
 * filtered list of unit tiles in the dropper container, or a fallback view on failure. Choosing a
 * tile writes the unit into BookingInfo before the next page is pushed. The search bar filters the
 * tiles, and while it has focus the top banner collapses.
 */
using _WELVOTRO.MobileCommon;
using App2.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingCreateUnitPage : ContentPage
    {
        /// <summary>
        /// Booking state shared with the other pages of the booking flow; this page reads ProductID
        /// and the unit filters from it and writes UnitID.
        /// </summary>
        BookingManager bookingManager;
        /// <summary>
        /// Forces the first appearance to load even when NeedsReload would say otherwise; later
        /// appearances reload only when NeedsReload asks for it.
        /// </summary>
        bool isInitiated = false;

        protected override bool OnBackButtonPressed()
        {
            // Clears the chosen unit so that leaving the page does not carry the selection back to
            // the previous step.
            bookingManager.BookingInfo.UnitID = 0;
            return base.OnBackButtonPressed();
        }

        public BookingCreateUnitPage()
        {
            InitializeComponent();
        }

        public BookingCreateUnitPage(BookingManager bookingManager)
        {
            InitializeComponent();

            // The banner control gets the same manager; the meaning of the 0 is set inside Init.
            offerSelectTop.Init(bookingManager, 0);

            this.bookingManager = bookingManager;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Asks about the same parameters GetStuff fetches (today, span 1), so the check and
            // the load stay in step.
            if (!isInitiated || bookingManager.NeedsReload(null, JSONHelper.DateToInt(DateTime.Now), 1))
            {
                isInitiated = true;
                await GetStuff();
            }
        }

        void IsLoading(bool on)
        {
            loading.IsVisible = on;
            dropper.IsVisible = !on;
        }

        async Task GetStuff()
        {
            IsLoading(true);

            var resp = await bookingManager.GetTimeSlotsResponse(null, JSONHelper.DateToInt(DateTime.Now), 1);

            // A logged-out reply stops here, which leaves the loading indicator visible.
            if (await ServiceClient.IsLoggedOut(resp)) return;

            if (ServiceClient.IsOk(resp))
            {
                await HandleServerResponse(resp);
            }
            else
            {
                // LogicalError replies skip the general error handler; the no-units view shown by
                // HandleServerResponse is their only feedback.
                if (resp.Result.ResultCode != "LogicalError")
                    await ServiceClient.HandleGeneralError(resp.Result);

                // Called for the failure case as well, so its else branch draws the fallback view.
                await HandleServerResponse(resp);
            }

            IsLoading(false);

        }

        async Task HandleServerResponse(TimeSlotsResponse resp)
        {
            if (ServiceClient.IsOk(resp))
            {

                var tslist = resp.TimeSlotUnitSegmentResponseList ?? new List<TimeSlotUnitSegmentResponse>();
                var tslist2 = tslist.Where(m => m.TimeSlotList != null).SelectMany(m => m.TimeSlotList);

                dropper.Children.Clear();

                var units = App.Current.Settings.UnitList;
                // The second OrderBy replaces the first as the primary key, so slots end up
                // ordered by StartTime, and the first slot per unit is its earliest.
                var timeSlotsOrder = tslist2.OrderBy(m => units.Where(n => n.UnitID == m.UnitID).Select(n => n.UnitName).FirstOrDefault()).OrderBy(m => m.StartTime);

                var unitids = timeSlotsOrder.Select(m => m.UnitID).Distinct();
                // Appends units that have segments but no slots, in unit-name order; Union keeps
                // the first occurrence, so units with slots stay ahead.
                unitids = unitids.Union(tslist.OrderBy(m => units.Where(n => n.UnitID == m.UnitID).Select(n => n.UnitName).FirstOrDefault()).Select(m => m.UnitID)).Distinct();

                var e = await App.Current.IssueManager.GetIssueListResponse(true);
                var favoriteUnitIDs = App.Current.GetFavouriteUnits(e);

                // Favourites move to the front, keeping their relative order, for example [3,7,5]
                // with favourite 5 becomes [5,3,7].
                unitids = unitids.Where(m => favoriteUnitIDs.Contains(m)).Union(unitids.Where(m => !favoriteUnitIDs.Contains(m)));


                var listedAtUnitID = App.Current.ResidentProfile.ListedAtUnit?.UnitID;

                // Applied after the favourites step, so the resident's listed-at unit ends up
                // first of all.
                unitids = unitids.Where(m => listedAtUnitID == m).Union(unitids.Where(m => listedAtUnitID != m));

                // A null ProductID is treated as 0 here.
                var punitids = units.Where(m => m.ProductIDList.Contains(bookingManager.BookingInfo.ProductID ?? 0)).Select(m => m.UnitID);

                unitids = unitids.Where(m => punitids.Contains(m));

                if (bookingManager.BookingInfo.UseUnitIDList)
                {
                    // Copied to a list so that each Contains check in the filter works on a fixed
                    // set.
                    var unitIDListInStep = bookingManager.BookingInfo.UnitIDList?.ToList() ?? new List<int>();
                    unitids = unitids.Where(m => unitIDListInStep.Contains(m));
                 }

                foreach (var unitid in unitids)
                {
                    var unit = App.Current.UnitList.Where(m => m.UnitID == unitid).FirstOrDefault();
                    string dist = null;
                    if (unit is not null && !string.IsNullOrWhiteSpace(unit.Longitude) && !string.IsNullOrWhiteSpace(unit.Latitude))
                    {
                        dist = await PositionHelper.Distance(unit);
                    }

                    // Null when the unit has no slots; the tap handler then falls back to the
                    // current time.
                    var nextTime = timeSlotsOrder.Where(m => m.UnitID == unitid).Select(m => (DateTime?)m.StartTime).FirstOrDefault();

                    var offerSelectUnitItem = new OfferSelectUnitItem(unit, dist, nextTime, favoriteUnitIDs.Contains(unitid), unitid == listedAtUnitID);
                    offerSelectUnitItem.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () =>
                        {
                            bookingManager.BookingInfo.UnitID = unitid;

                            await Navigation.PushAsyncSingle(new BookingCreateTimePage(bookingManager, nextTime ?? DateTime.Now));
                        })
                    });

                    dropper.Children.Add(offerSelectUnitItem);
                }

                searchinput.IsVisible = true;
            }
            else
            {
                dropper.Children.Clear();
                var notimes = new NoTimeSlotToday();
                // The returned task is discarded on purpose, so the view is added without waiting.
                var _ = notimes.SetData(DateTime.Now, new List<DateTime>(), "Kunde för närvarande inte hämta enheter.");
                notimes.DateChange += Notimes_DateChange;
                dropper.Children.Add(notimes);
                searchinput.IsVisible = false;

                // Asks the manager to reload its unit cache after a failed load.
                bookingManager.ReloadUnitCache();
            }
        }

        async void Notimes_DateChange(object sender, EventArgs e)
        {
            // Any date change in the fallback view retries the whole load.
            await GetStuff();
        }

        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            // Animates the banner from its current height down to 0 and the padding from 10 to 0,
            // in 16 ms steps over 100 ms, then hides the banner.
            var start = offerSelectTop.Height;
            var parent = new Animation();
            var shrink = new Animation(v => offerSelectTop.HeightRequest = v, start, 0);
            var shrinkp = new Animation(v => scrollcontent.Padding = v, 10, 0);

            parent.Add(0, 1, shrink);
            parent.Add(0, 1, shrinkp);
            parent.Commit(this, "SimpleAnimation", 16, 100, Easing.SinIn, (v, c) =>
            {
                offerSelectTop.IsVisible = false;
            });

            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            // Stops an animation still running, so its finish handler cannot hide the banner after
            // it has been restored.
            this.AbortAnimation("SimpleAnimation");

            // A HeightRequest of -1 returns the banner to automatic sizing.
            offerSelectTop.HeightRequest = -1;
            offerSelectTop.IsVisible = true;
            scrollcontent.Padding = 10;


            NavigationPage.SetHasNavigationBar(this, true);
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            foreach (var item in dropper.Children)
            {
                // The search bar is shown only after unit tiles have been added, so the children
                // here are expected to be OfferSelectUnitItem.
                var g = (OfferSelectUnitItem)item;
                g.Search(searchinput.Text);
            }
        }
    }
}
