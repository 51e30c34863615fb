/*
 * Runs the contract signing flow on the contract page. SignClicked posts a FederatedLogin sign
 * request to the GrandID host for BankID or Freja. It then either polls at once (other device) or
 * opens the signing app and waits for the app to resume (same device). GetSession is re-queued
 * every two seconds and dispatches to GetSessionBankID or GetSessionFreja until a signature or a
 * final status arrives, then SaveContract stores the signed contract. Every async step re-checks
 * viewModel.IsSigning, and _signingGeneration lets a cancel discard a poll that is already
 * waiting.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Login;
using App2.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using App2.Managers;

namespace App2.Views
{
    public partial class ContractPage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext; its State is both what the UI shows and what the IsSigning and
        /// CanCancel checks in this class read to decide whether to continue.
        /// </summary>
        public ContractViewModel viewModel;
        /// <summary>
        /// Set in OnAppearing to the bottom of the navigation stack; after a successful save it is
        /// redrawn if it implements IRedrawablePage.
        /// </summary>
        Page _callingPage;
        /// <summary>
        /// Same instance handed to the view model; SigningSessionType is written on it once a
        /// signature has been received.
        /// </summary>
        readonly IssueItemContract _issueItemContract;
        /// <summary>
        /// Bumped by CancelClicked. GetSession copies it before its delay and gives up if it
        /// changed. Example: a poll reads 3, the user cancels so it becomes 4, and after the delay
        /// 3 != 4 ends that poll.
        /// </summary>
        int _signingGeneration;

        public ContractPage(IssueItemContract issueItemContract, ContractManager contractManager)
        {
            InitializeComponent();
            viewModel = new ContractViewModel(issueItemContract, contractManager);
            BindingContext = viewModel;
            _issueItemContract = issueItemContract;
        }

        protected override void OnAppearing()
        {
            // Index 0 is the root of the stack, which is not necessarily the page that pushed this
            // one.
            _callingPage = Navigation.NavigationStack[0];
        }

        protected override bool OnBackButtonPressed()
        {
            // The back press is always reported as handled by returning true; the page is popped
            // only when no signing is in progress, so back does nothing while signing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!viewModel.IsSigning)
                    await Navigation.PopAsync();
            });

            return true;
        }

        private async void UnitInfoClicked(object sender, EventArgs e)
        {
            //Send as calledFromIssueList = false so that we show a Return button on the Unit page
            var selectedUnit = App.Current.UnitList.FirstOrDefault(m => m.UnitID == viewModel.UnitID);
            // FirstOrDefault yields null when no unit in App.Current.UnitList has the view model's
            // UnitID, and that null is passed on to UnitPage.
            var unitPage = new UnitPage(selectedUnit, false, false);
            await Navigation.PushAsyncSingle(unitPage);
        }


        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // A height of -1 means the ScrollView has not been laid out yet, so there is nothing
            // to compare against.
            if (scroll.Height == -1)
            {
                return;
            }
            // The fade is hidden once the bottom is within 10 units of view. Example: content
            // height 1000, ScrollY 590 and viewport 400 give 410 <= 410, so opacity becomes 0.
            if (scrollableStackLayout.Height - scroll.ScrollY <= scroll.Height + 10)
            {
                fadeBG.Opacity = 0;
            }
            else
                fadeBG.Opacity = 1;
        }

        private async void MarkdownView_MarkdownLoaded(object sender, EventArgs e)
        {
            await markdownView.MakeAppear();

            // The scroll handler is attached only after the markdown has rendered, so earlier
            // measurements are never used.
            scroll.Scrolled += Scroll_Scrolled;
            await scrollableStackLayout.FadeTo(1.0, 350, Easing.SinOut);
            // Called once by hand so the fade matches the starting position even if the user never
            // scrolls, for example when short content already fits.
            Scroll_Scrolled(this, new ScrolledEventArgs(scroll.ScrollX, scroll.ScrollY));
        }

        private async void SignClicked(object sender, EventArgs e)
        {
            // Ignores repeated taps while a signing is already running.
            if (viewModel.IsSigning)
                return;

            // Setting the state before the first await is what the later IsSigning checks rely on
            // to notice a cancel made while the request is in flight.
            viewModel.State = State.SigningLaunchBankApp;

            var loginSessionType = App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType;
            var myClient = new HttpClient();
            SignResponseBankID signResponseBankID = null;
            SignResponseFreja signResponseFreja = null;

            // Passed as the redirect target to the signing apps on iOS so they return to this app.
            string thisAppUrl = "app4us://com.example.app4us";
            try
            {
                string baseGrandApiAddress = App.Current.Settings.GrandIDHost + "/";
                // The service key selects the configured login method on the GrandID side; the API
                // key comes from settings.
                string serviceMethod = "FederatedLogin?authenticateServiceKey=" + App.Current.AuthenticationServiceManager.SelectedLoginMethod.GrandApiAuthenticateServiceKey + "&apiKey=" + App.Current.Settings.GrandIDAPIKey;

                // When AgentStateIsActive, the visible text names the resident on whose behalf the
                // contract is signed; otherwise this part is empty.
                string userWhoSigned = App.Current.SessionViewModel.AgentStateIsActive ? " för " + App.Current.ResidentProfile.FirstName + " " + App.Current.ResidentProfile.LastName + "'s räkning" : "";
                // The visible text carries the contract header and viewModel.Hash as a checksum,
                // while the full ContractText is sent as non-visible data.
                string userVisibleData = "Jag skriver under samtycket \"" + viewModel.Header + "\"" + userWhoSigned + ".\n\nKontrollsumma: " + viewModel.Hash;

                var postBody = new QueryStringInBody();
                postBody.AddKeyValueParameter("gui", "false");
                postBody.AddKeyValueParameter("userVisibleData", userVisibleData, true);
                postBody.AddKeyValueParameter("userNonVisibleData", viewModel.ContractText, true);

                // Exactly one of signResponseFreja and signResponseBankID is assigned, and the
                // branches after the try block decide what happened by checking which one is
                // non-null.
                switch (loginSessionType)
                {
                    case LoginSessionType.Freja:
                        postBody.AddKeyValueParameter("personalNumber", App.Current.ResidentRealLoginPnr);
                        postBody.AddKeyValueParameter("minRegistrationLevel", "PLUS");
                        // Freja always sends the personal number and requires at least the PLUS
                        // registration level.
                        signResponseFreja = await myClient.PostUrlEncodedFormAsync<SignResponseFreja>(baseGrandApiAddress, serviceMethod, postBody);
                        break;

                    case LoginSessionType.BankIDSameDevice:
                        // The personal number is sent only when the selected method is flagged
                        // IsOtherDevice.
                        if (App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice)
                            postBody.AddKeyValueParameter("personalNumber", App.Current.ResidentRealLoginPnr);
                        signResponseBankID = await myClient.PostUrlEncodedFormAsync<SignResponseBankID>(baseGrandApiAddress, serviceMethod, postBody);
                        break;

                    case LoginSessionType.BankIDAnotherDevice:
                        if (App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice)
                            postBody.AddKeyValueParameter("personalNumber", App.Current.ResidentRealLoginPnr);
                        // These two flags mark the request as one to be completed on a device
                        // other than this one.
                        postBody.AddKeyValueParameter("desktopBankId", "true");
                        postBody.AddKeyValueParameter("thisDevice", "false");
                        signResponseBankID = await myClient.PostUrlEncodedFormAsync<SignResponseBankID>(baseGrandApiAddress, serviceMethod, postBody);
                        break;

                    default:
                        // Unsupported login types end up in the catch below and get the same
                        // connection-error alert.
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                // If the user cancelled while the request was pending, no error is shown and the
                // state is left as the cancel set it.
                if (!viewModel.IsSigning)
                    return;

                await Application.Current.MainPage.DisplayAlert("Fel vid signering", "För närvarande går det inte att ansluta till tjänsten för " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + ". Försök igen senare.", "OK");
                viewModel.State = State.NotSigning;
                return;
            }

            // The same cancel check is repeated after a successful response, because the await may
            // have outlasted a cancel.
            if (!viewModel.IsSigning)
                return;

            //Vad har BankID svarat?
            string signingSessionId = null;
            ErrorObject errorObject = null;
            string appStartUrl = null;
            string autoStartToken = null;
            // Stays empty except for BankID on non-iOS platforms, where it carries the intent URL
            // for the platform IBankID service.
            string bankIDStartIntent = "";


            if (signResponseBankID != null)
            {
                signingSessionId = signResponseBankID.sessionId;
                errorObject = signResponseBankID.errorObject;
                autoStartToken = signResponseBankID.autoStartToken;
                if (Device.RuntimePlatform == "iOS")
                    appStartUrl = "https://app.bankid.com/?autostarttoken=" + autoStartToken + "&redirect=" + thisAppUrl;
                else
                {
                    appStartUrl = "https://app.bankid.com/?autostarttoken=" + autoStartToken + "&redirect=null";
                    bankIDStartIntent = "bankid:///?autostarttoken=" + autoStartToken + "&redirect=null";
                }

            }
            else if (signResponseFreja != null)
            {
                signingSessionId = signResponseFreja.sessionId;
                errorObject = signResponseFreja.errorObject;
                // authRef is URL-encoded because it is placed into a query string.
                string authRef = HttpUtility.UrlEncode(signResponseFreja.authRef);
                appStartUrl = "frejaeid://bindUserToTransaction?transactionReference=" + authRef;
                if (Device.RuntimePlatform == "iOS")
                    appStartUrl = appStartUrl + "&originAppScheme=" + thisAppUrl;
            }

            // Reached when the call returned without throwing but produced neither response
            // object.
            if (signResponseBankID == null && signResponseFreja == null)
            {
                await Application.Current.MainPage.DisplayAlert("Fel vid signering", "Okänt svar vid signeringsförfrågan. Försök igen.", "OK");
                viewModel.State = State.NotSigning;
                return;
            }

            //Error?
            if (signingSessionId == null)
            {
                // A missing sessionId means the request failed; an errorObject marks a service
                // error, while its absence marks an incomplete reply.
                if (errorObject != null)
                    await Application.Current.MainPage.DisplayAlert("Fel vid signering", "Ett fel inträffade vid anslutning till tjänsten för " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + ". Försök igen senare.", "OK");
                else
                    await Application.Current.MainPage.DisplayAlert("Fel vid signering", "Ofullständigt svar vid signeringsförfrågan. Försök igen.", "OK");
                viewModel.State = State.NotSigning;
                return;
            }


            // Kept on App so GetSession can build the polling URL from it.
            App.Current.GrandApiSigningSessionID = signingSessionId;


            // For another device no app is opened and polling starts at once; on this device the
            // signing app is opened and polling begins when the app resumes.
            if (App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice)
            {
                StartTimer();

            }
            else
            {
            try
            {
                var bankIDservice = DependencyService.Get<IBankID>();
                if (bankIDservice != null)
                {
                        // The platform service returns false when it cannot open the app; the
                        // exception text is chosen so the catch below shows the "not installed"
                        // message.
                        if (!bankIDservice.bankIDLogin(appStartUrl, loginSessionType, bankIDStartIntent)) // opens the bankID app
                            throw new Exception("Android.Content.ActivityNotFoundException");
                    }
                else
                {

                    // When no IBankID service is registered, the URL is opened through
                    // Xamarin.Essentials Launcher.
                    await Launcher.OpenAsync(new Uri(appStartUrl));
                }

                // Subscribed only after the launch succeeded; CameBackFromBankIDEvent removes
                // itself on the first resume.
                App.onResumeEvent += CameBackFromBankIDEvent;

            }
            catch (Exception ex)
            {
                // Matching on the exception text covers both the exception thrown above and any
                // platform exception whose text names that type.
                if (ex.ToString().Contains("Android.Content.ActivityNotFoundException"))
                    await ShowMessageAndReturnToContract(App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " verkar inte vara installerat på denna enheten.");
                else
                    await ShowMessageAndReturnToContract("Kunde inte starta " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " på denna enheten.");
                viewModel.State = State.NotSigning;
            }
            }
        }

        private async Task SaveContract()

        {
            // A cancel may have happened during the last poll, so the save is skipped if signing
            // is no longer active.
            if (!viewModel.IsSigning)
                return;
            viewModel.State = State.SigningValidateSignature;

            var request = viewModel.GetSaveIssueItemContractRequest();
            var saveContractResponse = await ServiceClient.Post<IssueItemContractResponse, SaveIssueItemContractRequest>("SaveIssueItemContract", request);

            if (await ServiceClient.IsLoggedOut(saveContractResponse))
                return;

            if (!ServiceClient.IsOk(saveContractResponse))
            {
                // GivenOfferNotPossible closes the modal page after showing the error and does not
                // reset the state; other errors reset to NotSigning first so the user can retry.
                if (saveContractResponse.Result.ResultCode == "GivenOfferNotPossible")
                {
                    //Not given offer anymore. Go back.
                    await ServiceClient.HandleGeneralError(saveContractResponse.Result);
                    await Navigation.PopModalAsync();
                }
                else
                {
                    viewModel.State = State.NotSigning;
                    await ServiceClient.HandleGeneralError(saveContractResponse.Result);
                }
                return;
            }

            // Only reached after a successful save; it records the unit and the given offer as
            // used.
            App.Current.ConsumeCameFromUnitID(request.IssueItemContract.UnitID);

            AppHelper.GivenOfferMaybeUsed(saveContractResponse.IssueID, request.GivenOfferID);

            viewModel.IssueID = saveContractResponse.IssueID;
            viewModel.IssueItemID = saveContractResponse.IssueItemID.ToString();

            // The issue is fetched again using the IssueID returned by the save; a failure here
            // resets the state and shows the error.
            var response = await App.Current.IssueManager.GetIssueResponse(viewModel.IssueID.Value);

            if (await ServiceClient.IsLoggedOut(response))
                return;

            if (!ServiceClient.IsOk(response))
            {
                viewModel.State = State.NotSigning;
                await ServiceClient.HandleGeneralError(response.Result);
                return;
            }

            if (_callingPage is IRedrawablePage refreshingPage)
            {
                refreshingPage.Redraw();
            }            

            // A two-second pause before IssueItemDoneElegant takes over navigation.
            await Task.Delay(2000);
            await AppHelper.IssueItemDoneElegant(viewModel.IssueID.Value, this, null, null, false);
        }

        internal void CameBackFromBankIDEvent(object sender, EventArgs e)
        {
            // Unsubscribing first means later resumes of the app cannot start extra polling
            // chains.
            App.onResumeEvent -= CameBackFromBankIDEvent;
            viewModel.State = State.SigningFetchSignature;
            // Fire-and-forget; the returned task is discarded and its outcome is handled inside
            // GetSession.
            _ = GetSession();
        }

        private void CancelClicked(object sender, EventArgs e)
        {
            // Cancelling is ignored unless the view model reports CanCancel.
            if (!viewModel.CanCancel)
                return;

            // Incrementing before resetting the state makes any poll waiting in its two-second
            // delay stop when it wakes.
            _signingGeneration++;
            viewModel.State = State.NotSigning;
        }

        public void StartTimer()
        {
            // Despite the name no timer object exists: each call queues a single delayed poll, and
            // any branch that needs to keep waiting calls this again, forming a chain of
            // two-second polls.
            _ = GetSession();
        }

        public async Task GetSession()
        {
            // A chain ends here as soon as signing is no longer active.
            if (!viewModel.IsSigning)
                return;

            var generation = _signingGeneration;
            await Task.Delay(2000);

            // Both checks are needed after the delay: IsSigning catches a state change, and the
            // generation catches a cancel followed by a new signing started within the delay.
            if (!viewModel.IsSigning || generation != _signingGeneration)
                return;

            string url = App.Current.Settings.GrandIDHost + "/GetSession";
            url += "?authenticateServiceKey=" + App.Current.AuthenticationServiceManager.SelectedLoginMethod.GrandApiAuthenticateServiceKey;
            url += "&apiKey=" + App.Current.Settings.GrandIDAPIKey;
            url += "&sessionId=" + App.Current.GrandApiSigningSessionID;

            var httpClient = new HttpClient();

            var loginSessionType = App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType;

            // The handler is chosen by the login method selected at the time of the poll, not at
            // the time of the sign request.
            switch (loginSessionType)
            {
                case LoginSessionType.Freja:
                    await GetSessionFreja(httpClient, url);                        
                    break;

                case LoginSessionType.BankIDSameDevice:
                case LoginSessionType.BankIDAnotherDevice:
                    await GetSessionBankID(httpClient, url);
                    break;

                default:
                    // Other login types throw here, inside the discarded task.
                    throw new NotSupportedException();
            }
        }

        async Task GetSessionBankID(HttpClient httpClient, string url)
        {
            GetSessionResponseBankID getSessionResponse;

            try
            {
                // A network or parsing failure is treated as a temporary outage and simply queues
                // the next poll.
                getSessionResponse = await httpClient.GetAsync<GetSessionResponseBankID>(url);
            }
            catch (Exception ex)
            {
                //The service seems not to be performing.   
                StartTimer();
                return;
            }

            // userAttributes present means BankID has finished; the signature and OCSP response
            // are stored on the view model for the save request.
            if (getSessionResponse?.userAttributes != null)
            {
                viewModel.Signature = getSessionResponse.userAttributes.signature;
                viewModel.CertificateStatus = getSessionResponse.userAttributes.ocspResponse;
                _issueItemContract.SigningSessionType = App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType;

                await SaveContract();
            }
            else if (getSessionResponse?.errorObject?.code == "BANKID_MSG")
            {
                //00:05:15.2039122|INFO|App.ViewModels.LoggingViewModel|10|Bankid.errorObject.message: {"status":"failed","hintCode":"userCancel"}
                var jsonErrorMessage = JsonConvert.DeserializeObject<ErrorMessageBankID>(getSessionResponse.errorObject.message.ToString());
                // pending keeps polling; failed is split by hintCode into cancel, timeout and a
                // generic failure, and each of these ends the flow.
                if (jsonErrorMessage.status == "pending")
                {
                    StartTimer();
                }
                else if (jsonErrorMessage.status == "failed" && jsonErrorMessage.hintCode == "userCancel")
                {
                    await ShowMessageAndReturnToContract("Signeringen avbröts.");
                }
                else if (jsonErrorMessage.status == "failed" && jsonErrorMessage.hintCode == "expiredTransaction")
                {
                    await ShowMessageAndReturnToContract("Signeringen tog för lång tid. Försök igen.");
                }
                else
                {
                    await ShowMessageAndReturnToContract("Signeringen misslyckades.");
                }
            }
            else if (getSessionResponse?.errorObject?.code == "CANCEL1" || getSessionResponse?.errorObject?.code == "CANCEL2")
            {
                // Both CANCEL codes are shown to the user as a cancellation.
                await ShowMessageAndReturnToContract("Signeringen avbröts.");
            }
            else if (getSessionResponse?.errorObject?.code == "ALREADY_IN_PROGRESS")
            {
                // Ends the flow when another BankID session is already running.
                await ShowMessageAndReturnToContract("Inloggning kunde inte startas eftersom det redan finns en pågående inloggning. Försök igen.");
            }
            else if (getSessionResponse?.errorObject?.code == "NOTLOGGEDIN")
            {
                //Se tidigare försök
                StartTimer();
            }
            else
            {
                //Se tidigare försök
                StartTimer();
            }
        }


        async Task GetSessionFreja(HttpClient httpClient, string url)
        {
            // Completion is decided by a non-blank userSignature rather than by a status code.
            GetSessionResponseFreja getSessionResponse = new GetSessionResponseFreja();

            try
            {
                getSessionResponse = await httpClient.GetAsync<GetSessionResponseFreja>(url);
            }
            catch (Exception ex)
            {
                //The service seems not to be performing.   
                StartTimer();
                return;
            }

            // The null-conditional chain yields null if any level is missing, which falls through
            // to the status checks below.
            var userSignature = getSessionResponse?.userAttributes?.signatureData?.userSignature;
            if (!string.IsNullOrWhiteSpace(userSignature))
            {
                viewModel.Signature = userSignature;
                viewModel.CertificateStatus = getSessionResponse?.userAttributes?.signatureData?.certificateStatus;
                _issueItemContract.SigningSessionType = App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType;

                await SaveContract();
            }
            else if (getSessionResponse?.statusObject?.code == "CANCELED" || getSessionResponse?.statusObject?.code == "RP_CANCELED")
            {
                //The user cancelled
                await ShowMessageAndReturnToContract("Signeringen avbröts.");
            }
            else if (getSessionResponse?.statusObject?.code == "EXPIRED")
            {
                await ShowMessageAndReturnToContract("Signeringen tog för lång tid. Försök igen.");
            }
            else if (getSessionResponse?.statusObject?.code == "REJECTED")
            {
                // REJECTED ends the flow; any other or missing status keeps polling.
                await ShowMessageAndReturnToContract("Signering kunde inte startas. Det kan t.ex. bero på att det redan finns en pågående inloggning. Försök igen.");
            }
            else
            {
                //Se tidigare försök
                StartTimer();
            }
        }

        /// <summary>
        /// Shows the alert and then resets to NotSigning, which ends the flow because every later
        /// step checks IsSigning first.
        /// </summary>
        async Task ShowMessageAndReturnToContract(string message)
        {
            await Application.Current.MainPage.DisplayAlert("Fel vid signering", message, "OK");
            viewModel.State = State.NotSigning;
        }
    }
}
