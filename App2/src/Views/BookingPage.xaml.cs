/*
 * Shows one booking through a BookingViewModel and runs its payment, check-in, video, chat, unit,
 * cancel and reschedule actions from page events. On each appearance the page records whether the
 * stored video-click ID matches this booking. If payment and check-in are possible and have not
 * been loaded yet, it fetches fee and payment info. It then starts a ten-second timer that pushes
 * time-dependent changes to the view model on the main thread until the page disappears. Each
 * server call stops when logged out, handles a non-OK result and then updates PaymentViewModel,
 * whose PaymentIsBusy flag makes PayExecute and ShowReceiptExecute return early while it is set.
 */
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using App2.Managers;
using App2.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor, started on every OnAppearing and stopped on
        /// OnDisappearing, so ticks only reach the view model while the page is shown.
        /// </summary>
        private SimpleTimer _simpleTimer;
        private BookingViewModel _pm;
        /// <summary>
        /// Set once the first FetchPaymentInfo started from OnAppearing has returned, whatever its
        /// outcome, so later appearances skip the fetch; the retry button and PayExecute can still
        /// call it directly.
        /// </summary>
        private bool _paymentIsInitialized;

        public BookingPage(BookingViewModel pm)
        {
            _pm = pm;
            InitializeComponent();

            // The callback is dispatched to the main thread before raising view-model changes,
            // because properties bound to this page's controls are updated there.
            _simpleTimer = new SimpleTimer(TimeSpan.FromSeconds(10), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _pm.BroadcastTimedependantChanges();
                });
            });

            // Assigned after InitializeComponent so the XAML bindings resolve against the view
            // model passed in.
            this.BindingContext = _pm;             
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // StartVideo stores this booking's IssueItemID before it requests video credentials,
            // so a match means the user has tried to start video for this booking.
            _pm.UserDidTryToEnterThisVideoMeeting = SettingsHelper.VideoClickedIssueItemID == _pm.IssueItemBooking.IssueItemID;

            if (_pm.PaymentViewModel.PaymentAndCheckInIsPossible && _paymentIsInitialized == false)
            {
                await FetchPaymentInfo();
                _paymentIsInitialized = true;
            }

            // Started after the awaited fetch, so no timer ticks happen while the first payment
            // info is loading.
            _simpleTimer.Start();

            _pm.IssueItemBooking.TemporaryRead = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _simpleTimer.Stop();
        }

        /// <summary>
        /// Sets the busy flag and the fetching state, asks the server for fee and payment info,
        /// then chooses one of three outcomes: receipt info when paid, called out or checked in,
        /// fee info when a fee exists, otherwise check-in not allowed. Finally it stores the amount
        /// and clears the busy flag.
        /// </summary>
        async Task FetchPaymentInfo()
        {
            _pm.PaymentViewModel.PaymentIsBusy = true;
            _pm.PaymentViewModel.BookingPagePaymentState = BookingPagePaymentState.FetchingPaymentInfo;

            // Int32.Parse throws FormatException if the booking's IssueItemID is not a whole
            // number.
            var req = new GetFeeAndPaymentInfoRequest
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                IssueItemID = Int32.Parse(_pm.IssueItemBooking.IssueItemID),
            };

            var resp = await ServiceClient.Post<GetFeeAndPaymentInfoResponse, GetFeeAndPaymentInfoRequest>("GetFeeAndPaymentInfo", req);

            if (await ServiceClient.IsLoggedOut(resp))
            {
                return; // Logged out. Don't go any further and don't evaluate anything.
            }

            if (!ServiceClient.IsOk(resp))
            {
                _pm.PaymentViewModel.BookingPagePaymentState = BookingPagePaymentState.FetchingPaymentInfoError;
                _pm.PaymentViewModel.PaymentIsBusy = false;
                return;
            }

            var PAYMENT_STATUS_CALLBACK_OK = 3;
            var PAYMENT_STATUS_CALLOUT_OK = 7;

            // Counts as checked in if the server returned a source registration document ID, or if
            // the local booking flag was set by an earlier check-in without payment.
            var isCheckedIn =
                (resp.VisitRegistration?.SourceRegistrationDocumentID != null)
                ||
                (_pm.IssueItemBooking.Booking.IsCheckedIntoSourceSystem);

            // A null Payment makes both status comparisons false through the null-conditional
            // operator.
            var isPaymentCompleted = resp.Payment?.PaymentStatus == PAYMENT_STATUS_CALLBACK_OK;
            var isCallouted = resp.Payment?.PaymentStatus == PAYMENT_STATUS_CALLOUT_OK;
            var isCheckedInFocus = (isPaymentCompleted || isCheckedIn);
            // Example: status 7 with no registration gives isCallouted true, so receipt info is
            // shown, but isCheckedInFocus stays false.
            var shouldShowReceiptInfo = (isPaymentCompleted || isCallouted || isCheckedIn);

            int amount;

            if (shouldShowReceiptInfo)
            {
                // Falls back to zero when there is no Payment, as when the booking is only checked
                // in.
                amount = resp.Payment?.Amount ?? 0;
                _pm.PaymentViewModel.UpdateFromReceipt(resp.Payment, resp.ReceiptAmountText, resp.VisitRegistration, _pm.IssueItemBooking, resp.ReceiptWarningText, isCheckedInFocus, resp.ReceiptRepaidText);
            }
            else if (resp.Fee != null)
            {
                // Example: with the setting on and NetAmount 150, the state becomes
                // CheckInNotAllowed with Amount 0. With NetAmount 0, the state is FeeInfo with
                // Amount 0, which PayExecute later routes to check-in without payment.
                if (App.Current.Settings.OnlyAllowCheckInWithoutPayment && resp.Fee.NetAmount > 0)
                {
                    _pm.PaymentViewModel.BookingPagePaymentState = BookingPagePaymentState.CheckInNotAllowed;
                    amount = 0; // No payment needed. No payment will be executed.
                }
                else
                {
                    _pm.PaymentViewModel.BookingPagePaymentState = BookingPagePaymentState.FeeInfo;
                    amount = resp.Fee.NetAmount;
                }                
            }
            else // No feeInfo, no payement => no information at all
            {
                _pm.PaymentViewModel.BookingPagePaymentState = BookingPagePaymentState.CheckInNotAllowed;
                amount = 0; // No payment needed. No payment will be executed.
            }

            _pm.PaymentViewModel.Amount = amount;
            _pm.PaymentViewModel.PaymentIsBusy = false;
        }

        /// <summary>
        /// A positive Amount starts a server payment and opens the payment page modally. A zero
        /// Amount checks in without payment, except for virtual meetings, which are refused here.
        /// </summary>
        async Task PayExecute()
        {
            if (_pm.PaymentViewModel.PaymentIsBusy)
            {
                return;
            }

            var paymentStatus = _pm.PaymentViewModel.GetCheckInPaymentStatus();

            if (!paymentStatus.ButtonInteractionIsPossible)
            {
                await DisplayAlert(paymentStatus.ErrTitle, paymentStatus.ErrMsg, "OK");
                return;
            }

            // Set before any network call so repeated taps return at the guard above until a
            // result arrives.
            _pm.PaymentViewModel.PaymentIsBusy = true;

            if (_pm.PaymentViewModel.Amount > 0)
            {
                var req = new InitializePaymentRequest
                {
                    PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                    IssueItemID = Int32.Parse(_pm.IssueItemBooking.IssueItemID)
                };

                var resp = await ServiceClient.Post<InitializePaymentResponse, InitializePaymentRequest>("InitializePayment", req);

                if (await ServiceClient.IsLoggedOut(resp))
                {
                    return; // Logged out. Don't go any further and don't evaluate anything.
                }

                if (!ServiceClient.IsOk(resp))
                {
                    _pm.PaymentViewModel.PaymentIsBusy = false;

                    await ServiceClient.HandleGeneralError(resp.Result);

                    return;
                }

                // The server reports the booking as paid, so the info is fetched again to show the
                // receipt state; FetchPaymentInfo clears the busy flag when it finishes.
                if (resp.IsAlreadyPaid)
                {
                    await FetchPaymentInfo();

                    return;
                }

                var paymentPage = new NavigationPage(new SwedbankPayPage(resp, _pm));

                // PushModalAsync completes once the modal page is shown, not when it closes, so
                // the busy flag is cleared right after this.
                await this.Navigation.PushModalAsync(paymentPage);
            }
            else
            {
                //Only allow Video button
                if (_pm.IsVirtual)
                {
                    _pm.PaymentViewModel.PaymentIsBusy = false;

                    await this.DisplayAlert("Man kan inte checka in på ett videomöte.", null, "OK");

                    return;
                }

                var resp = await CallCheckInWithoutPayment();

                if (await ServiceClient.IsLoggedOut(resp))
                {
                    return; // Logged out. Don't go any further and don't evaluate anything.
                }

                if (!ServiceClient.IsOk(resp))
                {
                    _pm.PaymentViewModel.PaymentIsBusy = false;

                    await ServiceClient.HandleGeneralError(resp.Result);

                    return;
                }

                UpdateViewModelFromCheckInWithoutPaymentResponse(resp);
            }

            _pm.PaymentViewModel.PaymentIsBusy = false;
        }

        /// <summary>
        /// The busy flag wraps the push so a second tap during navigation cannot push a second
        /// receipt page.
        /// </summary>
        async Task ShowReceiptExecute()
        {
            if (_pm.PaymentViewModel.PaymentIsBusy)
            {
                return;
            }

            _pm.PaymentViewModel.PaymentIsBusy = true;

            await this.Navigation.PushAsync(new PaymentReceiptPage(_pm.PaymentViewModel.PaymentReceiptViewModel));

            _pm.PaymentViewModel.PaymentIsBusy = false;
        }

        async void CancelBookingClicked(object sender, EventArgs e)
        {
            if (_pm.CanMeetingBeCancelled == false)
            {
                return;
            }

            await this.Navigation.PushAsync(new BookingCancelPage(_pm.IssueItemBooking));
        }

        async void Close()
        {
            await this.Navigation.PopModalAsync();
        }

        async void RescheduleBookingClicked(object sender, EventArgs e)
        {
            if (_pm.CanMeetingBeRescheduled == false)
            {
                return;
            }

            // Reloads the booking manager for the same unit starting from the current date, and
            // passes the same instant to the time page so both use one reference time.
            var bookingManager = _pm.GetBookingManager();
            var now = DateTime.Now;
            bookingManager.Load(bookingManager.UnitID, JSONHelper.DateToInt(now));
            await this.Navigation.PushAsync(new BookingCreateTimePage(bookingManager, now));
        }

        async void UnitInfoClicked(object sender, EventArgs e)
        {
            await UnitInfoCore();
        }

        async Task UnitInfoCore()
        {
            if (_pm.HasUnit == false)
            {
                return;
            }

            await Navigation.PushAsyncSingle(new UnitPage(_pm.Unit, false, false));
        }

        async void ActionClicked(object sender, EventArgs e)
        {
            if (_pm.ActionButtonIsEnabled == false)
            {
                return;
            }

            // Virtual bookings must pass the view model's start check and the permission check
            // before video starts; a denied permission ends silently. Other bookings open the unit
            // page.
            if (_pm.IsVirtual)
            {
                var (isPossible, errTitle, errMsg) = _pm.IsVirtualMeetingPossibleToStart;

                if (isPossible)
                {
                    var status = await AppHelper.CheckVideoMeetingPermissions();

                    if (status)
                    {
                        await StartVideo();
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(errTitle, errMsg, "OK");
                }
            }
            else
            {
                await UnitInfoCore();
            }
        }

        async Task StartVideo()
        {
            // Stored before the request, so OnAppearing flags the attempt even if the credential
            // call later fails.
            SettingsHelper.VideoClickedIssueItemID = _pm.IssueItemBooking.IssueItemID;

            string openTokenSessionId;

            // Group bookings use the session ID on the booking item, others the one on the issue.
            if (_pm.IsGroupBooking)
            {
                openTokenSessionId = _pm.IssueItemBooking.GroupOpenTokenSessionID;
            }
            else
            {
                openTokenSessionId = _pm.Issue.OpenTokenSessionID;
            }

            var req = new GetOpenTokenLoginCriteriaRequest
            {
                OpenTokSessionID = openTokenSessionId,
                IsGroupMeeting = _pm.IsGroupBooking,
                GroupMeetingID = _pm.ChatViewModel?.GroupMeetingID
            };

            var resp = await ServiceClient.Post<GetOpenTokenLoginCriteriaResponse, GetOpenTokenLoginCriteriaRequest>("GetOpenTokenLoginCriteria2", req);

            if (await ServiceClient.IsLoggedOut(resp))
            {
                return; // Logged out. Don't go any further and don't evaluate anything.
            }

            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);

                return;
            }
           
            // Example: an unpaid, not checked-in virtual booking with Amount 0, opened before its
            // start time, is checked in automatically. Opened after the start time, or with state
            // CheckInNotAllowed, it goes straight to video.
            if (
                _pm.PaymentViewModel.PaymentAndCheckInIsPossible
                &&
                _pm.PaymentViewModel.BookingPagePaymentState != BookingPagePaymentState.CheckInNotAllowed
                &&
                !_pm.PaymentViewModel.IsPaidAndOrCheckedIn
                &&
                _pm.IsVirtual
                &&
                _pm.PaymentViewModel.Amount == 0
                &&
                DateTime.Now < _pm.IssueItemBooking.Booking.StartTime
            )
            {
                var checkInWithoutPaymentResponse = await CallCheckInWithoutPayment();

                if (await ServiceClient.IsLoggedOut(checkInWithoutPaymentResponse))
                {
                    return; // Logged out. Don't go any further and don't evaluate anything.
                }

                // A failed automatic check-in is not reported, and the video page still opens.
                if (ServiceClient.IsOk(checkInWithoutPaymentResponse))
                {
                    UpdateViewModelFromCheckInWithoutPaymentResponse(checkInWithoutPaymentResponse);
                }
            }

            await Navigation.PushAsyncSingle(new VideoMeetingPage(resp.OpenTokenLoginCriteria.ApiKey.ToString(), openTokenSessionId, resp.OpenTokenLoginCriteria.Token, _pm.IssueItemBooking.Booking.StartTime, _pm.ChatViewModel));
        }

        private Task<CheckInWithoutPaymentResponse> CallCheckInWithoutPayment()
        {
            var req = new CheckInWithoutPaymentRequest
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                IssueItemID = Int32.Parse(_pm.IssueItemBooking.IssueItemID)
            };

            return ServiceClient.Post<CheckInWithoutPaymentResponse, CheckInWithoutPaymentRequest>("CheckInWithoutPayment", req);
        }

        private void UpdateViewModelFromCheckInWithoutPaymentResponse(CheckInWithoutPaymentResponse resp)
        {
            // No payment object and no warning text are passed, and checked-in focus is forced on,
            // so the receipt view reflects a check-in rather than a payment.
            _pm.PaymentViewModel.UpdateFromReceipt(null, resp.ReceiptAmountText, resp.VisitRegistration, _pm.IssueItemBooking, "", true, null);
            // Keeps the local flag in step so a later FetchPaymentInfo treats the booking as
            // checked in even without a server document ID.
            _pm.IssueItemBooking.Booking.IsCheckedIntoSourceSystem = resp.VisitRegistration?.IsRegisteredInSourceSystem() ?? false;
        }

        async void ChatClicked(object sender, EventArgs e)
        {
            if (_pm.ChatViewModel.ChatExists == false)
            {
                return;
            }

            var chatPage = new ChatPage(_pm.ChatViewModel);

            await this.Navigation.PushAsync(chatPage);
        }

        void ConnectionProblemsTapped(object sender, EventArgs e)
        {
            // Reads the configured help address and appends this booking's meeting code as a query
            // parameter before opening it.
            var connectionProblemsURL = AppHelper.ValueForKey(App.Current.Settings.SettingList, "CONNECTIONPROBLEMSURL");
            var builder = new UriBuilder(connectionProblemsURL);

            var query = System.Web.HttpUtility.ParseQueryString(builder.Query);
            // Assigning through the indexer replaces any meetingCode already present in the
            // configured query rather than adding a second one.
            query["meetingCode"] = _pm.IssueItemBooking.MeetingCode;

            builder.Query = query.ToString();
            var url = builder.Uri.ToString();

            AppHelper.OpenUriSafe(url);
        }

        /// <summary>
        /// Not guarded by the busy flag; FetchPaymentInfo sets the flag itself and resets the
        /// state.
        /// </summary>
        private async void RetryFetchPaymentInfoButton_Clicked(object sender, EventArgs e)
        {
            await FetchPaymentInfo();
        }
       
        private async void Payment_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored whenever the view model reports that the payment area cannot be
            // used.
            if (!_pm.PaymentViewModel.ButtonInteractionIsPossible)
            {
                return;
            }

            if (_pm.PaymentViewModel.BookingPagePaymentState == BookingPagePaymentState.ReceiptInfo)
            {
                await ShowReceiptExecute();
            }
            else if (_pm.PaymentViewModel.BookingPagePaymentState == BookingPagePaymentState.FeeInfo)
            {
                // Virtual bookings with nothing to pay are checked in when the video starts, so
                // tapping here does nothing.
                if (_pm.IsVirtual && _pm.PaymentViewModel.Amount == 0)
                {
                    return;// Payment is alredy insterted
                }

                await PayExecute();
            }
        }
    }
}
