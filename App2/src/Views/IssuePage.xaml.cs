/*
 * Shows a single issue as a page: a header, an offer banner, an optional pathway, a history of
 * cancelled or undone items, and a button that ends the issue. The constructor lays out the page
 * and draws it once. The first Reload, which OnAppearing triggers, then skips the refresh. Later
 * appearances fetch the issue list again, swap in the fresh copy of this issue, and redraw. Each
 * Reload ends by marking unread bookings as read. The isLoading flag is set while ending the
 * issue, and it blocks closing, the back button and a second finish attempt until the request is
 * done.
 */
using _WELVOTRO.MobileCommon;
using App2.Managers;
using App2.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssuePage : ContentPage, IRedrawablePage
    {
        /// <summary>
        /// The issue being shown. It is replaced on each successful Reload by the matching entry
        /// from the refreshed list.
        /// </summary>
        Issue issue;
        /// <summary>
        /// hasClosed stops a second modal pop. isOpeningChat stops overlapping chat opens.
        /// preventReloadOfGUIOnce skips the fetch on the first Reload after construction. isLoading
        /// blocks user exits while the issue is being ended.
        /// </summary>
        bool hasClosed, isOpeningChat, preventReloadOfGUIOnce, isLoading;

        /// <summary>
        /// Only builds the XAML. The issue stays null, and nothing is drawn.
        /// </summary>
        public IssuePage()
        {
            InitializeComponent();
        }

        public IssuePage(Issue issue) 
        {
            // Clears the app-wide unit marker before this page builds its content.
            App.Current.CameFromUnitID = null;
            this.issue = issue;
            InitializeComponent();
            // Init must run before Redraw, because both read issue, and Init also sets the header
            // and the banner.
            Init();
            Redraw();
            // The constructor has just drawn from the passed issue, so the first Reload skips a
            // network fetch that would only redraw the same data.
            preventReloadOfGUIOnce = true;
        }

        /// <summary>
        /// On the skipped path it still runs SetBookingRead, so bookings get marked read on first
        /// appearance without a fetch.
        /// </summary>
        public async System.Threading.Tasks.Task Reload(){
            if(preventReloadOfGUIOnce){
                preventReloadOfGUIOnce = false;
            }
            else
            {
                // A logged-out response ends the method silently. Other failures report the error
                // when a response exists, and then return without redrawing or marking anything
                // read.
                var resp = await App.Current.IssueManager.GetIssueListResponse(true);
                if (await ServiceClient.IsLoggedOut(resp.Item1))
                    return;

                if(!ServiceClient.IsOk(resp.Item1)){
                    if (resp.Item1 != null)
                        await ServiceClient.HandleGeneralError(resp.Item1.Result);
                    return;
                }
                // If the issue is no longer in the list the current issue is kept for Redraw and
                // SetBookingRead.
                issue = App.Current.IssueManager.IssueList.
                FirstOrDefault(m => m.IssueID == issue.IssueID) ?? issue;
                Redraw();
            }
            SetBookingRead();
        }

        /// <summary>
        /// The BookingsStoredAsRead flag is set before the await, so a Reload during the request
        /// won't send the same IDs again. The issue version is bumped only when at least one ID was
        /// unread, for example 2 unread bookings give 1 request and 1 version update.
        /// </summary>
        async void SetBookingRead()
        {
            if(!issue.BookingsStoredAsRead)
            {
                // Each unread booking's string IssueItemID is parsed as an int for the request.
                var issueItemIDList = issue.IssueItemBookingList.
                        Where(m => m.IsUnread).
                        Select(m => int.Parse(m.IssueItemID)).ToList();
                issue.BookingsStoredAsRead = true;
                await AppHelper.SetBookingRead(issueItemIDList);
                if(issueItemIDList.Count > 0)
                    App.Current.IssueManager.UpdateIssuesVersion();
            }
        }

        void Init()
        {
            // The close button is a 60 by 60 square placed just below the safe top padding. The
            // scroll view is shifted up by that same padding, so its content starts at the very
            // top of the screen.
            var closeButtonWidth = 60;
            AbsoluteLayout.SetLayoutBounds(closeButton, new Rectangle(
                0,
                App.Current.SafeTopPadding,
                closeButtonWidth,
                closeButtonWidth));
            scrollView.Margin = new Thickness(
                0,
                -App.Current.SafeTopPadding,
                0,
                0);
            var title = issue.Header;
            headerLabel.Text = title;
            this.Title = title;
            // The banner's second flag is true only for an inactive issue. The other flags are the
            // same in both branches.
            if(!issue.IsActive)
                offerbanner.Init(OfferMiniMakers.MakeOfferMiniViewModel(issue), true, false, true);
            else
                offerbanner.Init(OfferMiniMakers.MakeOfferMiniViewModel(issue), false, false, true);
        }

        /// <summary>
        /// Every appearance, including a return from a pushed page, goes through Reload.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Reload();
        }

        public void Redraw()
        {
            // The null-conditional chain yields null when the pathway or its step list is missing.
            // null > 0 is false, so the control is hidden in that case as well as when there are
            // no steps.
            if (issue.Pathway?.PathwayStepList?.Count() > 0)
            {
                pathwayControl.SetPathway(issue);
                pathwayControl.IsVisible = true;
            }
            else
                pathwayControl.IsVisible = false;

            SetHistoryList(issue);

            // An active issue gets the cancel colour at full opacity. An inactive one gets the
            // light colour at 40% opacity, so it looks disabled. FinishIssueClicked separately
            // ignores taps on it.
            finishIssueLabel.TextColor = issue.IsActive ? (Color)Application.Current.Resources["CancelTextColor"] : (Color)Application.Current.Resources["LightTextColor"];
            finishIssueLabel.Opacity = issue.IsActive ? 1 : .4;

            finishBoxView.SetValue(AutomationProperties.HelpTextProperty, issue.IsActive ? "Knapp" : "Inaktiv knapp");

            // A stop by the resident takes precedence over a system stop for the text. Either one
            // shows the finished label and hides the finish grid.
            finishedIssueLabel.IsVisible = (issue.StoppedByResidentDateTime != null || issue.StoppedBySystemDateTime != null);
            finishedIssueLabel.Text = issue.StoppedByResidentDateTime != null ? "Ärendet är avslutat av dig"
                : issue.StoppedBySystemDateTime != null ? "Ärendet är automatiskt avslutat p.g.a inaktivitet"
                : "";
            finishIssueGrid.IsVisible = !finishedIssueLabel.IsVisible;
        }
        void SetHistoryList(Issue issue)
        {
            // Rebuilds the history from scratch on every redraw, so repeated Reloads do not
            // duplicate rows.
            historyDropper.Children.Clear();

            // Gathers three kinds of history: bookings cancelled by the resident, drop-ins the
            // resident left, and undone EP items. Each becomes an (ID, time) pair.
            var issueItemBookings = issue.IssueItemBookingList.Where(m => m.BookingStatus == (int)eIssueBookingStatus.CancelledByResident).ToList();
            var issueItemDropIns = issue.IssueItemDropInList.Where(m => m.DropInStatusIsCancelledByResident).ToList();
            var issueItemEps = issue.IssueItemEPList.Where(m => m.IsUndone).ToList();

            var tupleList = new List<Tuple<string, DateTime>>();
            issueItemBookings.ForEach(x => { tupleList.Add(new Tuple<string, DateTime>(x.IssueItemID, x.Booking.StartTime)); } );
            issueItemDropIns.ForEach(x => { tupleList.Add(new Tuple<string, DateTime>(x.IssueItemID, x.SavedTimestamp)); });
            // EP IDs are not strings here, so they are turned into strings to share one list with
            // the others. The same conversion is used in the lookup below.
            issueItemEps.ForEach(x => { tupleList.Add(new Tuple<string, DateTime>(x.IssueItemID+"", x.SavedTimestamp)); });

            // Sorted oldest first. For example, an EP undone at 09:00 is listed before a booking
            // that starts at 10:00. Bookings sort by their start time, and the other kinds by
            // their saved timestamp.
            tupleList = tupleList.OrderBy(x => x.Item2).ToList();

            // Each ID is looked up again in all three lists. If an ID occurs in more than one, the
            // booking match is used first, then the drop-in, then the EP.
            foreach (var issueItemID in tupleList.Select(x => x.Item1))
            {
                var cancelledIssueItemBooking = issueItemBookings.FirstOrDefault(x => x.IssueItemID == issueItemID);
                var cancelledIssueItemDropIn = issueItemDropIns.FirstOrDefault(x => x.IssueItemID == issueItemID);
                var cancelledIssueItemEP = issueItemEps.FirstOrDefault(x => x.IssueItemID + "" == issueItemID);


                CancelledIssueItem newItem = null;

                if (cancelledIssueItemBooking != null)
                {
                    var timeTypeMap = AppHelper.GetTimeTypeMap(cancelledIssueItemBooking.Booking.IsVirtual, cancelledIssueItemBooking.Booking.SourceTimeTypeName);
                    var icon = timeTypeMap.Icon;
                    var header = timeTypeMap.Name;
                    var beginTime = cancelledIssueItemBooking.Booking.StartTime;
                    var status = "Avbokad";
                    var issueItemID2 = new ChatGrid(cancelledIssueItemBooking.IssueItemID, OpenChat);
                    var openItem = new Action(() => { OpenCancelledBooking(cancelledIssueItemBooking); });
                    
                    newItem = new CancelledIssueItem(
                        icon,
                        header,
                        beginTime,
                        status,
                        issueItemID2,
                        openItem,
                        cancelledIssueItemBooking.ShowUnreadBadge ? new NotifyInfoObject("Ny", "Ny oläst händelse."): null
                    );
                }
                else if (cancelledIssueItemDropIn != null)
                {
                    var icon = AppHelper.GetIconText((int)Enums.ActionTypeEnums.Walkin);
                    var header = "Drop-In möte";
                    var beginTime = cancelledIssueItemDropIn.SavedTimestamp;
                    var status = "Lämnade kön";
                    // The drop-in row builds its chat and its open action from the manager's view
                    // model for that ID, not from the raw item.
                    var issueItemDropInViewModel = App.Current.IssueManager.GetIssueItemDropInViewModel(cancelledIssueItemDropIn.IssueItemID);
                    var chatGrid = new ChatGrid(issueItemDropInViewModel.IssueItemID, OpenChat);
                    var openItem = new Action(() => { OpenCancelledDropIn(issueItemDropInViewModel); });
                    newItem = new CancelledIssueItem(
                        icon,
                        header,
                        beginTime,
                        status,
                        chatGrid,
                        openItem,
                        null
                    );
                }
                else if (cancelledIssueItemEP != null)
                {
                    var icon = AppHelper.GetIconText((int)Enums.ActionTypeEnums.Action);
                    var header = cancelledIssueItemEP.Header;
                    var beginTime = cancelledIssueItemEP.SavedTimestamp;
                    var status = "Ångrad";
                    var chatGrid = new ChatGrid(cancelledIssueItemEP.IssueItemID+"", OpenChat);
                    var openItem = new Action(() => { OpenCancelledEP(cancelledIssueItemEP); });
                    newItem = new CancelledIssueItem(
                        icon,
                        header,
                        beginTime,
                        status,
                        chatGrid,
                        openItem,
                        null
                    );
                }
                if (newItem != null)
                    historyDropper.Children.Add(newItem);
            }

            // The accessibility text reports the number of collected entries, which equals the
            // number of rows added.
            if (tupleList.Count() > 0)
            {
                historyStackLayout.IsVisible = true;
                historyLabel.SetValue(AutomationProperties.HelpTextProperty,
                                      $"Rubrik. Ärendet har {tupleList.Count()} historiska poster.");

            }
            else
            {
                historyStackLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// The three Open methods push a detail page for the cancelled item, together with the
        /// current issue, through PushAsyncSingle.
        /// </summary>
        async void OpenCancelledBooking(IssueItemBooking issueItemBooking)
        {
            var cancelledBookingPageViewModel = new BookingViewModel(issueItemBooking, issue);
            var cancelledBookingPage = new BookingPage(cancelledBookingPageViewModel);
            await Navigation.PushAsyncSingle(cancelledBookingPage, true);
        }

        async void OpenCancelledDropIn(IssueItemDropInViewModel issueItemDropInViewModel)
        {
            var cancelledDropInPage = new DropInPage(issueItemDropInViewModel, issue, true);
            await Navigation.PushAsyncSingle(cancelledDropInPage, true);
        }

        async void OpenCancelledEP(IssueItemEP ep)
        {
            var cancelledEPPage = new LabOrderPage(ep, issue, false, false);
            await Navigation.PushAsyncSingle(cancelledEPPage, true);
        }

        /// <summary>
        /// The guard drops taps while a chat is loading. The flag is cleared after a failed
        /// response or after the chat page is pushed.
        /// </summary>
        async void OpenChat(ChatViewModel chatViewModel){
            if(isOpeningChat) return;
            isOpeningChat = true;
            var chatManager = new ChatManager(chatViewModel);
            var resp = await chatManager.GetChatResponse();

            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if(!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                isOpeningChat = false;
                return;
            }

            var page = new ChatPage(
                    chatManager.ChatViewModel
            );
            await Navigation.PushAsync(page, true);
            isOpeningChat = false;
        }

        /// <summary>
        /// Ignored while ending the issue is in progress, and after the first close, so the modal
        /// is popped at most once.
        /// </summary>
        async void Close_Tapped(object sender, EventArgs e)
        {
            if (hasClosed || isLoading)
                return;
            hasClosed = true;
            await Navigation.PopModalAsync();
        }

        void setLoading(bool loading)
        {
            isLoading = loading;
        }

        /// <summary>
        /// Returning true swallows the hardware back press while loading.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isLoading)
                return true;
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Sets the loading state right after the guard, so the close button, the back button and
        /// further taps are blocked through the dialogs and the request.
        /// </summary>
        async void FinishIssueClicked(object sender, EventArgs e)
        {
            if(!issue.IsActive || isLoading)
                return;
            setLoading(true);
            if (!issue.CanBeStopped){
                // True when some pathway step refers to one of this issue's bookings and has
                // StepStatus 2. That picks which of the two explanations is shown.
                var anyCommingBookings =
                issue.IssueItemBookingList != null &&
                issue.Pathway?.PathwayStepList != null &&
                issue.Pathway.PathwayStepList.Any(m => issue.IssueItemBookingList.Select(n => n.IssueItemID).ToList().Contains(m.IssueItemID) && m.StepStatus == 2);

                string stopReasonText;
                if (anyCommingBookings)
                    stopReasonText = "Du har en framtida mötesbokning som gör att ärendet inte kan avslutas. Avboka mötet och försök igen.";
                else
                    stopReasonText = "Vården har börjat behandla ditt ärende och det går därför inte att avsluta.";

                await App.Current.MainPage.DisplayAlert("Kan ej avsluta ärende", 
                                                         stopReasonText, "OK");
                setLoading(false);
                return;
            }
            var answer = await App.Current.MainPage.DisplayAlert("Avsluta ärende", 
                                                                 "Vill du avsluta detta ärende?\n\n" +
                                                                 "Ärendet kommer att flyttas till tidigare ärenden. " +
                                                                 "Aktiviteter som ej är utförda kommer att inaktiveras.", 
                                                                   "Ja, avsluta", 
                                                                   "Nej");
            if (!answer){
                setLoading(false);
                return;
            }
            // The progress overlay is added to the page's absolute layout. It is removed if the
            // request fails, and otherwise left showing its done text until the page closes.
            var progress = new Progress()
            {
                IsVisible = true,
                StatusText = "Avslutar...",
                CancelMessage = "Vill du avbryta?"
            };
            absoluteLayout.Children.Add(progress);

            var req = new StopBehaviourTreeRequest{
                offerID = issue.OfferID,
                IssueID = issue.IssueID
            };
            // Sends the issue's offer ID and issue ID to StopBehaviourTree. A logged-out response
            // returns at once.
            var resp = await ServiceClient.Post<StopBehaviourTreeResponse, StopBehaviourTreeRequest>("StopBehaviourTree", req);
            if (await ServiceClient.IsLoggedOut(resp))
                return;

            if(!ServiceClient.IsOk(resp)){
                absoluteLayout.Children.Remove(progress);
                await ServiceClient.HandleGeneralError(resp.Result);
                setLoading(false);
                return;
            }

            // The issue list is reloaded without waiting for it. Then the done state shows for 2
            // seconds before the modal closes. isLoading stays set, so the page cannot be closed
            // twice meanwhile.
            App.Current.IssueManager.LoadIssues();

            progress.SetDone("Avslutad");
            await System.Threading.Tasks.Task.Delay(2000);
            await Navigation.PopModalAsync();
        }
    }
}
