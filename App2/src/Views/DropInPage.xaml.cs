/*
 * Drives a drop-in queue page where a resident joins or leaves a unit's queue, starts a video
 * meeting, opens chat or views unit info. The constructor wires four commands to JoinQueue,
 * LeaveQueue, StartVideo and a unit page push, and each sets IsBusy and gets a callback that
 * clears it. Appearing loads either the unit's queue info or the issue item's queue state; every
 * non-logged-out load ends in LoadGUIDone, which clears the loading flag and starts a 60-second
 * timer. The timer refreshes the queue state once it is over two minutes old, and disappearing
 * stops it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Timers;
using static App2.AppHelper;
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropInPage : ContentPage
    {
        /// <summary>
        /// Starts as the caller's item; JoinQueue replaces it with the IssueManager's view model
        /// for the newly created issue item, and later queue refreshes write into it.
        /// </summary>
        ViewModels.IssueItemDropInViewModel _issueItemDropInViewModel;
        /// <summary>
        /// May be null when the page opens before an issue exists; JoinQueue and LeaveQueue reload
        /// it, and StartVideo and LeaveQueue read its IDs.
        /// </summary>
        Issue _issue;
        ViewModels.DropInViewModel _dropInViewModel;

        /// <summary>
        /// Null whenever no refresh timer is running; the timer methods and the tick handler use
        /// null to tell whether the page is still active.
        /// </summary>
        Timer _timer;

        DateTime? _fallbackLastUsedTimestamp = null;

        public DropInPage(ViewModels.IssueItemDropInViewModel issueItemDropInViewModel, Issue issue, bool fromIssuePage)
        {
            InitializeComponent();
            // The box position list gets its item template in code, from
            // CreateBoxPositionTemplate.
            BindableLayout.SetItemTemplate(boxPositionList, CreateBoxPositionTemplate());

            _issueItemDropInViewModel = issueItemDropInViewModel;
            _issue = issue;

            // The action label is an icon glyph from the FASolid font, a white space and the label
            // text, all in white.
            FormattedString fs = new FormattedString();
            fs.Spans.Add(new Span() { Text = "\uf03d", TextColor = Color.White, FontFamily = "FASolid" });
            fs.Spans.Add(new Span() { Text = " ", TextColor = Color.White });
            fs.Spans.Add(new Span() { Text = "Starta video", TextColor = Color.White });
            actionLabel.FormattedText = fs;

            _dropInViewModel = new ViewModels.DropInViewModel(fromIssuePage)
            {
                IssueItemDropInViewModel = _issueItemDropInViewModel,
            };

            // A chat view model is only attached when both an issue and an issue item ID exist;
            // otherwise JoinQueue attaches one after a successful join.
            if(issue != null && !string.IsNullOrWhiteSpace(issueItemDropInViewModel.IssueItemID))
            {
                _dropInViewModel.ChatViewModel = App.Current.IssueManager.GetChatViewModel(issueItemDropInViewModel.IssueItemID);
            }

            // Each command sets IsBusy before its await and clears it through the callback or its
            // else branch, and its predicate reports it as not executable while busy; NavigateBack
            // also refuses to leave while busy.
            _dropInViewModel.StartMeetingCommand = new Command(async () =>
            {
                _dropInViewModel.IsBusy = true;

                // When permissions are refused, StartVideo is never called, so IsBusy is cleared
                // here.
                var success = await CheckVideoMeetingPermissions();

                if(success)
                    await StartVideo(() =>
                    {
                        _dropInViewModel.IsBusy = false;
                    });
                else
                    _dropInViewModel.IsBusy = false;
            }, () =>
            {
                var allowNewClick = !_dropInViewModel.IsBusy;

                return allowNewClick;
            });

            _dropInViewModel.JoinQueueCommand = new Command(async () =>
            {
                _dropInViewModel.IsBusy = true;
                await JoinQueue(() =>
                {
                    _dropInViewModel.IsBusy = false;
                });
            }, () => 
            {
                var allowNewClick = !_dropInViewModel.IsBusy;

                return allowNewClick;
            });

            _dropInViewModel.LeaveQueueCommand = new Command(async () =>
            {                
                _dropInViewModel.IsBusy = true;
                await LeaveQueue(() =>
                {
                    _dropInViewModel.IsBusy = false;
                });
            }, () =>
            {
                var allowNewClick = !_dropInViewModel.IsBusy;

                return allowNewClick;
            });

            _dropInViewModel.UnitInfoCommand = new Command(async () =>
            {
                // With no unit there is nothing to show, so the command returns before touching
                // IsBusy.
                if (_dropInViewModel.Unit == null)
                    return;

                _dropInViewModel.IsBusy = true;

                await Navigation.PushAsyncSingle(new UnitPage(_dropInViewModel.Unit, false, false));

                _dropInViewModel.IsBusy = false;
            }, () =>
            {
                var allowNewClick = !_dropInViewModel.IsBusy;

                return allowNewClick;
            });

            BindingContext = _dropInViewModel;

        }

        /// <summary>
        /// Returning true consumes the hardware back press; the page instead navigates itself via
        /// NavigateBack, which does nothing while IsBusy is set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigateBack();
            });

            return true;
        }

        /// <summary>
        /// Used when there is no issue item yet. Picks this unit's entry from the queue info list;
        /// Find yields null when no entry matches, and a null response or list also leaves
        /// DropInQueueInfo null.
        /// </summary>
        private async Task GetDropInQueueInfo()
        {
            var request = new GetDropInQueueInfoRequest()
            {
                UnitID = _issueItemDropInViewModel?.UnitID,
            };

            var getDropInQueueInfoResponse = await ServiceClient.Post<GetDropInQueueInfoResponse, GetDropInQueueInfoRequest>("GetDropInQueueInfo", request);

            var isLoggedOut = await ServiceClient.IsLoggedOut(getDropInQueueInfoResponse);
            // On a logged-out response LoadGUIDone is skipped, so the loading flag stays set and
            // no timer starts.
            if (isLoggedOut) { return; }

            if(ServiceClient.IsOk(getDropInQueueInfoResponse))
            {
                _dropInViewModel.DropInQueueInfo = getDropInQueueInfoResponse?.DropInQueueInfoList?.Find(x => x.UnitID == _issueItemDropInViewModel.UnitID);

                await LoadGUIDone();
            }
            else
            {
                // Errors still go through LoadGUIDone so the page stops showing its loading state
                // and the refresh timer starts anyway.
                await ServiceClient.HandleGeneralError(getDropInQueueInfoResponse?.Result);

                await LoadGUIDone();
            }
        }

        /// <summary>
        /// Returns at once without an issue item ID. IssueItemID must hold an integer string, since
        /// int.Parse throws on anything else, and a null UnitID is sent as 0.
        /// </summary>
        private async Task GetIssueItemDropInQueueInfo(bool updateFallbackLastUsedTimestamp = false)
        {
            if (string.IsNullOrEmpty(_issueItemDropInViewModel.IssueItemID))
                return;

            var request = new GetIssueItemDropInQueueInfoRequest()
            {
                IssueItemID = int.Parse(_issueItemDropInViewModel.IssueItemID),
                UnitID = _issueItemDropInViewModel.UnitID.GetValueOrDefault(),
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
            };

            var getIssueItemDropInQueueInfoResponse = await ServiceClient.Post<GetIssueItemDropInQueueInfoResponse, GetIssueItemDropInQueueInfoRequest>("GetIssueItemDropInQueueInfo", request);

            var isLoggedOut = await ServiceClient.IsLoggedOut(getIssueItemDropInQueueInfoResponse);
            if (isLoggedOut) { return; }

            if (ServiceClient.IsOk(getIssueItemDropInQueueInfoResponse))
            {
                // The fresh status, position, time left, meeting resource and meeting start are
                // copied onto the shared item view model that the page binds to.
                _issueItemDropInViewModel.DropInStatus = getIssueItemDropInQueueInfoResponse.DropInStatus;
                _issueItemDropInViewModel.PositionInQueue = getIssueItemDropInQueueInfoResponse.PositionInQueue;
                _issueItemDropInViewModel.TimeLeftInQueueMinutes = getIssueItemDropInQueueInfoResponse.TimeLeftInQueueMinutes;
                _issueItemDropInViewModel.MeetingResourceName = getIssueItemDropInQueueInfoResponse.MeetingResourceName;
                _issueItemDropInViewModel.MeetingStartedDateTime = getIssueItemDropInQueueInfoResponse.MeetingStartedDateTime;

                // Only the timer tick passes true, so this records when a timer-driven refresh
                // last succeeded.
                if (updateFallbackLastUsedTimestamp)
                    _fallbackLastUsedTimestamp = DateTime.Now;

                await LoadGUIDone();
            }
            else
            {
                await ServiceClient.HandleGeneralError(getIssueItemDropInQueueInfoResponse?.Result);
                await LoadGUIDone();
            }
        }

        /// <summary>
        /// Sends a join request built from the current item's offer, issue, product and unit data,
        /// then on success reloads the issue and switches the page onto the new issue item. Every
        /// path except a logged-out response calls postAction so IsBusy is cleared.
        /// </summary>
        private async Task JoinQueue(Action postAction = null)
        {
            SaveIssueItemDropInRequest request = new SaveIssueItemDropInRequest()
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                OfferID = _issueItemDropInViewModel.OfferID,                        
                GivenOfferID = _issueItemDropInViewModel.GivenOfferID,
                IssueID = _issueItemDropInViewModel.IssueID,
                BehaviourNodeID = _issueItemDropInViewModel.BehaviourNodeID.GetValueOrDefault(),
                ProductID = _issueItemDropInViewModel.ProductID,
                UnitID = _issueItemDropInViewModel.UnitID,
                IssueHeader = _issueItemDropInViewModel.IssueHeader,
            };

            IssueItemDropInResponse issueItemDropInResponse = await ServiceClient.Post<IssueItemDropInResponse, SaveIssueItemDropInRequest>("SaveIssueItemDropIn", request);

            var isLoggedOut = await ServiceClient.IsLoggedOut(issueItemDropInResponse);
            if (isLoggedOut) { return; }

            if (ServiceClient.IsOk(issueItemDropInResponse))
            {
                // These two calls run only after the server has accepted the join, and both use
                // the values sent in the request.
                App.Current.ConsumeCameFromUnitID(request.UnitID);

                AppHelper.GivenOfferMaybeUsed(request.IssueID, request.GivenOfferID);

                GetIssueResponse issueInfoResponse = await App.Current.IssueManager.GetIssueResponse(issueItemDropInResponse.IssueID);

                var isLoggedOut2 = await ServiceClient.IsLoggedOut(issueInfoResponse);
                if (isLoggedOut2) { return; }

                if (!ServiceClient.IsOk(issueInfoResponse))
                {
                    await ServiceClient.HandleGeneralError(issueInfoResponse.Result);
                    postAction?.Invoke();
                    return;
                }

                _issue = issueInfoResponse.Issue;

                // The item ID from the join response selects the IssueManager's view model for the
                // new item, and the queue time and position from the same response are put on it
                // directly.
                _issueItemDropInViewModel = App.Current.IssueManager.GetIssueItemDropInViewModel(issueItemDropInResponse.IssueItemID.ToString());
                _issueItemDropInViewModel.TimeLeftInQueueMinutes = issueItemDropInResponse.TimeLeftInQueueMinutes;
                _issueItemDropInViewModel.PositionInQueue = issueItemDropInResponse.PositionInQueue;

                // Chat is attached only if the constructor had not already attached one and the
                // reload produced an issue.
                if (_dropInViewModel.ChatViewModel == null && _issue != null)
                {
                    _dropInViewModel.ChatViewModel = App.Current.IssueManager.GetChatViewModel(_issueItemDropInViewModel.IssueItemID);
                }

                _dropInViewModel.IssueItemDropInViewModel = _issueItemDropInViewModel;

                if (_dropInViewModel.UseBackButton) // Called from issue page
                {
                    // If the previous page is an issue summary page, we should refresh it
                    int i = NavigationStackIssuePageIndex(this);
                    // Only when the issue page sits at the bottom of the stack is it redrawn and
                    // every page between it and the top removed. For example a stack of issue
                    // page, A, B and this page loses A and then B, leaving issue page and this
                    // page.
                    if (i == 0) // Issue page is first page
                    {
                        var page = Navigation.NavigationStack[i] as IRedrawablePage;
                        page.Redraw();

                        while (Navigation.NavigationStack.Count > 2)
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[1]);
                        }
                    }
                }

                postAction?.Invoke();
            }
            else
            {
                var result = issueItemDropInResponse.Result;

                // GivenOfferNotPossible closes the page after the error; postAction runs first
                // because NavigateBack does nothing while IsBusy is still set.
                if (result.ResultCode == "GivenOfferNotPossible")
                {
                    await ServiceClient.HandleGeneralError(issueItemDropInResponse?.Result);
                    // This page is closed the same way it was opened.
                    postAction?.Invoke();
                    await NavigateBack();
                }
                else if (result.ResultCode == "ResidentAlreadyInDropInQueue")
                {
                    // An existing queue place is only flagged on the view model for display, with
                    // no error dialog.
                    _dropInViewModel.ResidentAlreadyInQueue = true;
                    postAction?.Invoke();
                }
                else
                {

                    await ServiceClient.HandleGeneralError(issueItemDropInResponse?.Result);
                    // Other failures reload the unit's queue info so the page shows the server's
                    // current queue state.
                    await GetDropInQueueInfo();
                    postAction?.Invoke();
                }
            }
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            await NavigateBack();
        }

        private async Task NavigateBack()
        {
            if (_dropInViewModel.IsBusy) { return; }

            // UseBackButton picks the pop style: a stack pop when it is set, a modal pop
            // otherwise.
            if (_dropInViewModel.UseBackButton)
            {
                await Navigation.PopAsync(true);
            }
            else
            {
                await Navigation.PopModalAsync(true);
            }
        }

        /// <summary>
        /// Refuses at once if staff have taken the item, then asks for confirmation; a "no" answer
        /// or any failed call clears busy through postAction and keeps the page open.
        /// </summary>
        private async Task LeaveQueue(Action postAction = null)
        {
            string title = "Kunde inte lämna kön";
            string message = "En vårdperson har börjat arbeta med detta ärende";

            if (_issueItemDropInViewModel.DropInStatusIsTaken)
            {
                await App.Current.MainPage.DisplayAlert(title, message, "OK");
                postAction?.Invoke();

                return;
            }

            var answer = await App.Current.MainPage.DisplayAlert("Vill du lämna kön?", "När du lämnar kön förlorar du din plats.", "Ja, lämna kön", "Nej, stanna i kön");

            if (!answer)
            {
                postAction?.Invoke();
                return;
            }

            // IssueItemID must again be an integer string, and _issue must hold the issue the item
            // belongs to.
            var request = new CancelIssueItemDropInRequest()
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                IssueID = _issue.IssueID,
                IssueItemID = int.Parse(_issueItemDropInViewModel.IssueItemID),
            };

            var cancelIssueItemDropInResponse = await ServiceClient.Post<CancelIssueItemDropInResponse, CancelIssueItemDropInRequest>("CancelIssueItemDropIn", request);

            var isLoggedOut = await ServiceClient.IsLoggedOut(cancelIssueItemDropInResponse);
            if (isLoggedOut) { return; }

            if (!ServiceClient.IsOk(cancelIssueItemDropInResponse))
            {
                await ServiceClient.HandleGeneralError(cancelIssueItemDropInResponse?.Result);
                postAction?.Invoke();
                return;
            }

            GetIssueResponse issueInfoResponse = await App.Current.IssueManager.GetIssueResponse(_issue.IssueID);

            var isLoggedOut2 = await ServiceClient.IsLoggedOut(issueInfoResponse);
            if (isLoggedOut2) { return; }

            if (!ServiceClient.IsOk(issueInfoResponse))
            {
                await ServiceClient.HandleGeneralError(issueInfoResponse.Result);
                postAction?.Invoke();
                return;
            }

            _issue = issueInfoResponse.Issue;

            // After the issue reload, the page only closes if the item view model reports
            // cancelled by resident; any other status shows the same could-not-leave alert as a
            // taken item.
            if (!_issueItemDropInViewModel.DropInStatusIsCancelledByResident)
            {
                await App.Current.MainPage.DisplayAlert(title, message, "OK");
                postAction?.Invoke();
                return;
            }

            if (_dropInViewModel.UseBackButton)
            {
                // The bottom page is redrawn before popping if it supports redraw; the
                // null-conditional call skips pages that do not.
                var page = Navigation.NavigationStack[0] as IRedrawablePage;
                page?.Redraw();

                await Navigation.PopAsync(true);
            }
            else
            {
                await Navigation.PopModalAsync(true);
            }

            postAction?.Invoke();
        }

        /// <summary>
        /// Fetches meeting login criteria for the issue's session, then opens the meeting page with
        /// the API key, session ID, token, meeting start time and chat view model.
        /// </summary>
        private async Task StartVideo(Action postAction)
        {
            var request = new GetOpenTokenLoginCriteriaRequest()
            {
                OpenTokSessionID = _issue.OpenTokenSessionID,
                IsGroupMeeting = false,
            };

            GetOpenTokenLoginCriteriaResponse resp = await ServiceClient.Post<GetOpenTokenLoginCriteriaResponse, GetOpenTokenLoginCriteriaRequest>("GetOpenTokenLoginCriteria2", request);

            var isLoggedOut = await ServiceClient.IsLoggedOut(resp);
            if (isLoggedOut) { return; }

            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp?.Result);
                postAction?.Invoke();
                return;
            }

            // A missing meeting start time is passed as DateTime's default value.
            await Navigation.PushAsyncSingle(new VideoMeetingPage(resp.OpenTokenLoginCriteria.ApiKey.ToString(), _issue.OpenTokenSessionID, resp.OpenTokenLoginCriteria.Token, _issueItemDropInViewModel.MeetingStartedDateTime.GetValueOrDefault(), _dropInViewModel?.ChatViewModel));

            postAction?.Invoke();
        }

        private async void ChatClicked(object sender, EventArgs e)
        {
            // Chat only opens when a chat view model exists and it reports that the chat exists;
            // otherwise the tap does nothing.
            if (_dropInViewModel?.ChatViewModel == null ||
                _dropInViewModel.ChatViewModel.ChatExists == false)
            {
                return;
            }

            var chatPage = new ChatPage(_dropInViewModel?.ChatViewModel);

            await Navigation.PushAsync(chatPage, true);
        }

        private void StartQueueUpdateCheckTimer()
        {
            // Creating the timer only when none exists keeps repeated LoadGUIDone calls from
            // stacking timers.
            if (_timer == null)
            {
                // The interval is 60000 ms, so the queue is checked about once a minute, repeating
                // through AutoReset.
                _timer = new Timer(60000);
                _timer.Elapsed += QueueUpdateCheckTimerEvent;
                _timer.AutoReset = true;
                _timer.Enabled = true;
            }
        }

        private void StopQueueUpdateCheckTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed off the UI thread, so the work is moved to the main
        /// thread, where the null check also sees a stop made by OnDisappearing.
        /// </summary>
        private void QueueUpdateCheckTimerEvent(System.Object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_timer == null)
                    return;

                // Disabling the timer during the refresh keeps a slow request from overlapping the
                // next tick.
                _timer.Enabled = false;

                // Refreshes only when the last queue update is more than two minutes old. For
                // example, with an update at 10:00 and a tick at 10:03, 10:00 is earlier than
                // 10:01, so a fetch runs; otherwise the existing values are only pushed to the UI
                // again.
                if (_issueItemDropInViewModel.DropInQueueUpdateTimestamp < DateTime.Now.AddMinutes(-2))
                {
                    await GetIssueItemDropInQueueInfo(true);
                }
                else
                {
                    _dropInViewModel.PropagateChanges();
                }

                // If the page disappeared during the await above, _timer is null here and is
                // left alone.
                if (_timer != null)
                    _timer.Enabled = true;
            });
        }

        /// <summary>
        /// Picks the load by state: no issue item means unit queue info, a queue update older than
        /// two minutes means a fresh item fetch, and otherwise the page finishes loading straight
        /// away.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            if (string.IsNullOrEmpty(_issueItemDropInViewModel.IssueItemID))
            {
                await GetDropInQueueInfo();
            }
            else if (_issueItemDropInViewModel.DropInQueueUpdateTimestamp < DateTime.Now.AddMinutes(-2))
            {
                await GetIssueItemDropInQueueInfo();
            }
            else
            {
                await LoadGUIDone();
            }

            titleViewGrid.OnAppearing();
        }

        private async Task LoadGUIDone()
        {
            // The 100 ms wait comes before clearing the loading flag, as the existing comment
            // gives the reason.
            await Task.Delay(100); // The page flashes if we don't delay it

            _dropInViewModel.PageIsLoading = false;

            // Starting the timer here means it only runs after a load has finished, whether that
            // load succeeded or reported an error.
            StartQueueUpdateCheckTimer();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid?.OnDisappearing();

            // Stopping here ends refreshes while the page is hidden; the next OnAppearing starts a
            // new timer through LoadGUIDone.
            StopQueueUpdateCheckTimer();
        }
    }
}
