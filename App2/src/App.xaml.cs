/*
 * The App class is the application root. Its constructor measures the screen, keeps a per-device
 * identifier in preferences, reads the bundled server list to pick the service and web URLs,
 * creates the managers and the session view model, and shows the login page. After login,
 * GetSettingsResponse and GetResidentProfileResponse fill the shared Settings and profiles, and
 * InitLoggedInGUI replaces the main page with a four-tab page. ResidentProfile is the resident
 * currently shown: AgentResidentProfileSet switches it between the logged-in person and a related
 * resident, and AgentStateToggle then reloads the tabs that depend on it. Logout clears this
 * session state, and the extended settings are held as one cached task that every caller awaits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using App2.Managers;
using App2.ViewModels;
using App2.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.Color;

namespace App2
{
    public partial class App : Application
    {
        /// <summary>
        /// Hides Application.Current so callers get this type without a cast.
        /// </summary>
        public static new App Current => (App)Application.Current;

        // The app's own key, sent to the backend with every request.
        public string AuthenticationKey => "App2-Android";

        public double ScreenWidth { get; }
        public double ScreenHeight { get; }
        public double ScreenDensity { get; }
        /// <summary>
        /// Fixed at construction as the passed width minus 80, so a width of 1080 gives 1000.
        /// </summary>
        public double ButtonWidth { get; }
        public double RightArrowSize { get; set; } = 20;
        public double SafeTopPaddingReal { get; set; }
        /// <summary>
        /// A read-only view of SafeTopPaddingReal, which is the value that gets set.
        /// </summary>
        public double SafeTopPadding => SafeTopPaddingReal;
        public double SafeBottomPadding { get; set; }
        public Thickness NextButtonMargin { get; set; }
        public Thickness NextButtonWithinScrollViewMargin { get; set; }
        public Thickness BackButtonMargin { get; set; }
        public Thickness CloseButtonMargin { get; set; }

        public string DeviceIdentifier { get; }
        public string DeviceInfoAsStr { get; }
        public string DeviceDisplayAsStr { get; }
        public int? DeviceOSVersionMajor { get; }
        public int? DeviceOSVersionMinor { get; }
        public int? AndroidApiLevel { get; }
        public bool AllowPushOnThisDevice { get; set; } = true;

        public List<Server> ServerList { get; }
        public string ServiceURL { get; set; }
        public string WebURL { get; set; }

        public GetSettingsResponse Settings { get; set; }
        /// <summary>
        /// Never null: until Settings and its list are loaded, each read returns a new empty list,
        /// so anything added to that list is not kept.
        /// </summary>
        public List<Unit> UnitList => Settings?.UnitList ?? new List<Unit>();
        public string GrandApiSessionID { get; set; }
        public string GrandApiSigningSessionID { get; set; }
        public string ResidentRealLoginPnr { get; set; }
        public GetResidentProfileResponse ResidentProfileLoggedIn { get; set; }
        public GetResidentProfileResponse ResidentProfile { get; set; }
        public AgentType? AgentType { get; set; }
        /// <summary>
        /// Cleared by ConsumeCameFromUnitID once an item has been made at this unit.
        /// </summary>
        public int? CameFromUnitID { get; set; }

        public Location CurrentPosition { get; set; }
        public DateTime? CurrentPositionLastFetched { get; set; }
        public Task<Location> CurrentPositionLastFetchedTask { get; set; }

        public AuthenticationServiceManager AuthenticationServiceManager { get; }
        public IssueManager IssueManager { get; }
        public MessageManager MessageManager { get; }
        public SessionViewModel SessionViewModel { get; }
        public LoginPage LoginPage { get; }

        /// <summary>
        /// The shared in-flight or finished extended-settings request. Null means nothing is
        /// cached; Logout and failed answers reset it.
        /// </summary>
        Task<GetExtendedSettingsResponse> _extendedSettingsTask;

        public App(int width, int height, string appHashKey, float density)
        {
            InitializeComponent();

            ScreenWidth = width;
            ScreenHeight = height;
            ScreenDensity = density;
            ButtonWidth = width - 80;

            // The identifier is made once and stored under the key "DeviceIdentifier", so it stays
            // the same across launches while the preferences are kept.
            DeviceIdentifier = Preferences.Get(nameof(DeviceIdentifier), null);
            if (DeviceIdentifier == null)
            {
                DeviceIdentifier = Guid.NewGuid().ToString();
                Preferences.Set(nameof(DeviceIdentifier), DeviceIdentifier);
            }
            DeviceOSVersionMajor = DeviceInfo.Version.Major;
            DeviceOSVersionMinor = DeviceInfo.Version.Minor;
            DeviceInfoAsStr = Device.RuntimePlatform + " " + DeviceInfo.Version;
            DeviceDisplayAsStr = width + "x" + height + " " + density;
            // AndroidApiLevel stays null on other platforms, and also when no IOsVersion service
            // is registered, because of the ?. operator.
            if (Device.RuntimePlatform == Device.Android)
            {
                AndroidApiLevel = DependencyService.Get<IOsVersion>()?.GetApiLevel();
            }

            // The servers ship with the app in servers.json; the one chosen on this device is kept by
            // name, and the first is used until one is chosen.
            using (var reader = new System.IO.StreamReader(FileSystem.OpenAppPackageFileAsync("servers.json").GetAwaiter().GetResult()))
            {
                // The package file is read synchronously inside the constructor, so the list is
                // complete before a server is picked below.
                ServerList = JsonConvert.DeserializeObject<List<Server>>(reader.ReadToEnd());
            }
            // ServerList.First() throws when servers.json lists no servers, so the file must hold
            // at least one entry.
            var server = ServerList.FirstOrDefault(m => m.Name == SettingsHelper.ServerName) ?? ServerList.First();
            ServiceURL = server.Url;
            WebURL = server.WebUrl;

            AuthenticationServiceManager = new AuthenticationServiceManager();
            IssueManager = new IssueManager();
            MessageManager = new MessageManager();
            SessionViewModel = new SessionViewModel();

            ListenForPush();

            // Kept in a property so that Logout can show this same instance again.
            LoginPage = new LoginPage();
            MainPage = LoginPage;
        }

        protected override void OnResume()
        {
            base.OnResume();
            onResumeEvent(this, EventArgs.Empty);
        }

        public bool IsOnResumeMethodAdded(string methodName)
        {
            // Handlers are matched by method name only, so handlers with the same name on
            // different objects count as one.
            return onResumeEvent.GetInvocationList().Any(m => m.Method.Name == methodName);
        }

        /// <summary>
        /// Every server but the first, the production server, is a test server.
        /// </summary>
        public bool IsTestServer()
        {
            // The comparison is by URL, so a later entry whose Url equals the first entry's Url
            // also counts as production.
            return ServiceURL != ServerList.First().Url;
        }

        public async Task<GetSettingsResponse> GetSettingsResponse()
        {
            var resp = await ServiceClient.Get<GetSettingsResponse>("GetSettings");
            // Settings is replaced only on success, so a failed call leaves the previously loaded
            // settings in place.
            if (ServiceClient.IsOk(resp))
            {
                Settings = resp;
            }
            return resp;
        }

        /// <summary>
        /// Loads the profile of the person who just logged in; it becomes both the logged-in and the
        /// shown resident.
        /// </summary>
        public async Task<GetResidentProfileResponse> GetResidentProfileResponse()
        {
            // ResidentRealLoginPnr must be set before this call, because it is sent as the request
            // body.
            var resp = await ServiceClient.Post<GetResidentProfileResponse, string>("GetResidentProfile", ResidentRealLoginPnr);
            if (ServiceClient.IsOk(resp))
            {
                ResidentProfileLoggedIn = resp;
                // Passing null makes ResidentProfile the same object as ResidentProfileLoggedIn
                // and clears AgentType.
                AgentResidentProfileSet(null);
            }
            return resp;
        }

        /// <summary>
        /// Starts loading the shown resident's offer groups, offers and given offers; pages get them
        /// from GetExtendedSettingsResponse when they next ask.
        /// </summary>
        public void LoadExtendedSettings()
        {
            // The task is stored without awaiting it, so the request runs while the caller
            // continues. It uses the PersonalNumber of ResidentProfile at the moment of the call,
            // or null when there is no profile.
            _extendedSettingsTask = ServiceClient.Post<GetExtendedSettingsResponse, string>("GetExtendedSettings", ResidentProfile?.PersonalNumber);
        }

        public async Task<GetExtendedSettingsResponse> GetExtendedSettingsResponse(bool useCache)
        {
            // Passing useCache as false forces a new request, and the new task replaces the old
            // one for all later callers.
            if (!useCache || _extendedSettingsTask == null)
            {
                LoadExtendedSettings();
            }
            // The task is copied to a local so that the check below clears the field only if it
            // still holds this failed task. A newer request started during the await is not
            // discarded.
            var task = _extendedSettingsTask;
            var resp = await task;
            // A failed answer is not kept, so the next call asks again.
            if (!ServiceClient.IsOk(resp) && _extendedSettingsTask == task)
            {
                _extendedSettingsTask = null;
            }
            return resp;
        }

        /// <summary>
        /// The units of the resident's bookings, forms and drop-in visits, latest first.
        /// </summary>
        public List<int> GetFavouriteUnits((Response response, List<Issue> issueList) resp, int? max = null)
        {
            var visits = new List<(int? unitID, DateTime time)>();
            foreach (var issue in resp.issueList ?? new List<Issue>())
            {
                // Booking items without a Booking are skipped; form and drop-in items use their
                // saved time.
                visits.AddRange((issue.IssueItemBookingList ?? new List<IssueItemBooking>()).Where(m => m.Booking != null).Select(m => (m.Booking.UnitID, m.Booking.StartTime)));
                visits.AddRange((issue.IssueItemFormList ?? new List<IssueItemForm>()).Select(m => (m.UnitID, m.SavedTimestamp)));
                visits.AddRange((issue.IssueItemDropInList ?? new List<IssueItemDropIn>()).Select(m => (m.UnitID, m.SavedTimestamp)));
            }
            // Entries without a unit are dropped, and each unit keeps its latest visit. For
            // example, unit 5 at 10:00, unit 3 at 9:00 and unit 5 at 8:00 give 5 and 3.
            var unitIDs = visits.Where(m => m.unitID != null).OrderByDescending(m => m.time).Select(m => m.unitID.Value).Distinct();
            // Take runs after Distinct, so max counts distinct units. With the example above and
            // max 1, the result is [5].
            return (max == null ? unitIDs : unitIDs.Take(max.Value)).ToList();
        }

        /// <summary>
        /// Once an item is made at the unit the user came from, that unit no longer preselects.
        /// </summary>
        public void ConsumeCameFromUnitID(int? unitID)
        {
            // For example, if CameFromUnitID is 7, passing 7 clears it, while passing 4 leaves 7
            // in place.
            if (CameFromUnitID == unitID)
            {
                CameFromUnitID = null;
            }
        }

        /// <summary>
        /// The logged-in tab bar: home (offers), units, issues and, last, the profile.
        /// </summary>
        public static async Task InitLoggedInGUI()
        {
            // Loading starts before the tabs are built, so the requests run while the UI appears.
            Current.IssueManager.LoadIssues();
            Current.LoadExtendedSettings();

            // The order of the children matters: GoToUnitsPage selects index 1 and GoToProfilePage
            // selects the last child.
            var tabs = new CustomTabbedPage
            {
                Children =
                {
                    new HomePage(),
                    new UnitsPage(),
                    new IssuesPage { Title = "Ärenden" },
                    // In a navigation page, as adding a child is pushed from it and pops back.
                    new NavigationPage(new ProfilePage()) { Title = "Profil" },
                }
            };
            Current.MainPage = tabs;
            // The status bar colour follows the agent state of the session.
            Current.StatusBarModeSet(Current.SessionViewModel.AgentStateIsActive ? StatusBarMode.Agent : StatusBarMode.HomeowGrey);

            await UpdateNotificationsAfterLogin();

            // A link received before login is stored by OpenPageFromUrl. It is cleared before it
            // is handled, so it is handled only once.
            if (Current.PendingAppLaunchUrl != null)
            {
                var url = Current.PendingAppLaunchUrl;
                Current.PendingAppLaunchUrl = null;
                await Current.HandleAppLaunchEvent(url, Current.PendingAppLaunchTimestamp);
            }
        }

        /// <summary>
        /// Ends the session. The native app returns to its login page (with the reconnect button when
        /// asked); the web shell stays, as its page shows its own login.
        /// </summary>
        public static void Logout(bool displayReopenAppMessage)
        {
            // ResidentProfileLoggedIn is cleared before AgentResidentProfileSet(null) runs, so
            // ResidentProfile also becomes null rather than keeping the old person.
            var app = Current;
            app.GrandApiSessionID = null;
            app.ResidentRealLoginPnr = null;
            app.ResidentProfileLoggedIn = null;
            app.AgentResidentProfileSet(null);
            // Dropping the cached task stops the next resident from getting the previous
            // resident's extended settings.
            app._extendedSettingsTask = null;
            app.IssueManager.ResetResident();

            // The session state above is cleared even when this early return is taken.
            if (app.MainPage is NavigationPage navPage && navPage.RootPage is AOWebPage)
            {
                return;
            }

            app.LoginPage.IsLogedIn = false;
            app.LoginPage.loginDialog.IsVisible = false;
            if (app.MainPage != app.LoginPage)
            {
                app.MainPage = app.LoginPage;
            }
            // The returned task is not awaited, so Logout returns before the toggle finishes.
            var t = app.LoginPage.ToggleLogin(displayReopenAppMessage);
        }

        public async Task AgentStateToggle(int fromInternalTabId, bool switchingToChild)
        {
            IssueManager.LoadIssues();
            LoadExtendedSettings();
            // The cast throws unless the main page is a TabbedPage, so this may only be called
            // once InitLoggedInGUI has shown the tabs.
            TabbedPage tabs = (TabbedPage)Current.MainPage;
            var childCount = tabs.Children.Count();
            var hasSetBar = false;
            // The reloads are awaited one at a time, in tab order.
            for (int i = 0; i < childCount; i++)
            {
                var child = tabs.Children[i];
                if (child == tabs.CurrentPage)
                {
                    Current.StatusBarModeSet(SessionViewModel.AgentStateIsActive ? StatusBarMode.Agent : StatusBarMode.HomeowGrey);
                    hasSetBar = true;  //needs this because it doesn't reload the resident on the currently active tab
                    if (switchingToChild)
                    {
                        continue;  //since the switch to child will happen in AgentResidentProfileSet
                    }
                }

                if (child is IResidentDependent dependent)
                {
                    await dependent.ReloadResident(fromInternalTabId);
                }
            }

            // If no child matched the current page, the bar is set once after the loop.
            if (!hasSetBar)
            {
                Current.StatusBarModeSet(SessionViewModel.AgentStateIsActive ? StatusBarMode.Agent : StatusBarMode.HomeowGrey);
            }
        }

        public void AgentResidentProfileSet(GetResidentProfileResponse relatedResidentProfile, AgentType? agentType = null)
        {
            // With null, any agentType passed in is ignored and the view returns to the logged-in
            // person.
            if (relatedResidentProfile == null)
            {
                ResidentProfile = ResidentProfileLoggedIn;
                AgentType = null;
            }
            else
            {
                ResidentProfile = relatedResidentProfile;
                AgentType = agentType;
            }

            // Listeners are told of the change only after both ResidentProfile and AgentType are
            // set.
            SessionViewModel.BroadcastChanges();
        }

        public void GoToProfilePage()
        {
            TabbedPage tabs = (TabbedPage)Current.MainPage;
            // Relies on the profile tab being the last child, as InitLoggedInGUI builds it.
            tabs.CurrentPage = tabs.Children.Last();
        }
        public void GoToUnitsPage()
        {
            TabbedPage tabs = (TabbedPage)Current.MainPage;
            tabs.CurrentPage = tabs.Children.ElementAt(1);
        }

        public void StatusBarModeSet(StatusBarMode mode )
        {
            // Nothing happens when no status bar manager is registered.
            var mgr = DependencyService.Get<IStatusBarStyleManager>(DependencyFetchTarget.GlobalInstance);
            if (mgr != null)
            {
                // Each call reads the resources "NotAgent", "Agent" and "VideoMeetingColor", so
                // each one must exist and hold a Color.
                string notAgent = AppHelper.XamarinColorToHex((Color)Application.Current.Resources["NotAgent"], true);
                string agent = AppHelper.XamarinColorToHex((Color)Application.Current.Resources["Agent"], true);
                string videoMeeting = AppHelper.XamarinColorToHex((Color)Application.Current.Resources["VideoMeetingColor"], true);
                mgr.SetMode(mode, notAgent, agent, videoMeeting);
            }
        }

        public bool OpenUrlInAOWeb(string url)
        {
            // Returns true only when the main page is a navigation page rooted at an AOWebPage.
            // Otherwise the caller gets false and must open the URL another way.
            Page webPage = Application.Current.MainPage;
            if (webPage is NavigationPage navPage)
            {
                if (navPage.RootPage is AOWebPage a)
                {
                    a.GoToUrl(url);
                    return true;
                }
            }
            return false;
        }

        public void OpenPageFromUrl(string url)
        {
            if (Current == null)
            {
                return;
            }
            //have to handle it later if already loading the Resident Page
            if (Current.ResidentProfileLoggedIn != null)
            {
                HandleAppLaunchEvent(url, DateTime.Now);
            }
            else
            {
                PendingAppLaunchUrl = url;
                PendingAppLaunchTimestamp = DateTime.Now;
            }
        }

        private string GetHsaid(NameValueCollection paramCollection)
        {
            // Returns null when there is no collection or no "hsaid" key.
            if (paramCollection == null)
            {
                return null;
            }
            string key = "hsaid";
            string hsaidValue = null;
            if (paramCollection.AllKeys.Contains(key))
            {
                // If the key has several values, the NameValueCollection indexer returns them
                // joined with commas.
                hsaidValue = paramCollection[key];
            }

            return hsaidValue;
        }

        private string GetStringAfterLastSlash(string stringToSearch)
        {
            // LastIndexOf returns -1 when there is no slash, so the whole string is returned. For
            // example, "a/b/c" gives "c", and a trailing slash gives an empty string.
            return stringToSearch.Substring(stringToSearch.LastIndexOf("/", StringComparison.Ordinal) + 1);
        }
    }
}
