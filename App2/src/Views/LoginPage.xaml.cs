/*
 * Runs the login screen. The constructor builds a hidden login dialog, fills the server picker and
 * listens for app resume. OnAppearing lays out margins from safe-area insets and calls Refresh on
 * the first show or when Reload is set. Refresh fetches settings, then either shows a connection
 * alert and the reconnect button, or updates login methods and calls ToggleLogin, which either
 * enters the logged-in GUI or shows the fake login button. A tap on that button, or a choice in
 * the popup, starts the dialog's login, and the dialog's event leads through DidLogin to
 * ProceedToHomePage.
 */
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using App2.ViewModels;
using Plugin.Segmented.Control;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static App2.Helpers.SettingsHelper;
using Application = Xamarin.Forms.Application;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set by UpdateWarning. UpdateWarningOnResume skips fetching while this is less than five
        /// minutes old.
        /// </summary>
        DateTime? _lastWarningCheckDateTime;
        /// <summary>
        /// Blocks re-entry into LoginPopupClicked while the popup is being pushed. It is cleared
        /// once the push completes, not when the popup closes.
        /// </summary>
        bool _isOpeningLoginPopup = false;

        public LoginPage()
        {
            InitializeComponent();

            // In the designer, stop after building the visual tree so that no App services are
            // used.
            if (DesignMode.IsDesignModeEnabled)
            {
                return;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                AutomationProperties.SetHelpText(reconnectbutton, "Knapp");
            }

            // Starts hidden and lives in the page's root layout. ToggleLogin and StartLogin decide
            // when it shows.
            loginDialog = new LoginDialog()
            {
                IsVisible = false,
            };

            // Raised by the dialog when its login finishes, so DidLogin can load the profile.
            loginDialog.OnLogedInEvent += DidLogin;

            fullpage.Children.Add(loginDialog);

            var servers = App.Current.ServerList;

            serverSelectPicker.ItemsSource = servers;
            // Preselects the saved server by name. FindIndex returns -1 when no name matches,
            // which leaves nothing selected.
            serverSelectPicker.SelectedIndex = servers.FindIndex(m => { return m.Name == SettingsHelper.ServerName; });

            serverSelectPicker.ItemDisplayBinding = new Binding("Name");

            // Selection is applied on Unfocused, not on each index change, so the server switches
            // only once the picker closes.
            serverSelectPicker.Unfocused += ServerSelect_SelectedIndexChanged;

            // Starts with the picker hidden and parked off-screen. Only the long-press sequence in
            // TryShowServerConnect reveals it.
            HideServerConnect();

            UpdateFakeLoginButton();

            // Subscribes to the app's static resume event so the pre-login warning is refreshed
            // after resume.
            App.onResumeEvent += UpdateWarningOnResume;

        }

        private async void UpdateWarningOnResume(object sender, EventArgs e)
        {
            // If the login page is not displayed, do nothing.
            // This also prevents notifications about messages before login to be displayed after login is complete.
            if (App.Current.LoginPage.Id != App.Current.MainPage.Id) return;

            // If last check was recent enough, don't check again
            if (_lastWarningCheckDateTime != null)
            {
                // Example: a check at 10:00 makes every resume before 10:05 return here. Only
                // UpdateWarning renews the stamp, so after a failed fetch the next resume tries
                // again.
                if (_lastWarningCheckDateTime.Value.AddMinutes(5) > DateTime.Now) return;
            }

            var resp = await App.Current.GetSettingsResponse();

            // On failure neither the login methods nor the warning change.
            if (ServiceClient.IsOk(resp))
            {
                UpdateLoginMethods();
                await UpdateWarning(resp.SystemMessageBeforeLogin);
            }
        }

        private void UpdateLoginMethods()
        {
            App.Current.AuthenticationServiceManager.Update();
            UpdateFakeLoginButton();
        }

        /// <summary>
        /// Rebuilds the button image and label from the currently selected login method. On a test
        /// server the server name is appended in parentheses.
        /// </summary>
        private void UpdateFakeLoginButton()
        {
            loginFakeButtonImage.Source = App.Current.AuthenticationServiceManager.SelectedLoginMethod.ButtonImageSource;

            FormattedString formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = "Logga in med " });
            formattedString.Spans.Add(new Span { Text = App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name, FontAttributes = FontAttributes.Bold });

            if (App.Current.IsTestServer())
            {
                formattedString.Spans.Add(new Span { Text = " (" + ServerName + ")" });
            }

            loginFakeButtonLabel.FormattedText = formattedString;

            // The cast joins the spans' text, and that text becomes the accessibility name of the
            // long-press area.
            AutomationProperties.SetName(boxViewWithLongPressGesture, (string)formattedString);
        }

        /// <summary>
        /// Stores the chosen server's name in settings and its URL on App, then Refresh reloads
        /// settings through that URL. A null selection does nothing.
        /// </summary>
        async void ServerSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            Server server = (Server)serverSelectPicker.SelectedItem;

            if (server == null)
            {
                return;
            }

            SettingsHelper.ServerName = server.Name;
            App.Current.ServiceURL = server.Url;

            UpdateFakeLoginButton();

            await Refresh();
        }

        public async Task ToggleLogin(bool gotoReconnect = false)
        {
            // This flag can only show the reconnect button, never hide it. ReconnectClicked hides
            // it.
            if (gotoReconnect)
            {
                reconnectbutton.IsVisible = true;
            }

            if (IsLogedIn)
            {
                // The logged-in GUI is built before the dialog is hidden.
                await App.InitLoggedInGUI();

                loginDialog.IsVisible = false;
            }
            else
            {
                // The fake button shows only when the loading indicator, the reconnect button and
                // the dialog are all hidden. For example, after a failed Refresh the reconnect
                // button is visible, so the login button stays hidden and disabled.
                bool isLoginButtonShown = !loading.IsVisible && !reconnectbutton.IsVisible && !loginDialog.IsVisible;

                if (isLoginButtonShown)
                {
                    UpdateFakeLoginButton();
                    loginDialog.UpdateAuthenticationServiceGUI();
                }

                loginFakeButton.IsVisible = isLoginButtonShown;
                loginFakeButton.IsEnabled = isLoginButtonShown;
                // The title image and owner label hide while the dialog is open.
                titleImage.IsVisible = !loginDialog.IsVisible;
                owner.IsVisible = !loginDialog.IsVisible;

                if (isLoginButtonShown && !loginFakeButton.IsFocused)
                {
                    loginFakeButton.Focus();
                }
            }
        }

        async void LoginClicked(object sender, EventArgs e)
        {
            // The button is disabled whenever it is hidden, so taps in that state are ignored. Old
            // OS versions get an alert instead of a login.
            if (!loginFakeButton.IsEnabled) return;

            if (!IsOSVersionHighEnough())
            {
                await App.Current.MainPage.DisplayAlert("Kan inte starta appen", "Du behöver en senare version av operativsystemet för att kunna köra appen.", "OK");
                return;
            }

            HideServerConnect();

            await loginDialog.StartLogin(App.Current.AuthenticationServiceManager.SelectedLoginMethod);
        }

        async void LoginPopupClicked(object sender, EventArgs e)
        {
            if (!loginFakeButton.IsEnabled) return;

            if (!IsOSVersionHighEnough())
            {
                await App.Current.MainPage.DisplayAlert("Kan inte starta appen", "Du behöver en senare version av operativsystemet för att kunna köra appen.", "OK");
                return;
            }

            // Prevent this event from being triggered multiple times, if the user is tapping multiple times
            if (_isOpeningLoginPopup) return;
            _isOpeningLoginPopup = true;

            HideServerConnect();

            // Auto-reset handle that is set when the popup disappears. Waiting on it inside
            // Task.Run keeps the UI thread free until the popup closes.
            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            var loginMethodPopupViewModel = new LoginMethodPopupViewModel();
            LoginMethodPopupPage loginMethodPopupPage = new LoginMethodPopupPage(loginMethodPopupViewModel);

            loginMethodPopupPage.Disappearing += (object sender2, EventArgs e2) => { waitHandle.Set(); };

            await PopupNavigation.Instance.PushAsync(loginMethodPopupPage);

            _isOpeningLoginPopup = false;

            await Task.Run(() => waitHandle.WaitOne());

            // If the popup was dismissed without selecting any login method, don't do anything
            if (loginMethodPopupViewModel.SelectedLoginMethod == null) return;

            // Stores the choice, then redraws the button and the dialog before the login starts
            // with that method.
            App.Current.AuthenticationServiceManager.SaveLastSelectedLoginMethodID(loginMethodPopupViewModel.SelectedLoginMethod.LoginMethodID);

            UpdateFakeLoginButton();

            loginDialog.UpdateAuthenticationServiceGUI();

            await loginDialog.StartLogin(loginMethodPopupViewModel.SelectedLoginMethod);
        }

        async void ReconnectClicked(object sender, EventArgs e)
        {
            // Hidden first, so ToggleLogin can show the login button if Refresh succeeds.
            reconnectbutton.IsVisible = false;

            HideServerConnect();

            await Refresh();
        }

        void LongPressClicked(object sender, EventArgs e)
        {
            TryShowServerConnect();
        }

        /// <summary>
        /// Counts long presses since the last HideServerConnect. The picker appears on the third
        /// press.
        /// </summary>
        int serverSelectPickerShowCount = 0;

        void TryShowServerConnect()
        {
            if (serverSelectPicker.IsVisible)
            {
                return;
            }

            serverSelectPickerShowCount += 1;

            titleImage.Opacity = 0.8;
            titleImage.FadeTo(1, 250, Easing.SinOut);

            // Example: presses 1 and 2 only flash the title image. Press 3 makes the count 3,
            // which is above 2, so the picker slides from -ScreenHeight down to 0 over one second.
            if (serverSelectPickerShowCount > 2)
            {
                serverSelectPicker.IsEnabled = true;
                serverSelectPicker.IsVisible = true;
                serverSelectPicker.TranslateTo(0, 0, 1000, Easing.SinOut);
            }
        }

        /// <summary>
        /// Resets the press count and parks the picker one screen height above its place, so the
        /// next reveal animates downward.
        /// </summary>
        void HideServerConnect()
        {
            serverSelectPickerShowCount = 0;

            serverSelectPicker.IsEnabled = false;
            serverSelectPicker.IsVisible = false;
            serverSelectPicker.TranslationY = -App.Current.ScreenHeight;
        }

        /// <summary>
        /// Set by ProceedToHomePage. ToggleLogin reads it to choose between the logged-in GUI and
        /// the login button.
        /// </summary>
        public bool IsLogedIn { get; set; }
        /// <summary>
        /// When true, the next OnAppearing refreshes again and clears the flag.
        /// </summary>
        public bool Reload { get; set; }

        /// <summary>
        /// False until the first OnAppearing, which asks for position and runs the first Refresh.
        /// </summary>
        bool IsInitialised;

        public LoginDialog loginDialog;


        /// <summary>
        /// Recomputes the shared margins on App every time the page appears, because other pages
        /// read them from there.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            App.Current.StatusBarModeSet(StatusBarMode.Login);

            var safePadding = new Thickness(0, 0, 0, 0);

            double safeTopPadding = 0;
            double safeBottomPadding = 0;

            if (Device.RuntimePlatform == Device.iOS)
            {
                safePadding = On<iOS>().SafeAreaInsets();
                safeTopPadding = safePadding.Top;

                // non iPhoneXs fallback
                if (safeTopPadding == 0)
                {
                    safeTopPadding = 20;
                }

                safeBottomPadding = safePadding.Bottom;
            }
            else
            {
                // On other platforms the status bar height is divided by screen density to get
                // layout units.
                safeTopPadding = DependencyService.Get<IStatusBar>().GetHeight() / App.Current.ScreenDensity;
            }

            App.Current.SafeTopPaddingReal = safeTopPadding;
            App.Current.SafeBottomPadding = safeBottomPadding;
            // Example: a bottom inset of 34 gives the next button a bottom margin of 34, and 0
            // inside a scroll view. An inset of 0 gives 10 in both cases.
            App.Current.NextButtonMargin = new Thickness(40, 0, 40, Math.Max(safeBottomPadding, 10));
            App.Current.NextButtonWithinScrollViewMargin = new Thickness(40, 0, 40, safeBottomPadding == 0 ? 10 : 0);
            App.Current.BackButtonMargin = new Thickness(0, safeTopPadding, 0, 0);
            App.Current.CloseButtonMargin = new Thickness(10, safeTopPadding + 20, 0, 0);

            titleImage.Margin = new Thickness(0, App.Current.ScreenHeight / 7, 0, 0);
            titleImage.FadeTo(1, 250);

            loginFakeButton.WidthRequest = App.Current.ButtonWidth * 0.87;
            reconnectbutton.WidthRequest = App.Current.ButtonWidth * 0.87;

            // On Android safePadding stays zero, so this is 20.
            var minSideMargin = Math.Max(safePadding.Bottom, 20);

            loginFakeButton.Margin = new Thickness(0, 0, 0, minSideMargin + 55);
            reconnectbutton.Margin = new Thickness(0, 0, 0, minSideMargin + 55);

            loading.Margin = new Thickness(0, 0, 0, minSideMargin + 60);
            loading.FadeTo(1, 250);

            owner.HeightRequest = 30;
            owner.WidthRequest = App.Current.ButtonWidth;
            owner.Margin = new Thickness(10, 0, 10, minSideMargin);
            owner.FadeTo(0.5, 250);

            loginDialog.UpdateLayout();

            if (!IsInitialised)
            {
                // Position is requested only on the first appearance, before the first Refresh.
                await PositionHelper.AskForMyPositionAtStartup();
            }

            if (!IsInitialised || Reload)
            {
                IsInitialised = true;
                Reload = false;

                await Refresh();
            }
        }

        async public Task Refresh()
        {
            // The loader is hidden again before the result is handled, so the visibility check in
            // ToggleLogin sees it off.
            loading.IsVisible = true;

            GetSettingsResponse resp = await App.Current.GetSettingsResponse();

            loading.IsVisible = false;

            // If the response shows a logged-out session, IsLoggedOut has already dealt with it.
            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }

            if (!ServiceClient.IsOk(resp))
            {
                // Clears the server message, leaving at most the OS-version warning. After the
                // alert closes, ToggleLogin(true) runs on the UI context and shows the reconnect
                // button.
                await UpdateWarning(null);

                await Application.Current.MainPage.DisplayAlert("Information", "För närvarande är det problem att ansluta till servern", "OK").ContinueWith(
                    delegate
                    {
                        ToggleLogin(true);
                    }, TaskScheduler.FromCurrentSynchronizationContext());

                return;
            }

            // On success the login methods are reloaded, the picker is hidden, and the login
            // button is shown before the server's pre-login message.
            UpdateLoginMethods();
            HideServerConnect();

            await ToggleLogin(false);

            await UpdateWarning(resp.SystemMessageBeforeLogin);
        }

        private SystemMessage GetSystemMessageForTooLowOSVersion()
        {
            // Returns null when the version is high enough. Otherwise it returns an Information
            // message whose text comes from the settings key, with a built-in fallback.
            if (IsOSVersionHighEnough()) return null;

            SystemMessage message = new SystemMessage
            {
                SystemMessageType = (int)SystemMessageTypes.Information,
                SystemMessageText = AppHelper.ValueForKey(App.Current.Settings.SettingList, "TOOLOWOSVERSIONTEXT", "Operativsystemet på din enhet har för låg version för att kunna köra appen. Uppgradera operativsystemet och försök igen.")
            };

            return message;
        }

        private bool IsOSVersionHighEnough()
        {
            // An unknown OS version or missing settings counts as high enough, so login is not
            // blocked.
            if (App.Current.DeviceOSVersionMajor == null || App.Current.DeviceOSVersionMinor == null) return true;

            if (App.Current.Settings == null) return true;

            string currentOSVersion = $"{ App.Current.DeviceOSVersionMajor }.{ App.Current.DeviceOSVersionMinor }";

            string minimumOSVersion;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The platform minimum comes from settings. A blank value falls back to a built-in
                // default.
                minimumOSVersion = AppHelper.ValueForKey(App.Current.Settings.SettingList, "MINOSVERSIONIOS", "");

                if (string.IsNullOrWhiteSpace(minimumOSVersion))
                {
                    minimumOSVersion = "12.0";
                }
            }
            else
            {
                minimumOSVersion = AppHelper.ValueForKey(App.Current.Settings.SettingList, "MINOSVERSIONANDROID", "");

                if (string.IsNullOrWhiteSpace(minimumOSVersion))
                {
                    // https://developer.android.com/reference/android/os/Build.VERSION.html
                    minimumOSVersion = "8.0"; // OREO
                }
            }

            return (VersionToInt(currentOSVersion) >= VersionToInt(minimumOSVersion));
        }

        /// <summary>
        /// Packs each dot-separated part into two decimal digits. For example, "12.4" becomes
        /// 12*100+4 = 1204 and "8.0" becomes 800. Parts must parse as integers, or int.Parse
        /// throws. Both strings need the same number of parts: "12" gives 12 while "12.0" gives
        /// 1200.
        /// </summary>
        private int VersionToInt(string version)
        {
            var parts = version.Split('.');
            int versionnumber = 0;
            for (int i = 0; i < parts.Count(); i++)
            {
                versionnumber = versionnumber * 100 + int.Parse(parts.ElementAt(i));
            }

            return versionnumber;
        }

        public async void DidLogin(object sender, EventArgs e)
        {
            // Fetched after the dialog reports login. A failure alerts the user and logs out
            // without the reopen message.
            GetResidentProfileResponse resp = await App.Current.GetResidentProfileResponse();

            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }

            if (!ServiceClient.IsOk(resp))
            {
                await Application.Current.MainPage.DisplayAlert("Fel vid inloggning", "Kunde inte hämta inloggningsuppgifter. Försök igen.", "OK");

                App.Logout(false);

                return;
            }

            // Removes the pre-login warning before moving on.
            warningViewGrid.Children.Clear();

            await ProceedToHomePage();
        }

        async void WelcomeDone(object sender, EventArgs e)
        {
            await ProceedToHomePage();
        }

        void WelcomeCancelled(object sender, EventArgs e)
        {
            // Logs out without showing the reopen-app message.
            App.Logout(displayReopenAppMessage: false);
        }

        async Task ProceedToHomePage()
        {
            // Must be set before ToggleLogin, which then builds the logged-in GUI and hides the
            // dialog.
            IsLogedIn = true;

            await ToggleLogin(false);
        }

        async Task UpdateWarning(SystemMessage systemMessage)
        {
            _lastWarningCheckDateTime = DateTime.Now;
            // The space between the title's bottom and the login button, minus 100, with a floor
            // of 20. Example: button Y 600, title Y 100 and height 150 give 600-250-100 = 250.
            double maxHeight = Math.Max(20, loginFakeButton.Y - (titleImage.Y + titleImage.Height) - 100);

            warningViewGrid.Children.Clear();

            SystemMessage systemMessageForTooLowotOSVersion = GetSystemMessageForTooLowOSVersion();

            if (systemMessageForTooLowotOSVersion != null || systemMessage != null)
            {
                WarningView warningView = new WarningView();
                warningViewGrid.Children.Add(warningView);
                // The OS-version warning takes precedence over the server message. Only one
                // message is shown.
                await warningView.Load(systemMessageForTooLowotOSVersion ?? systemMessage, maxHeight);
            }
        }
    }
}
