/*
 * Runs a login overlay that starts an electronic identification against a remote identity service
 * and then polls until that identification finishes. Login posts a form to the service's
 * FederatedLogin path, with fields chosen by the selected method's session type, and stores the
 * returned session id on App.Current. It then either launches the identification app on this
 * device and continues when the app resumes, or, for a personal-number login meant for another
 * device, starts polling at once. GetSession waits two seconds and hands off to a BankID or Freja
 * handler, which continues the login, shows a message and closes the overlay, or schedules another
 * poll. LoginCountID and the overlay's visibility are the shared checks that let late responses
 * from a cancelled or superseded attempt be dropped.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Net.Http;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Login;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginDialog : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Starts as an empty delegate, so ContinueLogin can call Invoke without a null check even
        /// when nothing has subscribed. It is raised with a null sender.
        /// </summary>
        public event EventHandler OnLogedInEvent = (a, b) => { };
        /// <summary>
        /// Incremented by each Login call. Async steps copy it before awaiting and give up if it
        /// has changed, so only the newest attempt can go on.
        /// </summary>
        int LoginCountID;

        bool _rememberPnrIsChecked;
        /// <summary>
        /// The setter also redraws the checkbox through SavePnrUpdate. It does not write settings;
        /// that happens in ClickedPnrLogin.
        /// </summary>
        public bool RememberPnrIsChecked
        {
            get
            {
                return _rememberPnrIsChecked;
            }
            set
            {
                _rememberPnrIsChecked = value;
                SavePnrUpdate();
            }
        }

        public LoginDialog()
        {
            InitializeComponent();

            btnCancel.WidthRequest = App.Current.ButtonWidth;
            btnCancelPnr.WidthRequest = App.Current.ButtonWidth;
            btnLoginPnr.WidthRequest = App.Current.ButtonWidth;
            
            UpdateAuthenticationServiceGUI();

            // Assigned through the property rather than the field, so the checkbox glyph matches
            // the stored setting when the dialog first shows.
            RememberPnrIsChecked = Helpers.SettingsHelper.RememberLastPnrLogin;
            if (RememberPnrIsChecked)
            {
                pnrEntry.Text = Helpers.SettingsHelper.LastPnrLogin;
            }
        }

        /// <summary>
        /// Top padding is 30 plus the safe-area top inset, and bottom padding is the larger of 20
        /// and the bottom inset. For example, a bottom inset of 34 gives 34, and an inset of 0
        /// gives 20. The login button text is refreshed here as well.
        /// </summary>
        public void UpdateLayout()
        {
            dialog.Padding = new Xamarin.Forms.Thickness(
                10,
                30 + App.Current.SafeTopPadding,
                10,
                Math.Max(20, App.Current.SafeBottomPadding)
                );
            UpdateAuthenticationServiceGUI();
        }

        void SetStatus(string txt, bool hasError = false)
        {
            statuslabel.Text = txt;
            // Errors use the app-level WarningColor resource; normal status text is white.
            statuslabel.TextColor = (hasError ? ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["WarningColor"]) : Xamarin.Forms.Color.White);
        }

        /// <summary>
        /// Animates only on a hidden-to-visible change: opacity starts at 0 and scale at 1.5, and
        /// both animate to 1 over 250 ms. Hiding is immediate. The animations are not awaited, so
        /// IsVisible changes at once.
        /// </summary>
        void ShowMe(bool isVisible)
        {
            if (isVisible && !IsVisible)
            {
                Opacity = 0;
                dialog.Scale = 1.5;
                this.FadeTo(1, 250);
                dialog.ScaleTo(1, 250);
            }
            IsVisible = isVisible;
        }

        /// <summary>
        /// A null pnr means the identification app runs on this device. A non-null pnr sends the
        /// personal number so the login is confirmed on another device.
        /// </summary>
        public async Task Login(string pnr = null)
        {
            var loginSessionType = App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType;
            string howToReachOtherDeviceMessage = Environment.NewLine + Environment.NewLine + "För att logga in på annan enhet, gå till inloggningsmenyn som nås via högra delen av inloggningsknappen.";

            // The value copied on the next line is compared after every await below, to detect a
            // newer attempt or a cancellation.
            LoginCountID++;
            
            var currentLoginCountID = LoginCountID;

            bool pnrLogin = pnr != null;
            // The status text depends on the case: this device, BankID on file (type 3) on another
            // device, or another method on another device.
            if (!pnrLogin)
                SetStatus(App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " kommer att startas automatiskt om den är installerad på denna enhet...");
            else if (loginSessionType == 3)
                SetStatus( "Verifiera din identitet i " + "ditt BankID på fil på din andra enhet...");
            else
				SetStatus("Starta " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " på din andra enhet för att fortsätta inloggningen...");
            otherDeviceContainer.IsVisible = false;
            bankIDOnFileAlertLabel.IsVisible = false;
            startContainer.IsVisible = true;
            progress.IsVisible = true;
            ShowMe(true);
            await App.Current.LoginPage.ToggleLogin(false);
            progress.IsRunning = true;
            // A new HttpClient is created for each attempt; GetSession also creates its own for
            // every poll.
            var httpClient = new HttpClient();

            LoginResponseBankID loginResponseBankID = null;
            LoginResponseFreja loginFrejaResponse = null;
            string thisAppUrl = "app4us://se.dradavo.app4us";
            try
            {
                string host = App.Current.Settings.GrandIDHost + @"/";
                string path = @"FederatedLogin" +
                    @"?authenticateServiceKey=" + App.Current.AuthenticationServiceManager.SelectedLoginMethod.GrandApiAuthenticateServiceKey +
                    @"&apiKey=" + App.Current.Settings.GrandIDAPIKey;
                // Every request sends gui=false. The personalNumber field is added only for
                // other-device logins.
                var body = new QueryStringInBody();
                body.AddKeyValueParameter("gui", "false");
                if (pnrLogin)
                    body.AddKeyValueParameter("personalNumber", pnr);

                // Freja adds a minimum registration level. BankIDOnFile asks for the desktop
                // variant and not this device. MobileBankID2 sends the base body. Any other type
                // throws NotSupportedException, which the catch below reports as a connection
                // failure.
                switch (loginSessionType)
				{
                    case LoginSessionTypes.FrejaID:
                        {
							body.AddKeyValueParameter("minRegistrationLevel", "PLUS");
							loginFrejaResponse = await httpClient.PostUrlEncodedFormAsync<LoginResponseFreja>(host, path, body);
							break;
                        }
                    case LoginSessionTypes.BankIDOnFile:
						{
							body.AddKeyValueParameter("desktopBankId", "true");
							body.AddKeyValueParameter("thisDevice", "false");
							loginResponseBankID = await httpClient.PostUrlEncodedFormAsync<LoginResponseBankID>(host, path, body);
							break;
						}
                    case LoginSessionTypes.MobileBankID2:
						{
							loginResponseBankID = await httpClient.PostUrlEncodedFormAsync<LoginResponseBankID>(host, path, body);
							break;
						}
                    default:
						throw new NotSupportedException();
				}
			}
			catch (Exception)
            {
                // A failure that arrives after the dialog was hidden, the spinner stopped or a
                // newer attempt began is ignored without an alert.
                if (!this.IsVisible || this.progress.IsRunning == false || currentLoginCountID != LoginCountID)
                    return;
                
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel vid inloggning", "För närvarande går det inte att ansluta till tjänsten för " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + ". Försök igen senare.", "OK");
                // After the alert, the app is logged out, which ends this attempt.
                App.Logout(false);
                return;
            }

            if (!this.IsVisible || this.progress.IsRunning == false || currentLoginCountID != LoginCountID)
                return; // If cancelled while waiting for response

            string sessionID = null;
            ErrorObject errorObject = null;
            string appIntentUrl = null;
            string appIntentAutoStartToken = null;
			string iosUrlSchemaPrefixOverride = "";
			// Only one response variable is set, matching the branch taken in the switch above. On
			// iOS the BankID link redirects back to this app's URL. Elsewhere it redirects to null
			// and also builds a bankid-scheme URL as the override argument. The override stays
			// empty on iOS and for Freja.
			if (loginResponseBankID != null)
            {
                sessionID = loginResponseBankID.sessionId;
                errorObject = loginResponseBankID.errorObject;
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    appIntentAutoStartToken = loginResponseBankID.autoStartToken;
                    appIntentUrl = @"https://app.bankid.com/?autostarttoken=" + appIntentAutoStartToken + "&redirect=" + thisAppUrl;
                }
                else
				{
                    appIntentAutoStartToken = loginResponseBankID.autoStartToken;
                    appIntentUrl = @"https://app.bankid.com/?autostarttoken=" + appIntentAutoStartToken + "&redirect=null";
                    iosUrlSchemaPrefixOverride = "bankid:///?autostarttoken=" + appIntentAutoStartToken + "&redirect=null";
                }
            }
            else if (loginFrejaResponse != null)
			{
                sessionID = loginFrejaResponse.sessionId;
                errorObject = loginFrejaResponse.errorObject;
                // The reference is URL-encoded because it is placed inside a query string value.
                var transactionReferenceEncoded = System.Web.HttpUtility.UrlEncode(loginFrejaResponse.authRef);
                appIntentUrl = @"frejaeid://bindUserToTransaction?transactionReference=" + transactionReferenceEncoded;
				if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
				{
                    appIntentUrl += "&originAppScheme=" + thisAppUrl;
                }
            }

            // Both responses are null when the request returned no object. A response without a
            // session id counts as a failed call, or as an incomplete one if no error object came
            // back.
            if (loginResponseBankID == null && loginFrejaResponse == null)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel vid inloggning", "Okänt svar vid inloggningsförfrågan. Försök igen.", "OK");
                App.Logout(false);
                return;
            }
            else if (sessionID == null)
            {
                if (errorObject != null)
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel vid inloggning", "Ett fel inträffade vid anslutning till tjänsten för " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + ". Försök igen senare.", "OK");
                else
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel vid inloggning", "Ofullständingt svar vid inloggningsförfrågan. Försök igen.", "OK");
                App.Logout(false);
                return;
			}
			else
            {
                // Stored on App.Current because GetSession builds its polling URL from this value.
                App.Current.GrandApiSessionID = sessionID;

                // For other-device logins nothing is launched here, so polling starts right away.
                if (pnrLogin)
                {
                    StartTimer();
                }
                else
                {
                    try
                    {
                        // Resuming the app triggers CameBackFromBankIDEvent, which starts polling.
                        // On a test server the handler is attached before the launch; otherwise it
                        // is attached after the launch succeeds.
                        if (App.Current.IsTestServer())
                            App.onResumeEvent += CameBackFromBankIDEvent;

                        // When a platform IBankID service is registered it launches the app, and a
                        // false result is turned into an exception whose text matches the check in
                        // the catch. Without such a service, Xamarin.Essentials opens the URL.
                        var bankIDiOS = Xamarin.Forms.DependencyService.Get<IBankID>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance);

                        if (bankIDiOS != null)
                        {
                            if (!bankIDiOS.bankIDLogin(appIntentUrl, loginSessionType, iosUrlSchemaPrefixOverride))
                                throw new Exception("Android.Content.ActivityNotFoundException");
                        }
                        else
                        {
                            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(appIntentUrl));
                        }

                        if (!App.Current.IsTestServer())  // Speciell test, vänta med att skiftat till BankID. Sleep dör i debugläget. Breakpoints för timingproblem.
                            App.onResumeEvent += CameBackFromBankIDEvent;
                    }
                    catch (Exception ex)
                    {
                        // The message is chosen by searching the exception text. Both the
                        // exception thrown above and a real platform exception of that type give
                        // the "not installed" message; any other exception gives the generic one.
                        if (ex.ToString().Contains("Android.Content.ActivityNotFoundException"))
                            await ShowMessageAndReturnToLogin(App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " verkar inte vara installerat på denna enheten." + howToReachOtherDeviceMessage);
                        else
                            await ShowMessageAndReturnToLogin("Kunde inte starta " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " på denna enheten." + howToReachOtherDeviceMessage);
                        return;
                    }
                }
            }

            // Reached only when the attempt got a session id and its launch or polling began,
            // since every other path returns earlier.
            if (!RememberPnrIsChecked)
                pnrEntry.Text = "";
        }

        /// <summary>
        /// Called from the constructor and UpdateLayout, so the button shows the currently selected
        /// method's name.
        /// </summary>
        public void UpdateAuthenticationServiceGUI()
        {
            btnLoginPnr.Text = "Logga in med " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name;
        }

        void ContinueLogin()
        {
            // The overlay is hidden when the user cancelled; in that case the login is not
            // continued.
            if (!this.IsVisible)
                return; // If cancelled while waiting for auto start

            // Detached so that a later resume cannot start another poll after the login has gone
            // through.
            App.onResumeEvent -= CameBackFromBankIDEvent;

            SetStatus("Inloggning pågår...");
            progress.IsRunning = true;
            OnLogedInEvent.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Unsubscribes first, so each launch leads to at most one resume handling.
        /// </summary>
        internal void CameBackFromBankIDEvent(object sender, EventArgs e)
        {
            App.onResumeEvent -= CameBackFromBankIDEvent;

            if (!this.IsVisible)
            {
                // Gå inte vidare om inloggningen avbrutits. Visa ingenting mer. Vi går tillbaka om inloggningen avslutas av GetSession().
                // En toast skulle kunna visa varför inloggningen inte gick vidare, men det är ok, den som inte har sin
                // dator med Bankid inom räckheåll liksom väntar tills denne är redo, alt. startar om appen.
            }
            else
            {
                StartTimer(); 
            }
        }

        /// <summary>
        /// Other-device methods show the personal-number form instead of the progress view, and
        /// show the BankID-on-file notice only for session type 3. All other methods go straight to
        /// a this-device Login.
        /// </summary>
        public async Task StartLogin(LoginMethod loginMethod)
        {
            if (loginMethod.IsOtherDevice)
            {
                ShowMe(true);
                App.onResumeEvent -= CameBackFromBankIDEvent;
                otherDeviceContainer.IsVisible = true;
                bankIDOnFileAlertLabel.IsVisible = (loginMethod.LoginSessionType == 3);
                startContainer.IsVisible = false;
                progress.IsVisible = false;
                progress.IsRunning = false;
                pnrEntry.Focus();
            }
            else
            {
                await Login();
            }
        }

        async void ClickedPnrLogin(object sender, EventArgs e)
        {
            string pnr = pnrEntry.Text;
            // Empty or whitespace input is flagged in place and no request is sent.
            if (string.IsNullOrWhiteSpace(pnr))
            {
                pnrEntryErrorLabel.Text = "Personnummer saknas";
                pnrEntryErrorLabel.IsVisible = true;
                pnrEntry.BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["WarningColor"];
                return;
            }
            // Hyphens and spaces are removed before validation. For example, "1234 56-7890"
            // becomes "1234567890".
            pnr = pnr.Replace("-", "");
            pnr = pnr.Replace(" ", "");
            
            if (!ValidationHelper.IsPatientIdOK(pnr, out string patientIdError))
            {
                pnrEntryErrorLabel.Text = patientIdError;
                pnrEntryErrorLabel.IsVisible = true;
                pnrEntry.BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["WarningColor"];
                return;
            }
            pnrEntry.Unfocus();
            pnrEntry.BackgroundColor = Xamarin.Forms.Color.White;
            pnrEntryErrorLabel.IsVisible = false;
            // Settings are written before the request. The number is kept only when the checkbox
            // is on; otherwise an empty string is saved.
            Helpers.SettingsHelper.RememberLastPnrLogin = RememberPnrIsChecked;
            Helpers.SettingsHelper.LastPnrLogin = RememberPnrIsChecked ? pnr : "";
            await Login(pnr);
        }

        async void ClickedPnrLoginCancel(object sender, EventArgs e)
        {
            // Cancelling with a blank entry also clears any stored number.
            if (string.IsNullOrWhiteSpace(pnrEntry.Text))
                Helpers.SettingsHelper.LastPnrLogin = "";
            await GoFromView2ToView1();
        }

        async void CancelClicked(object sender, EventArgs e)
        {
            await GoFromView2ToView1();
        }

        /// <summary>
        /// Hiding the overlay is what stops pending work, because Login, GetSession and
        /// ContinueLogin all return early when IsVisible is false.
        /// </summary>
        async System.Threading.Tasks.Task GoFromView2ToView1()
        {
            App.onResumeEvent -= CameBackFromBankIDEvent;
            ShowMe(false);
            await App.Current.LoginPage.ToggleLogin(false);
        }

        /// <summary>
        /// The task is not awaited, so the method returns at once. Each poll that needs another try
        /// schedules the next one by calling StartTimer again.
        /// </summary>
        public void StartTimer()
        {
            Task t = GetSession();
        }

        public async Task GetSession()
        {
            if (!this.IsVisible)
                return; // If cancelled while waiting for response

            // Copied before the two-second wait, so a Login started during the wait makes this
            // poll stop.
            var currentLoginCountID = LoginCountID;

            await Task.Delay(2000);

            if (!this.IsVisible || currentLoginCountID != LoginCountID)
                return; // If cancelled while waiting for response

            // The query carries the selected method's service key, the API key and the stored
            // session id.
            string apiRequestPath = App.Current.Settings.GrandIDHost + "/GetSession";
            apiRequestPath += "?authenticateServiceKey=" + App.Current.AuthenticationServiceManager.SelectedLoginMethod.GrandApiAuthenticateServiceKey;
            apiRequestPath += "&apiKey=" + App.Current.Settings.GrandIDAPIKey;
            apiRequestPath += "&sessionId=" + App.Current.GrandApiSessionID;

            var httpClient = new HttpClient();
            // Both BankID session types share one handler; any other type throws.
            switch(App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType)
            {
                case LoginSessionTypes.FrejaID:
					{
						await GetSessionFreja(httpClient, apiRequestPath);
						break;
					}
                case LoginSessionTypes.BankIDOnFile:
                case LoginSessionTypes.MobileBankID2:
					{
						await GetSessionBankID(httpClient, apiRequestPath);
						break;
					}
                default:
					throw new NotSupportedException();
			}
        }

		/// <summary>
		/// Any exception from the request is treated like "not finished yet", and another poll is
		/// scheduled.
		/// </summary>
		private async Task GetSessionBankID(HttpClient httpClient, string url)
		{
			var apiResponseBankID = new GetSessionResponseBankID();
			try
			{
				apiResponseBankID = await httpClient.GetAsync<GetSessionResponseBankID>(url);
			}
			catch
			{
				StartTimer();
				return;
			}

            // The presence of user attributes marks a completed identification. The username is
            // stored as the login's personal number.
            if (apiResponseBankID?.userAttributes != null)
            {
                App.Current.ResidentRealLoginPnr = apiResponseBankID.username;
                ContinueLogin();
            }
            else if (apiResponseBankID?.errorObject?.code == "BANKID_MSG")
            {
                // The error message is itself JSON. A pending status polls again; a failed status
                // is mapped to a message by its hint code, with a generic message for any other
                // hint.
                var subMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorMessageBankID>(apiResponseBankID.errorObject.message.ToString());
                if (subMessage.status == "pending")
                {
                    StartTimer();
                }
                else if (subMessage.status == "failed" && subMessage.hintCode == "userCancel")
                {
                    await ShowMessageAndReturnToLogin("Inloggningen avbröts.");
                }
                else if (subMessage.status == "failed" && subMessage.hintCode == "expiredTransaction")
                {
                    await ShowMessageAndReturnToLogin("Inloggningen tog för lång tid. Försök igen.");
                }
                else
                {
                    await ShowMessageAndReturnToLogin("Inloggningen misslyckades.");
                }
            }
            else if (apiResponseBankID?.errorObject?.code == "CANCEL1" || apiResponseBankID?.errorObject?.code == "CANCEL2")
            {
                await ShowMessageAndReturnToLogin("Inloggningen avbröts.");
            }
            else if (apiResponseBankID?.errorObject?.code == "ALREADY_IN_PROGRESS")
            {
                await ShowMessageAndReturnToLogin("Inloggning kunde inte startas eftersom det redan finns en pågående inloggning. Försök igen.");
            }
            else
            {
                // This also covers a null response, because every null-conditional check above
                // then fails.
                StartTimer();
            }
        }

		/// <summary>
		/// Like the BankID handler, any request exception leads to another poll.
		/// </summary>
		private async Task GetSessionFreja(HttpClient httpClient, string url)
		{
			var apiResponseFreja = new GetSessionResponseFreja();
			try
			{
				apiResponseFreja = await httpClient.GetAsync<GetSessionResponseFreja>(url);
			}
			catch
			{
				StartTimer();
				return;
			}

            var pnr = apiResponseFreja?.userAttributes?.requestedAttributes?.ssn?.ssn;

            if (!string.IsNullOrWhiteSpace(pnr))
            {
                var country = apiResponseFreja?.userAttributes?.requestedAttributes?.ssn?.country;
                // Login goes on only when the country is SE (upper-cased first) and the number
                // passes IsPatientIdOK; a missing country also stops it.
                if (country?.ToUpper() != "SE" || !ValidationHelper.IsPatientIdOK(pnr, out string pnrError))
				{
                    await ShowMessageAndReturnToLogin("Inloggningen avbröts. Ett svenskt personnummer krävs för att kunna logga in i appen.");
                }
                else
                {
                    App.Current.ResidentRealLoginPnr = pnr;
                    ContinueLogin();
                }
            }
            else if (apiResponseFreja?.statusObject?.code == "CANCELED" || apiResponseFreja?.statusObject?.code == "RP_CANCELED")
            {
                await ShowMessageAndReturnToLogin("Inloggningen avbröts.");
            }
            else if (apiResponseFreja?.statusObject?.code == "EXPIRED")
            {
                await ShowMessageAndReturnToLogin("Inloggningen tog för lång tid. Försök igen.");
            }
            else if (apiResponseFreja?.statusObject?.code == "REJECTED")
            {
                await ShowMessageAndReturnToLogin("Inloggning kunde inte startas. Det kan t.ex. bero på att det redan finns en pågående inloggning. Försök igen.");
            }
            else
            {
                StartTimer();
            }
        }

		/// <summary>
		/// Toggling redraws the checkbox through the property. A pulse then plays from 1.2 when
		/// checked or 0.9 when unchecked, back to 1 over 250 ms. CancelAnimations runs first, so
		/// quick taps restart the pulse from the new scale.
		/// </summary>
		private void SavePnrCheckBoxLabel_Tapped(object sender, EventArgs e)
        {
            RememberPnrIsChecked = !RememberPnrIsChecked;

            if (RememberPnrIsChecked)
            {
                savePnrCheckBoxLabel.CancelAnimations();
                savePnrCheckBoxLabel.Scale = 1.2;
                savePnrCheckBoxLabel.ScaleTo(1, 250);
            }
            else
            {
                savePnrCheckBoxLabel.CancelAnimations();
                savePnrCheckBoxLabel.Scale = 0.9;
                savePnrCheckBoxLabel.ScaleTo(1, 250);
            }
        }

        /// <summary>
        /// Sets the glyph, its font family and the accessibility help text together, so all three
        /// always match the checkbox state.
        /// </summary>
        private void SavePnrUpdate()
        {
            if (RememberPnrIsChecked)
            {
                Xamarin.Forms.AutomationProperties.SetHelpText(savePnrCheckBoxLabel, "Vald kryssruta");
                savePnrCheckBoxLabel.Text = "\uF14A";
                savePnrCheckBoxLabel.FontFamily = "FASolid";
            }
            else
            {
                Xamarin.Forms.AutomationProperties.SetHelpText(savePnrCheckBoxLabel, "Kryssruta");
                savePnrCheckBoxLabel.Text = "\uF0C8";
                savePnrCheckBoxLabel.FontFamily = "FARegular";
            }
        }

        async Task ShowMessageAndReturnToLogin(string message)
        {
            // The spinner is stopped before the alert. A Login still waiting for its first
            // response then sees IsRunning false and drops that response.
            progress.IsRunning = false;
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel vid inloggning", message, "OK");
            await GoFromView2ToView1();
        }
    }
}
