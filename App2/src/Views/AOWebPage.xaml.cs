/*
 * Hosts the app's main web content in an ExtendedWebView and bridges it to native features.
 * OnAppearing builds the web view once, registering named JavaScript callbacks: function callbacks
 * return a JSON string to the page, and action callbacks push session, profile, issue, settings
 * and environment data into App.Current or open native pages. Work that touches UI or awaits runs
 * through Device.BeginInvokeOnMainThread. Three layouts (loading, web and error) are switched by
 * ShowLoadingScreen, ShowWebContent and ShowErrorScreen, driven by navigation and error events.
 * Hidden tap and long-press sequences reveal pickers that switch the server environment and reload
 * the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using App2.Views;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using System.Web;
using App2.Interface;
using App2.ViewModels;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AOWebPage : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so the web view and its callbacks are created only on the first
        /// appearance.
        /// </summary>
        private bool _isInitialized;
        private ExtendedWebView _extendedWebView;
        /// <summary>
        /// Read-once flag: the page reads it through GetShouldForceShowAgentSelect, which clears it
        /// after the first read.
        /// </summary>
        private bool _forceShowAgentSelect = false;
        /// <summary>
        /// URL for the first load only; OnAppearing falls back to App.Current.WebURL when this is
        /// null and then clears it.
        /// </summary>
        private string _startUrl = null;
        /// <summary>
        /// Assigned by ReloadWebView and null until OnAppearing first runs, so GoToUrl must not be
        /// called before then.
        /// </summary>
        UrlWebViewSource _webViewSource;
        Location _currentLocation = null;
        /// <summary>
        /// Start time of the current tap sequence on the hidden box; null when no sequence is
        /// running.
        /// </summary>
        DateTime? _clickSequenceStarted = null;
        int _numClicks = 0;
        /// <summary>
        /// Counts long presses on the reload control; it is never reset, so the error-screen picker
        /// appears from the third press on.
        /// </summary>
        int _numLongPresses = 0;
        /// <summary>
        /// Used for every bridge message in both directions, so DateTime values use the Json.NET
        /// Microsoft date format.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
        /// <summary>
        /// URL of the last same-host HTTP or load error, so a later Navigated event for that URL
        /// does not replace the error screen; ReloadWebView clears it.
        /// </summary>
        private string _errorForUrlString;
        /// <summary>
        /// True leaves back presses to the platform; the page sets it through SetUseDefaultGoBack
        /// to receive them itself.
        /// </summary>
        private bool _useDefaultGoBack = true;

        /// <summary>
        /// forceShowAgentSelect is handed to the page once via GetShouldForceShowAgentSelect;
        /// urlToOpen, if not null, replaces App.Current.WebURL for the first load.
        /// </summary>
        public AOWebPage(bool forceShowAgentSelect, string urlToOpen)
        {
            InitializeComponent();
            _forceShowAgentSelect = forceShowAgentSelect;
            _startUrl = urlToOpen;

            // Both pickers share App.Current.ServerList; FindIndex returns -1 when the saved
            // ServerName is not in the list, which leaves the picker with no selection.
            var serverList = App.Current.ServerList;
            //selector on loading screen
            serverSelectPicker.ItemsSource = serverList;
            serverSelectPicker.SelectedIndex = serverList.FindIndex(m => m.Name == SettingsHelper.ServerName);
            serverSelectPicker.ItemDisplayBinding = new Binding("Name");
            // The change is applied on Unfocused, that is when the picker closes, not on each
            // index change.
            serverSelectPicker.Unfocused += ServerSelect_SelectedIndexChanged;

            //selector on error screen
            errorLayoutServerSelectPicker.ItemsSource = serverList;
            errorLayoutServerSelectPicker.SelectedIndex = serverList.FindIndex(m => m.Name == SettingsHelper.ServerName);
            errorLayoutServerSelectPicker.ItemDisplayBinding = new Binding("Name");
            errorLayoutServerSelectPicker.Unfocused += ServerSelect_SelectedIndexChanged;
        }

        /// <summary>
        /// Serves as AllowedUrlMatcher: it is true when the scheme and host equal those of any
        /// server's WebUrl, so ports, paths and query strings do not affect the result. Each WebUrl
        /// is parsed again on every call.
        /// </summary>
        private bool UrlMatchesServerList(string urlString, string scheme, string host)
        {
            return App.Current.ServerList.Any(m => scheme == new Uri(m.WebUrl).Scheme && host == new Uri(m.WebUrl).Host);
        }

        /// <summary>
        /// Runs on every appearance, but only the rotation lock happens each time; everything after
        /// the _isInitialized check is one-time setup.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IRotationController>().DisableRotation();
            if (_isInitialized) return;
            _isInitialized = true;

            Thickness safeAreaInsets = new Thickness(0, 0, 0, 0);
            double topSafeAreaPadding = 0;
            double bottomSafeAreaPadding = 0;


            // On iOS the top inset comes from the safe area, and 20 is used when it reports zero.
            // On other platforms the status bar height is divided by ScreenDensity to turn pixels
            // into layout units, and the bottom padding stays 0.
            if (Device.RuntimePlatform == Device.iOS)
            {
                safeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                topSafeAreaPadding = safeAreaInsets.Top;
                if (topSafeAreaPadding == 0) {
                    topSafeAreaPadding = 20;
                }
                bottomSafeAreaPadding = safeAreaInsets.Bottom;
            }
            else
            {
                topSafeAreaPadding = (DependencyService.Get<IStatusBar>().GetHeight() / App.Current.ScreenDensity);
            }

            App.Current.SafeTopPaddingReal = topSafeAreaPadding;
            App.Current.SafeBottomPadding = bottomSafeAreaPadding;

            // Bottom margin is at least 10: an inset of 34 gives 34, and an inset of 0 gives 10.
            App.Current.NextButtonMargin = new Thickness(40, 0, 40, Math.Max(bottomSafeAreaPadding, 10));
            // Inside a scroll view the 10-unit bottom margin is added only when there is no bottom
            // inset; otherwise it is 0.
            App.Current.NextButtonWithinScrollViewMargin = new Thickness(40, 0, 40, bottomSafeAreaPadding == 0 ? 10 : 0);
            App.Current.BackButtonMargin = new Thickness(0, topSafeAreaPadding, 0, 0);
            App.Current.CloseButtonMargin = new Thickness(10, topSafeAreaPadding + 20, 0, 0);

            webStackLayout.Margin = new Thickness(0, App.Current.SafeTopPadding, 0, 0);
            secretBoxView.Margin = new Thickness(0, App.Current.SafeTopPadding, 0, 0);

            // The web view is created in code rather than in XAML, and is added to webStackLayout
            // after all callbacks and handlers are attached.
            _extendedWebView = new ExtendedWebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 640,
                HeightRequest = 400,
                DynamicSize = false,
                UseJavaScriptCallbacks = true,
                AllowedUrlMatcher = UrlMatchesServerList
            };

            // Returns the literal string "null" when no session exists. Otherwise it returns a
            // JSON object with the session ID, the selected method's session type and its
            // IsOtherDevice flag.
            _extendedWebView.RegisterJavascriptFunctionCallback("GetLoginSession", (args) =>
            {
                var grandApiSessionId = App.Current.GrandApiSessionID;
                var loginSessionType = App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType;
                var isOtherDevice = App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice;
                if (grandApiSessionId == null)
                    return "null";
                string jsonLoginSession = JsonConvert.SerializeObject(new { loginSessionId = grandApiSessionId, loginSessionType, isOtherDevice }, _jsonSerializerSettings);
                return jsonLoginSession;
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("GetDeviceIdentifier", (args) =>
            {
                string jsonGsid = JsonConvert.SerializeObject(App.Current.DeviceIdentifier, _jsonSerializerSettings);
                return jsonGsid;
            });

            // A "null" or "undefined" argument while logged in means the page ended the session:
            // the app logs out and shows the hidden tap box again. Any other argument is parsed as
            // the new session and stored, and the status bar returns to default mode.
            _extendedWebView.RegisterJavaScriptActionCallback("UpdateLoginSession", (args) =>
            {
                bool isLoggedIn = App.Current.GrandApiSessionID != null;
                if ((args == "null" || args == "undefined") && isLoggedIn)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        App.Logout(false);
                        secretBoxView.IsVisible = true;
                        secretBoxView.IsEnabled = true;
                    });
                    return;
                }

                var loginSession = JsonConvert.DeserializeObject<StoredLoginSession>(args, _jsonSerializerSettings);
                App.Current.GrandApiSessionID = loginSession.loginSessionId;
                App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType = loginSession.loginSessionType;
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.StatusBarModeSet(StatusBarMode.Default);
                });
            });

            // "undefined" or "null" stores -1 as the last selected method ID. Otherwise the four
            // fields are copied into the existing SelectedLoginMethod object rather than replacing
            // it.
            _extendedWebView.RegisterJavaScriptActionCallback("UpdateSelectedLoginMethod", (jsonArgs) =>
            {
                if (jsonArgs == "undefined" || jsonArgs == "null")
                {
                    App.Current.AuthenticationServiceManager.SaveLastSelectedLoginMethodID(-1);
                    return;
                }

                var updatedLoginMethod = JsonConvert.DeserializeObject<LoginMethodJson>(jsonArgs, _jsonSerializerSettings);
                App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginMethodID = updatedLoginMethod.LoginMethodID;
                App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType = updatedLoginMethod.LoginSessionType;
                App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name = updatedLoginMethod.Name;
                App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice = updatedLoginMethod.IsOtherDevice;
            });

            // A non-null profile hides the server picker. The hidden tap box is shown only while
            // no profile is logged in.
            _extendedWebView.RegisterJavaScriptActionCallback("SetLoggedInResidentProfile", (jsonArgs) =>
            {
                var loggedInResidentProfile = JsonConvert.DeserializeObject<GetResidentProfileResponse>(jsonArgs, _jsonSerializerSettings);
                App.Current.ResidentProfileLoggedIn = loggedInResidentProfile;
                if (loggedInResidentProfile != null)
                {
                    serverSelectPicker.IsVisible = false;
                    serverSelectPicker.IsEnabled = false;
                }
                secretBoxView.IsVisible = loggedInResidentProfile == null;
                secretBoxView.IsEnabled = loggedInResidentProfile == null;
            });
            // justLoggedIn is true only on a change from no subject profile to one, so the
            // notification update runs once per login and not on each profile change.
            _extendedWebView.RegisterJavaScriptActionCallback("SetSubjectResidentProfile", (jsonArgs) =>
            {
                var subjectresidentProfile = JsonConvert.DeserializeObject<GetResidentProfileResponse>(jsonArgs, _jsonSerializerSettings);
                bool justLoggedIn = App.Current.ResidentProfile == null && subjectresidentProfile != null;
                App.Current.ResidentProfile = subjectresidentProfile;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Status bar mode: Login when nobody is logged in, Agent when the subject's
                    // PersonalNumber differs from the logged-in one, and Default when they match.
                    if (App.Current.ResidentProfileLoggedIn == null)
                    {
                        App.Current.StatusBarModeSet(StatusBarMode.Login);
                    }
                    else if (App.Current.ResidentProfile?.PersonalNumber != App.Current.ResidentProfileLoggedIn?.PersonalNumber)
                    {
                        App.Current.StatusBarModeSet(StatusBarMode.Agent);
                    }
                    else
                    {
                        App.Current.StatusBarModeSet(StatusBarMode.Default);
                    }
                    if (justLoggedIn)
                    {
                        await App.UpdateNotificationsAfterLogin();
                    }
                });
            });

            _extendedWebView.RegisterJavaScriptActionCallback("UpdateSettings", (jsonArg) =>
            {
                var settings = JsonConvert.DeserializeObject<GetSettingsResponse>(jsonArg, _jsonSerializerSettings);
                App.Current.Settings = settings;
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("GetLocation", (args) =>
            {
                // Runs on the web view's callback thread, which waits for the position fetched on the main thread.
                _currentLocation = Device.InvokeOnMainThreadAsync(PositionHelper.GetMyPosition).Result;
                // When no position is available the page receives only isError = true, with the
                // coordinates left at their defaults.
                if (_currentLocation == null)
                {
                    return JsonConvert.SerializeObject(
                        new JavascriptLocation
                        {
                            isError = true
                        },
                        _jsonSerializerSettings);
                }
                else
                {
                    return JsonConvert.SerializeObject(
                        new JavascriptLocation
                        {
                            longitude = _currentLocation.Longitude,
                            latitude = _currentLocation.Latitude,
                            isError = false
                        },
                        _jsonSerializerSettings);
                }
            });

            // Flow: check permissions, get an OpenTok session ID if the page sent none, fetch
            // login criteria, then open VideoMeetingPage. Each service call returns early on
            // logout and shows a general error on any other failure.
            _extendedWebView.RegisterJavaScriptActionCallback("StartVideoMeeting", (jsonArgs) =>
            {
                var args = JsonConvert.DeserializeObject<ShowVideoPageRequest>(jsonArgs, _jsonSerializerSettings);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var hasPermissions = await AppHelper.CheckVideoMeetingPermissions();
                    if (!hasPermissions) return;

                    // Get the open token session ID, if needed
                    var issue = App.Current.IssueManager.IssueList.FirstOrDefault(m => m.IssueID == args.IssueID);
                    var openTokenSessionID = args.OpenTokenSessionID;
                    if (string.IsNullOrWhiteSpace(openTokenSessionID))
                    {
                        var sessionIDRequest = new GetOpenTokenSessionIDRequest() { IssueID = args.IssueID };
                        var getOpenTokenSessionIDResponse = await ServiceClient.Post<GetOpenTokenSessionIDResponse, GetOpenTokenSessionIDRequest>("GetOpenTokenSessionID", sessionIDRequest);
                        if (await ServiceClient.IsLoggedOut(getOpenTokenSessionIDResponse)) return;
                        if (!ServiceClient.IsOk(getOpenTokenSessionIDResponse))
                        {
                            await ServiceClient.HandleGeneralError(getOpenTokenSessionIDResponse.Result);
                            return;
                        }
                        openTokenSessionID = getOpenTokenSessionIDResponse.OpenTokenSessionID;
                        if (issue != null)
                            issue.OpenTokenSessionID = openTokenSessionID;
                    }

                    // A group meeting is detected only by GroupMeetingID having a value.
                    var openTokenLoginCriteriaRequest = new GetOpenTokenLoginCriteriaRequest() { OpenTokSessionID = openTokenSessionID, IsGroupMeeting = args.GroupMeetingID.HasValue, GroupMeetingID = args.GroupMeetingID };
                    var getOpenTokenLoginCriteriaResponse = await ServiceClient.Post<GetOpenTokenLoginCriteriaResponse, GetOpenTokenLoginCriteriaRequest>("GetOpenTokenLoginCriteria2", openTokenLoginCriteriaRequest);
                    if (await ServiceClient.IsLoggedOut(getOpenTokenLoginCriteriaResponse)) return;
                    if (!ServiceClient.IsOk(getOpenTokenLoginCriteriaResponse))
                    {
                        await ServiceClient.HandleGeneralError(getOpenTokenLoginCriteriaResponse.Result);
                        return;
                    }

                    var chatViewModel = App.Current.IssueManager.GetChatViewModel(args.IssueItemID);
                    await Navigation.PushAsyncSingle(new VideoMeetingPage(getOpenTokenLoginCriteriaResponse.OpenTokenLoginCriteria.ApiKey.ToString(), openTokenSessionID,
                        getOpenTokenLoginCriteriaResponse.OpenTokenLoginCriteria.Token, args.MeetingStartTime, chatViewModel), true);
                });
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("SupportsNativeVideo", (jsonArgs) =>
            {
                // Reports native video support as true only on iOS.
                var supportsNativeVideo = Device.RuntimePlatform == Device.iOS ? true : false;
                return JsonConvert.SerializeObject(supportsNativeVideo, _jsonSerializerSettings);
            });

            _extendedWebView.RegisterJavaScriptActionCallback("UpdateIssueList", (jsonArgs) =>
            {
                var request = JsonConvert.DeserializeObject<UpdateIssueListRequest>(jsonArgs, _jsonSerializerSettings);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The incoming list is copied into a new List before being handed to the issue
                    // manager on the main thread.
                    var issueList = new List<Issue>(request.IssueList);
                    App.Current.IssueManager.UpdateAllIssues(issueList, request.ResidentPersonalNumber);
                });
            });

            _extendedWebView.RegisterJavaScriptActionCallback("UpdateChat", (jsonArgs) =>
            {
                var chat = JsonConvert.DeserializeObject<Chat>(jsonArgs, _jsonSerializerSettings);
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.IssueManager.AddOrUpdateChat(chat);
                });
            });

            // Returns silently if the issue or its invitation letter is not in the local issue
            // list.
            _extendedWebView.RegisterJavaScriptActionCallback("ShowInvitationLetter", (jsonArgs) =>
            {
                var request = JsonConvert.DeserializeObject<ShowInvitationLetterRequest>(jsonArgs, _jsonSerializerSettings);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var issue = App.Current.IssueManager.IssueList.FirstOrDefault(m => m.IssueID == request.IssueID);
                    if (issue == null) return;
                    var invLetter = issue.IssueItemInvitationLetterList.FirstOrDefault(m => m.IssueItemID == request.IssueItemID);
                    if (invLetter == null) return;
                    // Given to InvitationLetterPage; it asks the page to reload the issue only for
                    // a non-null, non-zero ID. For example, 42 runs reloadIssueFromApp(42).
                    var reloadIssueCallback = new Action<int?, string>((int? issueID, string issueItemID) =>
                    {
                        if (issueID.HasValue && issueID != 0) _extendedWebView.EvaluateJavaScriptAsync($"reloadIssueFromApp({issueID})");
                    });
                    await Navigation.PushAsyncSingle(new InvitationLetterPage(invLetter, reloadIssueCallback), true);
                });
            });

            _extendedWebView.RegisterJavaScriptActionCallback("ShowPDF", (jsonArgs) =>
            {
                var request = JsonConvert.DeserializeObject<ShowPDFRequest>(jsonArgs);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The file is first registered with the service to get a temporary name, and
                    // the PDF page then loads it from ServiceURL plus GetTemporaryFile.
                    var getTempFileNameRequest = new GetTemporaryFileNameRequest()
                    {
                        FileGuid = request.FileGUID,
                        GroupMeetingID = request.GroupMeetingID
                    };
                    var getTemporaryFileNameResponse = await ServiceClient.Post<GetTemporaryFileNameResponse, GetTemporaryFileNameRequest>("GetTemporaryFileName", getTempFileNameRequest);
                    if (await ServiceClient.IsLoggedOut(getTemporaryFileNameResponse)) return;
                    if (!ServiceClient.IsOk(getTemporaryFileNameResponse))
                    {
                        await ServiceClient.HandleGeneralError(getTemporaryFileNameResponse.Result);
                        return;
                    }
                    var fileUrl = App.Current.ServiceURL + "GetTemporaryFile?fileName=" + getTemporaryFileNameResponse.TempFileName;
                    await Navigation.PushAsyncSingle(new PdfPage(fileUrl, request.FileGUID, request.FileName, request.GroupMeetingID), true);
                });
            });

            // Returns the OS-level notification switch together with whether push is allowed on
            // this device.
            _extendedWebView.RegisterJavascriptFunctionCallback("GetNotificationSettings", (jsonArgs) =>
            {
                var globalNotificationSetting = DependencyService.Get<INotificationSettings>().GetApplicationNotificationsAreOn();
                var data = new { globalNotificationSetting, pushEnabledOnThisDevice = App.Current.AllowPushOnThisDevice };
                return JsonConvert.SerializeObject(data, _jsonSerializerSettings);
            });

            _extendedWebView.RegisterJavaScriptActionCallback("UpdateNotificationSettings", (jsonArgs) =>
            {
                var request = JsonConvert.DeserializeObject<UpdateNotificationSettingsRequest>(jsonArgs, _jsonSerializerSettings);

                // Only turning push on is handled here, and only when this device allows push;
                // permission is asked for before registering.
                if (request.PushOn && App.Current.AllowPushOnThisDevice)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var result = await AppHelper.AskForNotificationPermission();
                        if (result)
                        {
                            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                        }
                    });
                }
            });

            _extendedWebView.RegisterJavaScriptActionCallback("OpenAppNotificationSettings", (jsonArgs) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var notificationPermission = DependencyService.Get<INotificationPermission>();
                    var permissionStatus = await notificationPermission.CheckStatusAsync();
                    // Unknown or Disabled status leads to a permission prompt. If permission is
                    // still not granted, the app's system settings are opened, and
                    // CameBackFromAppSettings is hooked to the next resume so the page can
                    // refresh.
                    var shouldAskForConfig = permissionStatus == PermissionStatus.Unknown || permissionStatus == PermissionStatus.Disabled;
                    var isGranted = permissionStatus == PermissionStatus.Granted;
                    if (shouldAskForConfig)
                    {
                        isGranted = await AppHelper.AskForNotificationPermission();
                    }
                    if (!isGranted)
                    {
                        App.onResumeEvent += CameBackFromAppSettings;
                        DependencyService.Get<INotificationSettings>().OpenAppNotificationSettings();
                    }
                });
            });

            _extendedWebView.RegisterJavaScriptActionCallback("AskForNotificationPermission", (jsonArgs) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var result = await AppHelper.AskForNotificationPermission();
                    if (result)
                    {
                        CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                    }
                    // The result is sent back to the page as
                    // askForNotificationPermissionDone(true) or
                    // askForNotificationPermissionDone(false).
                    var js = _extendedWebView.EvaluateJavaScriptAsync("askForNotificationPermissionDone(" + JsonConvert.SerializeObject(result, _jsonSerializerSettings) + ");");
                });
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("GetShouldForceShowAgentSelect", (jsonArgs) =>
            {
                var shouldShowAgentSelect = _forceShowAgentSelect;
                // Cleared after reading, so only the first call after construction can return
                // true.
                _forceShowAgentSelect = false;
                return JsonConvert.SerializeObject(shouldShowAgentSelect, _jsonSerializerSettings);
            });

            _extendedWebView.RegisterJavaScriptActionCallback("SetUseDefaultGoBack", (jsonArgs) =>
            {
                // Only the exact string "true" enables the page's own back handling; any other
                // value restores the default.
                _useDefaultGoBack = jsonArgs == "true";
            });

            _extendedWebView.RegisterJavaScriptActionCallback("LaunchAuthenticator", (jsonArgs) =>
            {
                var request = JsonConvert.DeserializeObject<StartLocalAuthenticationRequest>(jsonArgs, _jsonSerializerSettings);
                // The authentication task is started without being awaited; its failures are
                // reported inside StartLocalAuthentication by an alert.
                Device.BeginInvokeOnMainThread(() => { var t = StartLocalAuthentication(request.AutoStartToken, request.LoginSessionType); });
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("IsOSVersionHighEnough", (jsonArgs) =>
            {
                return JsonConvert.SerializeObject(IsOSVersionHighEnough(), _jsonSerializerSettings);
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("GetAppVersion", (jsonArgs) =>
            {
                var currentVersion = DependencyService.Get<IAppVersion>().GetVersion();
                return JsonConvert.SerializeObject(currentVersion, _jsonSerializerSettings);
            });

            _extendedWebView.RegisterJavascriptFunctionCallback("GetEnvironments", (jsonArgs) =>
            {
                return JsonConvert.SerializeObject(App.Current.ServerList, _jsonSerializerSettings);
            });

            // Only the Name sent by the page is used, to pick an entry from ServerList; names that
            // are null or unknown are ignored. The chosen server's URLs and name are stored and
            // the web view reloads.
            _extendedWebView.RegisterJavaScriptActionCallback("UpdateEnvironment", (jsonArgs) =>
            {
                var requestedEnvironment = JsonConvert.DeserializeObject<Server>(jsonArgs, _jsonSerializerSettings);
                if (requestedEnvironment == null) return;
                var selectedEnvironment = App.Current.ServerList.FirstOrDefault(m => m.Name == requestedEnvironment.Name);
                if (selectedEnvironment == null) return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.Current.WebURL = selectedEnvironment.WebUrl;
                    App.Current.ServiceURL = selectedEnvironment.Url;
                    SettingsHelper.ServerName = selectedEnvironment.Name;
                    ReloadWebView(App.Current.WebURL);
                });
            });

            // Called by the page once its document is ready, which moves the page from the loading
            // screen to the web content.
            _extendedWebView.RegisterJavaScriptActionCallback("DocumentLoaded", (jsonArgs) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowWebContent();
                });
            });

            _extendedWebView.RegisterJavaScriptActionCallback("SetStatusBar", (jsonArgs) =>
            {
                // Starts from the default values, so any argument other than "Video" gives default
                // mode, the web background colour and no rotation.
                var statusBarMode = StatusBarMode.Default;
                var backgroundColor = (Color)Application.Current.Resources["AOWebBackgroundColor"];
                var rotationEnabled = false;
                if(jsonArgs == "Video")
                {
                    statusBarMode = StatusBarMode.Video;
                    backgroundColor = (Color)Application.Current.Resources["VideoMeetingColor"];
                    rotationEnabled = true;
                }
                else if(jsonArgs == "Default")
                {
                    statusBarMode = StatusBarMode.Default;
                    backgroundColor = (Color)Application.Current.Resources["AOWebBackgroundColor"];
                    rotationEnabled = false;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    var rotationController = DependencyService.Get<IRotationController>();
                    if(rotationEnabled)
                    {
                        rotationController.EnableRotation();
                    }
                    else
                    {
                        rotationController.DisableRotation();
                    }
                    App.Current.StatusBarModeSet(statusBarMode);
                    absoluteLayout.BackgroundColor = backgroundColor;
                });
            });

            // The argument is the name of a JavaScript function; the picked photo is passed to it
            // as JSON. On iOS nothing happens here.
            _extendedWebView.RegisterJavaScriptActionCallback("AttachPicture", funcName =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return;
                }

                //Android part of the code.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var choice = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(
                        "Ladda upp bild",
                        "Avbryt",
                        null,
                        "Starta kamera",
                        "Välj från bibliotek");

                    // photo stays null when the sheet is cancelled, permission is denied or no
                    // photo is taken, and then the page gets no callback.
                    MediaFile photo = null;
                    if (choice == "Starta kamera")
                    {
                        var cameraPermissions = await AppHelper.AskForCameraPermissions();
                        if (cameraPermissions)
                        {
                            photo = await ImageUploadHelper.TakePhoto();
                        }
                    }
                    else if (choice == "Välj från bibliotek")
                    {
                        var cameraPermissions = await AppHelper.AskForCameraPermissions();
                        if (cameraPermissions)
                        {
                            photo = await ImageUploadHelper.PickPhoto();
                        }

                    }
                    if (photo == null) return;

                    Byte[] byteData;
                    using (var ms = new MemoryStream())
                    {
                        // The rotated image stream is copied to memory and sent as Base64 together
                        // with the photo's file path.
                        photo.GetStreamWithImageRotatedForExternalStorage().CopyTo(ms);
                        byteData = ms.ToArray();
                    }

                    var result = new
                    {
                        Image = Convert.ToBase64String(byteData),
                        ImagePath = photo.Path
                    };
                    var responseString = JsonConvert.SerializeObject(result);
                    var js = _extendedWebView.EvaluateJavaScriptAsync(funcName + "(" + responseString + ")");
                });
            });

            // The URL is opened outside the app through Xamarin.Essentials Launcher.
            _extendedWebView.RegisterJavaScriptActionCallback("LaunchUrl", (urlString) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var uri = new Uri(urlString);
                    Launcher.OpenAsync(uri);
                });
            });

            // A timeout shows the error screen. Any other completion shows the web content, except
            // when this URL already has a recorded error.
            _extendedWebView.Navigated += (sender, eventArgs) =>
            {
                if (eventArgs.Result == WebNavigationResult.Timeout)
                {
                    ShowErrorScreen();
                }
                else if (_errorForUrlString == null || _errorForUrlString != eventArgs.Url)
                {
                    ShowWebContent();
                }
            };

            // Only errors on the same host as App.Current.WebURL show the error screen; errors
            // from other hosts are ignored.
            _extendedWebView.OnHttpError = (error) =>
            {
                var currentUri = new Uri(error.Url);
                var webViewUrl = new Uri(App.Current.WebURL);
                if (currentUri.Host == webViewUrl.Host)
                {
                    // Recorded before the screen switch so that the Navigated handler keeps the
                    // error screen for this URL.
                    _errorForUrlString = error.Url;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowErrorScreen();
                    });
                }
            };

            _extendedWebView.OnLoadError = (error) =>
            {
                var currentUri = new Uri(error.Url);
                var webViewUrl = new Uri(App.Current.WebURL);
                if (currentUri.Host == webViewUrl.Host)
                {
                    _errorForUrlString = error.Url;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowErrorScreen();
                    });
                }
            };

            webStackLayout.Children.Add(_extendedWebView);

            // A single tap on the hidden box counts toward the tap sequence handled in
            // SecretButton_Clicked.
            TapGestureRecognizer tapPinChange = new TapGestureRecognizer
            {
                Command = new Command(() => { SecretButton_Clicked(); }),
                NumberOfTapsRequired = 1,
            };
            secretBoxView.GestureRecognizers.Add(tapPinChange);

            ShowLoadingScreen();
            // The loading screen stays up until DocumentLoaded or Navigated calls ShowWebContent.
            ReloadWebView(_startUrl ?? App.Current.WebURL);
            _startUrl = null;

            // On each resume the iOS web view is checked and reloaded if its content is gone.
            App.onResumeEvent += ReloadIfBroken;
        }

        /// <summary>
        /// Returns early when the web content is already showing and the loading screen is hidden,
        /// so repeated calls change nothing.
        /// </summary>
        private void ShowWebContent()
        {
            if (webStackLayout.IsVisible && !loadingStackLayout.IsVisible)
            {
                return;
            }
            webStackLayout.IsVisible = true;
            loadingStackLayout.IsVisible = false;
            errorStackLayout.IsVisible = false;
        }

        private void ShowErrorScreen()
        {
            webStackLayout.IsVisible = false;
            loadingStackLayout.IsVisible = false;
            errorStackLayout.IsVisible = true;
        }

        /// <summary>
        /// Assigns a new source and clears _errorForUrlString, so errors for earlier URLs no longer
        /// block ShowWebContent.
        /// </summary>
        private void ReloadWebView(string url)
        {
            _webViewSource = new UrlWebViewSource() { Url = url };
            _extendedWebView.Source = _webViewSource;
            _errorForUrlString = null;
        }

        private void ShowLoadingScreen()
        {
            loadingStackLayout.IsVisible = true;
            errorStackLayout.IsVisible = false;
            webStackLayout.IsVisible = false;

            // One-shot timer (it returns false): after 10 seconds, if loading is still showing,
            // the cancel button appears. Each call starts its own timer.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (loadingStackLayout.IsVisible)
                {
                    cancelLoadingButton.IsVisible = true;
                    cancelLoadingButton.IsEnabled = true;
                }
                return false;
            });
        }

        /// <summary>
        /// Changes the URL on the current source object instead of creating a new one.
        /// </summary>
        public void GoToUrl(string url)
        {
            _webViewSource.Url = url;
        }

        /// <summary>
        /// Returning false lets the platform handle back. Otherwise the press is consumed and
        /// passed to the page, and it is called only if window.xamarinAppSaysGoBack is defined.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_useDefaultGoBack)
            {
                return false;
            }
            _extendedWebView.EvaluateJavaScriptAsync("window.xamarinAppSaysGoBack && window.xamarinAppSaysGoBack()");
            return true;
        }

        /// <summary>
        /// iOS only. A null body or any JavaScript evaluation failure counts as a broken page,
        /// which is then reloaded from App.Current.WebURL behind the loading screen.
        /// </summary>
        public async void ReloadIfBroken(object sender, System.EventArgs e)
        {
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }
            var isBroken = false;

            try
            {
                var bodyContent = await _extendedWebView.EvaluateJavaScriptAsync("document.querySelector('body').innerHTML");
                isBroken = bodyContent == null;
            }
            catch (Exception)
            {
                isBroken = true;
            }
            if (isBroken)
            {
                ShowLoadingScreen();
                ReloadWebView(App.Current.WebURL);
            }
        }

        /// <summary>
        /// Always reloads App.Current.WebURL, not any start URL.
        /// </summary>
        void Reload_Clicked(object sender, System.EventArgs e)
        {
            ShowLoadingScreen();
            ReloadWebView(App.Current.WebURL);
        }

        void Reload_LongPress(object sender, System.EventArgs e)
        {
            // Once the picker is visible, further long presses are ignored.
            if (errorLayoutServerSelectPicker.IsVisible) return;

            _numLongPresses++;
            if (_numLongPresses >= 3)
            {
                errorLayoutServerSelectPicker.IsEnabled = true;
                errorLayoutServerSelectPicker.IsVisible = true;
            }
        }

        /// <summary>
        /// Builds an app launch link from the autostart token and login session type, then starts
        /// it through IBankID when that service is registered, or through Launcher otherwise. It
        /// returns true on launch and false after showing an alert.
        /// </summary>
        private async Task<bool> StartLocalAuthentication(string autoStartToken, int loginSessionType)
        {
            var howToReachOtherDeviceMessage = Environment.NewLine + Environment.NewLine + "För att logga in på annan enhet, gå till inloggningsmenyn som nås via högra delen av inloggningsknappen.";

            string URL = string.Empty;
            // Return scheme given to the authenticator on iOS so it can switch back to this app.
            string redirectURL = "app4us://se.dradavo.app4us";
            string URLLaunchAppV2 = string.Empty;

            // set up URL for bankid
            if (loginSessionType == 5  || loginSessionType == 4 || loginSessionType == 3  || loginSessionType == 1)
            {
                // On iOS one link with the redirect is used. On Android the redirect is null and a
                // second link form is prepared for bankIDLogin.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    URL = "https://app.bankid.com/?autostarttoken=" + autoStartToken + "&redirect=" + redirectURL;
                }
                else
                {
                    URL = "https://app.bankid.com/?autostarttoken=" + autoStartToken + "&redirect=null";
                    URLLaunchAppV2 = "bankid:///?autostarttoken=" + autoStartToken + "&redirect=null";
                }
            }
            else if (loginSessionType == 2) //set up URL for freja
            {
                // The token is URL-encoded here because it goes into a query parameter.
                string encodedAutostartToken = HttpUtility.UrlEncode(autoStartToken);
                URL = "frejaeid://bindUserToTransaction?transactionReference=" + encodedAutostartToken;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    URL = URL + "&originAppScheme=" + redirectURL;
                }
                // for android no changes in url for callback.
            }

            //Call bankID app
            try
            {
                var bankIDService = DependencyService.Get<IBankID>();
                if (bankIDService != null)
                {
                    // A false result is turned into an exception whose text matches the catch
                    // filter below, so it shows the not-installed message.
                    if (!bankIDService.bankIDLogin(URL, loginSessionType, URLLaunchAppV2))
                    {
                        throw new Exception("Android.Content.ActivityNotFoundException");
                    }
                }
                else
                {
                    await Launcher.OpenAsync(new Uri(URL));//for ios only
                }
                return true;
            }
            catch (Exception er)
            {
                // The message is chosen by searching the exception's text for
                // ActivityNotFoundException; any other error gets the could-not-start message.
                // Both messages add the hint on reaching another device.
                if (er.ToString().Contains("Android.Content.ActivityNotFoundException"))
                {
                    await ShowMessageAndReturnToLogin(App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " verkar inte vara installerat på denna enheten." +
                                          howToReachOtherDeviceMessage);
                }
                else
                    await ShowMessageAndReturnToLogin("Kunde inte starta " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " på denna enheten." +
                        howToReachOtherDeviceMessage);

                return false;
            }
        }

        /// <summary>
        /// Shows the login error alert on the main page and completes when it is dismissed.
        /// </summary>
        private async Task ShowMessageAndReturnToLogin(string message)
        {
            await Application.Current.MainPage.DisplayAlert("Fel vid inloggning", message, "OK");
        }

        private bool IsOSVersionHighEnough()
        {
            //if nothings happens we return true to not get into a jam try update and remove errors
            if (!App.Current.DeviceOSVersionMajor.HasValue || !App.Current.DeviceOSVersionMinor.HasValue) { return true; }
            // Returns true when the settings have not been loaded yet, since the minimum versions
            // come from them.
            if (App.Current.Settings == null)
            {
                return true;
            }

            // Only the major and minor parts are compared. For example, 14.5 becomes "14.5".
            var osVersion = string.Format("{0}.{1}", App.Current.DeviceOSVersionMajor, App.Current.DeviceOSVersionMinor);

            var minOsVersion = "";
            if (Device.RuntimePlatform == Device.iOS)
            {
                minOsVersion = AppHelper.ValueForKey(App.Current.Settings.SettingList, "MINOSVERSIONIOS", "");
                if (string.IsNullOrWhiteSpace(minOsVersion)) minOsVersion = "12.0";
            }
            else
            {
                minOsVersion = AppHelper.ValueForKey(App.Current.Settings.SettingList, "MINOSVERSIONANDROID", "");
                if (string.IsNullOrWhiteSpace(minOsVersion)) minOsVersion = "8.0"; //If we dont have a result we return min version 8 to avoid eventiual errors for older users.
            }

            // Example: Android 7.1 gives 701, which is below 800 from the 8.0 default, so the
            // result is false.
            return VersionToInt(osVersion) >= VersionToInt(minOsVersion);
        }

        /// <summary>
        /// Each dot-separated part shifts the total two decimal digits left, so "12.4.1" gives
        /// 120401. A non-numeric part makes Int32.Parse throw.
        /// </summary>
        int VersionToInt(string version)
        {
            string[] splittedVersion = version.Split('.');
            int valueToReturn = 0;
            for (int i = 0; i < splittedVersion.Count(); i++)
            {
                valueToReturn *= 100;
                valueToReturn += Int32.Parse(splittedVersion.ElementAt(i));
            }

            return valueToReturn;
        }
        /// <summary>
        /// Unsubscribes itself first, so one return from settings triggers exactly one
        /// refreshNotificationData call.
        /// </summary>
        internal void CameBackFromAppSettings(object sender, EventArgs e)
        {
            App.onResumeEvent -= CameBackFromAppSettings;
            _extendedWebView.EvaluateJavaScriptAsync("refreshNotificationData();");
        }

        /// <summary>
        /// Ignored while logged in or on the error screen. The sequence window is measured from the
        /// first tap: after that tap sets the start, each tap within 3 seconds adds one, and the
        /// 12th tap (count 11) reveals the server picker and resets the sequence.
        /// </summary>
        private void SecretButton_Clicked()
        {
            bool isLoggedIn = App.Current.GrandApiSessionID != null;
            if (isLoggedIn || errorStackLayout.IsVisible)
            {
                return;
            }
            if (!_clickSequenceStarted.HasValue || (DateTime.UtcNow - _clickSequenceStarted.Value).TotalSeconds > 3)
            {
                _clickSequenceStarted = DateTime.UtcNow;
                _numClicks = 0;
            }
            else
            {
                _numClicks++;
                if (_numClicks > 10)
                {
                    serverSelectPicker.IsVisible = true;
                    serverSelectPicker.IsEnabled = true;
                    _numClicks = 0;
                    _clickSequenceStarted = null;
                }
            }
        }

        /// <summary>
        /// Handles both pickers. A null selection is ignored; otherwise the server URLs and name
        /// are stored, the picker is hidden and the web view reloads.
        /// </summary>
        private void ServerSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!(sender is Picker picker))
            {
                return;
            }
            var selectedServer = (Server)picker.SelectedItem;
            if (selectedServer == null)
            {
                return;
            }
            App.Current.WebURL = selectedServer.WebUrl;
            App.Current.ServiceURL = selectedServer.Url;
            SettingsHelper.ServerName = selectedServer.Name;
            picker.IsVisible = false;
            picker.IsEnabled = false;
            ShowWebContent();
            ReloadWebView(App.Current.WebURL);
        }

        /// <summary>
        /// Moves to the error screen, where the user can reload or reach the hidden server picker.
        /// </summary>
        private void CancelLoading_Clicked(object sender, EventArgs e)
        {
            ShowErrorScreen();
        }
    }
}
