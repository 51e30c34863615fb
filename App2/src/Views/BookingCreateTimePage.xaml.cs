/*
 * Lets the user pick a time slot on one day for the booking unit held by the shared
 * BookingManager. Each date change goes through SetDate and then GetStuff, which clears the slot
 * area, shows the loading state and passes the server response to HandleServerResponse.
 * HandleServerResponse either builds one grid of time buttons per resource, or fills the
 * noTimeSlotToday panel with other dates or an error text. showCalendarButtons is cleared while
 * loading and set again from the response; it gates every date-navigation handler and picks the
 * look of the arrow buttons. Tapping a slot copies it into BookingInfo and then either reschedules
 * the existing booking or moves on to the next booking page. Bottom padding is measured in two
 * steps so the scroll content fills the visible height.
 */
using App2.Managers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingCreateTimePage : ContentPage
    {
        /// <summary>
        /// False until the first OnAppearing, so the first appearance always loads; later
        /// appearances reload only when NeedsReload says so.
        /// </summary>
        bool isInitiated = false;
        /// <summary>
        /// Cleared by IsLoading(true) and set by HandleServerResponse, possibly to the value
        /// noTimeSlotToday.SetData returns; while false, the date handlers ignore taps.
        /// </summary>
        bool showCalendarButtons = false;
        BookingManager bookingManager;
        /// <summary>
        /// Day whose slots are shown; written only by SetDate and sent as JSONHelper.DateToInt in
        /// every slot request.
        /// </summary>
        System.DateTime SelectedDate;

        protected override bool OnBackButtonPressed()
        {
            // Going back removes any slot chosen on this page from the shared manager.
            bookingManager.SelectedTimeSlot = null;
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Builds only the XAML; bookingManager stays null, and OnAppearing and OnBackButtonPressed
        /// read it.
        /// </summary>
        public BookingCreateTimePage()
        {
            InitializeComponent();
        }

        public BookingCreateTimePage(BookingManager bookingManager, DateTime nextTime)
        {
            this.bookingManager = bookingManager;
            InitializeComponent();

            // A non-null BookingToReschedule puts the page in reschedule mode: the title shows the
            // old start time, and the top offer selector is hidden.
            var issueToReschedule = bookingManager.BookingToReschedule;
            Title = issueToReschedule != null ? "Ändra tiden " + issueToReschedule.Booking.StartTime.ToString("yyyy-MM-dd HH:mm") : "Välj tidpunkt";

            // The panel shown when a day has no slots raises DateChange with DateChangedEventArgs;
            // QuickDateSelected casts to that type.
            this.noTimeSlotToday.DateChange += QuickDateSelected;
            // Only sets the date label and button look here; the first fetch happens in
            // OnAppearing.
            SetDate(nextTime);

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                AutomationProperties.SetHelpText(datepicker, "Datumväljare");

                AutomationProperties.SetName(btnForward, "Nästa dag");
                AutomationProperties.SetHelpText(btnForward, "Knapp");

                AutomationProperties.SetName(btnBack, "Föregående dag");
                AutomationProperties.SetHelpText(btnBack, "Knapp");
            }

            this.offerSelectTop.IsVisible = issueToReschedule == null;

            this.offerSelectTop.Init(bookingManager, 1);
        }

        protected override async void OnAppearing()
        {

            base.OnAppearing();

            // NeedsReload gets the same unit and integer date that GetStuff would request, so
            // returning from a later page refetches only when the manager reports it is needed.
            if (!isInitiated || this.bookingManager.NeedsReload(bookingManager.BookingInfo.UnitID, JSONHelper.DateToInt(this.SelectedDate)))
            {
                // Set before the await, so the flag is already true if the page appears again
                // while the fetch is running.
                isInitiated = true;
                await GetStuff();
            }
        }

        /// <summary>
        /// Shows or hides the spinner and keeps the rest of the page in step with it: on false, the
        /// slot area fades in over 250 ms only if HandleServerResponse added resource groups;
        /// otherwise it is hidden.
        /// </summary>
        void IsLoading(bool isloading)
        {
            loading.IsVisible = isloading;

            if (!isloading && this.dropper.Children.Count() > 0)
            {
                this.dropper.Opacity = 0;
                this.dropper.IsVisible = true;
                this.dropper.FadeTo(1, 250);
            }
            else
            {
                this.dropper.IsVisible = false;
            }


            // Only the loading case resets these; on false, the values HandleServerResponse chose
            // are kept.
            if(isloading)
            {
                this.noTimeSlotToday.IsVisible = false;
                this.showCalendarButtons = false;
            }

            // Any visibility change alters content height, so padding and the arrow-button look
            // are recomputed each time.
            this.FixPaddingAfterGUIChange();
            UpdateCalendarButtons(SelectedDate);
        }

        async Task GetStuff()
        {
            // Cleared first so old buttons never show next to the new day's slots.
            this.dropper.Children.Clear();

            IsLoading(true);

            try
            {
                TimeSlotsResponse resp = await bookingManager.GetTimeSlotsResponse(bookingManager.BookingInfo.UnitID, JSONHelper.DateToInt(SelectedDate));

                // A logged-out response ends the method here, before HandleServerResponse or
                // IsLoading(false) runs.
                if (await ServiceClient.IsLoggedOut(resp))
                    return;

                if (!ServiceClient.IsOk(resp))
                {
                    // LogicalError results skip the general error handler; every non-OK response
                    // still reaches HandleServerResponse, which shows the "could not fetch" text.
                    if(resp.Result.ResultCode != "LogicalError")
                        await ServiceClient.HandleGeneralError(resp.Result);
                    
                    HandleServerResponse(resp);
                    IsLoading(false);
                    return;
                }

                HandleServerResponse(resp);
                IsLoading(false);

            }
            catch(Exception)
            {
                // Exceptions go on to the caller, which is an async void handler or OnAppearing.
                throw;
            }
           
        }

        void HandleServerResponse(TimeSlotsResponse resp)
        {
            // Set first as the default; the no-slot branches replace it with SetData's result.
            this.showCalendarButtons = true;

            if (ServiceClient.IsOk(resp))
            {
                var times = new List<TimeSlot>();
                var availableDates = new List<DateTime>();

                if (resp.TimeSlotUnitSegmentResponseList != null)
                {
                    // Only the segment for the booked unit is used; if none matches, times stays
                    // empty and the no-slot panel is shown.
                    var st = resp.TimeSlotUnitSegmentResponseList.Where(m => m.UnitID == bookingManager.BookingInfo.UnitID).FirstOrDefault();
                    if (st != null)
                    {
                        // Keeps slots on the selected day that start after now, ordered by time
                        // and then resource name. For example, at 14:20 today a 14:00 slot is
                        // dropped and a 14:30 slot is kept.
                        times = st.TimeSlotList.Where(m => m.StartTime.Date == SelectedDate.Date && m.StartTime > DateTime.Now).OrderBy(m => m.StartTime).ThenBy(m => m.SourceResourceName).ToList();

                        // Dates the no-slot panel can offer instead; a null list becomes an empty
                        // one.
                        availableDates = (st.AvailableDates ?? new List<int>()).Select(m => m.IntToDate().Value).ToList();
                    }
                }

                if (times.Count() == 0)
                {
                    showCalendarButtons = noTimeSlotToday.SetData(SelectedDate, availableDates);

                    noTimeSlotToday.IsVisible = true;
                    return;
                }

                // Made visible at opacity 0 so IsLoading(false) can fade it in.
                this.dropper.IsVisible = true;
                this.dropper.Opacity = 0;

                

                // Distinct keeps first-seen order, and times is sorted by start, so resource
                // groups appear in order of their earliest slot.
                var groups = times.Select(m => m.SourceResourceID).Distinct();
                foreach (var resource in groups)
                {
                    var ftimes = times.Where(m => m.SourceResourceID == resource).ToList();

                    var sc = new OfferSelectResourceItem(ftimes.FirstOrDefault().SourceResourceName);

                    // Nominal button width used only to work out the column count; Android uses 75
                    // instead of 65.
                    int buttonWidth = 65;
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    {
                        buttonWidth = 75;
                    }

                    // Columns that fit across the screen, rounded down: a width of 360 gives 4
                    // columns on Android (4.8) and 5 on iOS (5.5).
                    var maxPerRow = Math.Floor((double)App.Current.ScreenWidth / buttonWidth);

                   


                    for (int i = 0; i < maxPerRow; i++)
                    {

                        // Star columns share the width equally, so a row with fewer buttons keeps
                        // the same column widths.
                        sc.publicdropper.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    }

                    var currentGridRow = -1;
                    for (int i = 0; i < ftimes.Count(); i++)
                    {
                        // A new auto-height row starts at every multiple of maxPerRow. With 4
                        // columns and 9 slots, rows 0, 1 and 2 are created, and slot 8 goes to
                        // column 0 of row 2.
                        if (0 == (i % maxPerRow))
                        {
                            currentGridRow++;
                            sc.publicdropper.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        }

                        var te = ftimes.ElementAt(i);


                        var b = new TimeSlotButton
                        {
                            Text = te.StartTime.ToString("HH:mm"),
                            TimeSlot = te,
                            Style = (Style)Application.Current.Resources["buttonGrey"],
                            CornerRadius = 10
                        };

                        b.Clicked += TimeSlotSelected;

                        AutomationProperties.SetIsInAccessibleTree(b, true);

                        if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            AutomationProperties.SetHelpText(b, "Knapp");
                        }

                        sc.publicdropper.Children.Add(b, i % (int)maxPerRow, currentGridRow);

                    }

                    dropper.Children.Add(sc);

                }
            }
            else
            {
                showCalendarButtons = noTimeSlotToday.SetData(SelectedDate, new List<DateTime>(), "Kunde för närvarande inte hämta lediga tider.");
                noTimeSlotToday.IsVisible = true;
            }
        }

        /// <summary>
        /// Copies every field of the chosen slot into BookingInfo before choosing the next step.
        /// </summary>
        async void TimeSlotSelected(object sender, EventArgs e)
        {
            TimeSlotButton button = (TimeSlotButton)sender;
            bookingManager.SelectedTimeSlot = button.TimeSlot;

            bookingManager.BookingInfo.StartTime = bookingManager.SelectedTimeSlot.StartTime;
            bookingManager.BookingInfo.EndTime = bookingManager.SelectedTimeSlot.EndTime;
            bookingManager.BookingInfo.SourceID = bookingManager.SelectedTimeSlot.SourceID;
            bookingManager.BookingInfo.SourceResourceID = bookingManager.SelectedTimeSlot.SourceResourceID;
            bookingManager.BookingInfo.SourceResourceName = bookingManager.SelectedTimeSlot.SourceResourceName;
            bookingManager.BookingInfo.SourceTimeTypeID = bookingManager.SelectedTimeSlot.SourceTimeTypeID;
            bookingManager.BookingInfo.SourceTimeTypeName = bookingManager.SelectedTimeSlot.SourceTimeTypeName;
            bookingManager.BookingInfo.SourceAdapterID = bookingManager.SelectedTimeSlot.SourceAdapterID;

            if (bookingManager.BookingToReschedule != null)
            {
                // Reschedule mode asks for confirmation and saves here instead of going to another
                // page.
                await RescheduleBooking();
            }
            else if(this.bookingManager.HasFormAttachment)
            {
                // With a form attachment the details page is skipped and the confirm page follows
                // directly.
                await Navigation.PushAsyncSingle(new BookingCreateConfirmPage(bookingManager));
            }
            else
            {
                await Navigation.PushAsyncSingle(new BookingCreateDetailsPage(bookingManager));
            }
        }

        /// <summary>
        /// Asks for confirmation, showing time, resource and unit name; the unit name is blank when
        /// UnitList has no match. On confirm it overlays a progress view and posts the request the
        /// manager builds from its current state.
        /// </summary>
        async Task RescheduleBooking()
        {
            var bookingTime = bookingManager.BookingInfo.StartTime.ToString("yyyy-MM-dd HH:mm");
            var resource = bookingManager.SelectedTimeSlot.SourceResourceName;
            var unit = App.Current.UnitList.Where(m => m.UnitID == bookingManager.SelectedTimeSlot.UnitID).FirstOrDefault();

            if (await App.Current.MainPage.DisplayAlert("Ändra mötestid", "Vill du ändra till denna mötestid?\n\n" + bookingTime + "\n" + resource + "\n" + unit?.UnitName, "Ändra", "Avbryt"))
            {
                Progress progressWin = new Progress();
                progressWin.IsVisible = true;
                progressWin.StatusText = "Ändrar mötestid...";
                progressWin.CancelMessage = "Vill du avbryta ändringen?";
                absoluteLayout.Children.Add(progressWin);

                var request = bookingManager.GetRescheduleBookingRequest();

                RescheduleBookingResponse resp = await ServiceClient.Post<RescheduleBookingResponse, RescheduleBookingRequest>("RescheduleBooking", request);

                if (await ServiceClient.IsLoggedOut(resp))
                    return;

                if (!ServiceClient.IsOk(resp))
                {
                    // On failure the overlay is removed so the user can pick another slot; a
                    // logged-out response returns and leaves the overlay in place.
                    absoluteLayout.Children.Remove(progressWin);
                    await ServiceClient.HandleGeneralError(resp.Result);
                    return;
                }

                // On success the issue list is reloaded and the done message stays up for 2
                // seconds before the modal stack is popped.
                App.Current.IssueManager.LoadIssues();
                progressWin.SetDone("Mötestid ändrad");

                await Task.Delay(2000);

                await this.Navigation.PopModalAsync();
            }
        }

        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            
        }

        async void QuickDateSelected(object sender, EventArgs e)
        {
            // A null sender refetches the current date without changing it.
            if(sender != null)
                SetDate(((DateChangedEventArgs)e).NewDate);

            await GetStuff();
        }

        async void DateForwardClicked(object sender, EventArgs e)
        {
            if (!showCalendarButtons)
                return;

            // Moving forward has no upper limit; only the back button is bounded.
            SetDate(SelectedDate.AddDays(1));
   
            await GetStuff();
            
        }

        async void DateBackClicked(object sender, EventArgs e)
        {

            if (!showCalendarButtons)
                return;

            var newDate = SelectedDate.AddDays(-1);
            
            // The back button cannot go before today. For example, if SelectedDate is today,
            // yesterday is less than today, so the tap is ignored.
            if (newDate.Date < DateTime.Now.Date)
                return;

            SetDate(newDate);

            await GetStuff();
        }

        void DateSelectClicked(object sender, EventArgs e)
        {
            if (!showCalendarButtons)
                return;

            // Opens the hidden date popup at the current date; the fetch follows in
            // datepopup_Unfocused.
            datepopup.Date = SelectedDate;
            datepopup.Focus();
        }

        async void datepopup_Unfocused(object sender, FocusEventArgs e)
        {
            // Refetches whenever the popup loses focus, even if the date did not change.
            SetDate(datepopup.Date);

            await GetStuff();
        }

        void SetDate(DateTime date)
        {
            SelectedDate = date;

            // Today and tomorrow get fixed labels; other days show a sentence-cased Swedish
            // weekday and date.
            if (date.Date == DateTime.Now.Date)
            {
                datepicker.Text = "Idag";
            }
            else if(date.Date == DateTime.Now.AddDays(1).Date)
            {
                datepicker.Text = "Imorgon";
            }
            else
            {
                datepicker.Text = AppHelper.SentenceCase(SelectedDate.ToString("dddd, dd MMM", new CultureInfo("sv-SE")));
            }

            UpdateCalendarButtons(date);
        }

        /// <summary>
        /// Styles the arrow and date buttons to match what the handlers accept: the back arrow
        /// looks inactive on today, just as DateBackClicked refuses to go earlier, and everything
        /// looks inactive while showCalendarButtons is false.
        /// </summary>
        void UpdateCalendarButtons(DateTime date)
        {
            if (showCalendarButtons)
            {
                if (date.Date == DateTime.Now.Date)
                {
                    btnBack.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["InputBorderColor"];
                    btnBack.ImageSource = "left_inactive.png";
                }
                else
                {
                    btnBack.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"];
                    btnBack.ImageSource = "left_default.png";
                }

                btnForward.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"];
                btnForward.ImageSource = "right_default.png";

                datepicker.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"];
                datepicker.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"];
            }
            else
            {
                btnBack.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["InputBorderColor"];
                btnBack.ImageSource = "left_inactive.png";

                btnForward.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["InputBorderColor"];
                btnForward.ImageSource = "right_inactive.png";

                datepicker.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["InputBorderColor"];
                datepicker.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["InputBorderColor"];
            }
        }

        /// <summary>
        /// Second step of the padding measurement; it removes itself, so it runs once per
        /// FixPaddingAfterGUIChange call. It collapses the fake spacer and subtracts the date row,
        /// scroll padding and each visible content block from the scroller height. The remainder,
        /// never below 0, becomes the real bottom padding.
        /// </summary>
        void Bottompaddingfake_SizeChanged(object sender, EventArgs e)
        {
            this.bottompaddingfake.SizeChanged -= Bottompaddingfake_SizeChanged;

            this.bottompaddingfake.HeightRequest = 0;

            var height = this.scroller.Height;


            // A height of -1 means the scroller has not been laid out yet.
            if (height == -1)
                return;

            height -= this.dateobjects.Height + this.dateobjects.Margin.Top + this.dateobjects.Margin.Bottom;
            height -= this.scrollcontent.Padding.Top + this.scrollcontent.Padding.Bottom;

            if (this.dropper.IsVisible)
                height -= this.dropper.Height + this.dropper.Margin.Top + this.dropper.Margin.Bottom;

            if (this.loading.IsVisible)
                height -= this.loading.Height + this.loading.Margin.Top + this.loading.Margin.Bottom;

            if (this.noTimeSlotToday.IsVisible)
                height -= this.noTimeSlotToday.Height + this.noTimeSlotToday.Margin.Top + this.noTimeSlotToday.Margin.Bottom;

            bottompadding.HeightRequest = Math.Max(height, 0);
        }

        void FixPaddingAfterGUIChange()
        {
            // Subscribing before the HeightRequest change below lets the resulting SizeChanged run
            // the measurement after layout; if the method returns early, the handler waits for the
            // next size change.
            this.bottompaddingfake.SizeChanged += Bottompaddingfake_SizeChanged;

            var height = this.scroller.Height;



            if (height == -1)
                return;

            height -= this.dateobjects.Height + this.dateobjects.Margin.Top + this.dateobjects.Margin.Bottom;


            // Stretches the fake spacer to the space below the date row, which forces a new layout
            // pass that raises SizeChanged.
            bottompaddingfake.HeightRequest = height;
        }

    }
}
