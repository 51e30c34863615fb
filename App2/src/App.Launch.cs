/*
 * Turns an incoming link into a page, and sets up push notifications after login. GetAppLaunchData
 * splits the link into an action and one id, and HandleAppLaunchEvent fetches the issue, offer or
 * unit for it and pushes that page modally over MainPage; web-app links go to the web shell
 * instead. A link that arrives before login is kept in PendingAppLaunchUrl and
 * PendingAppLaunchTimestamp by OpenPageFromUrl, and InitLoggedInGUI replays it, so the ten-minute
 * expiry counts from arrival. After login the device's push token is saved with the backend, and
 * pushes that arrive while the app runs are shown as toasts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

using _WELVOTRO.MobileCommon;

using App2.Interface;

using MvvmHelpers;

using Plugin.FirebasePushNotification;

using Xamarin.Forms;



namespace App2

{



    public class UnitWithFavourite 

    {

        /// <summary>
        /// Both flags start false; an item counts as favourite or listed only once set.
        /// </summary>
        public bool IsFavourite { get; set; } = false;

        public bool IsListed { get; set; } = false;

        public Unit Unit { get; set; }

    }

    public class TimeTypeMap

    {

        public string Name { get; set; }

        public string Icon { get; set; }

    }

    public class AppLaunchData
    {
        public AppLaunchData()
        {
        }
        /// <summary>
        /// None means the link was not recognised, and HandleAppLaunchEvent then opens nothing.
        /// </summary>
        public _WELVOTRO.MobileCommon.eAppLaunchAction appLaunchAction { get; set; }
        public string[] IDs { get; set; }
        public string url { get; set; }
    }



    public partial class App : Application

    {

        /// <summary>
        /// Initialised with an empty delegate so raising it never throws on null, even when no
        /// subscriber has attached.
        /// </summary>
        public static event EventHandler onResumeEvent = delegate { };

        /// <summary>
        /// InitLoggedInGUI clears this before handling it, so a kept link is replayed only once.
        /// </summary>
        public string PendingAppLaunchUrl { get; set; }

        public DateTime PendingAppLaunchTimestamp { get; set; }

        /// <summary>
        /// Opens what a link names: a web-app link in the web shell, an issue, an offer, a given
        /// offer or a unit as a modal page. A link kept while logging in is dropped after ten
        /// minutes.
        /// </summary>
        public async Task HandleAppLaunchEvent(string url, DateTime timestamp)
        {
            // Compared with local time: a link kept at 12:00 is still handled at 12:09, but at
            // 12:11 it is dropped.
            if (timestamp.AddMinutes(10) < DateTime.Now)
            {
                return;
            }

            var data = GetAppLaunchData(url);
            // IDs stays null when the URL did not parse; the action is then None and no case
            // matches.
            var id = data.IDs?.FirstOrDefault();
            Page page = null;

            switch (data.appLaunchAction)
            {
                case eAppLaunchAction.OpenAOWeb:
                    // If no web shell is showing, a new one replaces MainPage outright, and the
                    // return skips the modal push below.
                    if (!OpenUrlInAOWeb(url))
                    {
                        MainPage = new NavigationPage(new Views.AOWebPage(false, url));
                    }
                    return;
                case eAppLaunchAction.OpenIssue:
                    if (!int.TryParse(id, out int issueID)) return;
                    var issueResponse = await IssueManager.GetIssueResponse(issueID);
                    // A logged-out answer and a general error are each handled by ServiceClient,
                    // so both cases just stop here.
                    if (await ServiceClient.IsLoggedOut(issueResponse)) return;
                    if (!ServiceClient.IsOk(issueResponse))
                    {
                        await ServiceClient.HandleGeneralError(issueResponse.Result);
                        return;
                    }
                    page = new Views.IssuePage(issueResponse.Issue);
                    break;
                case eAppLaunchAction.OpenOffer:
                case eAppLaunchAction.OpenGivenOffer:
                    // True reuses the extended-settings request started at login instead of asking
                    // the backend again.
                    var extendedSettings = await GetExtendedSettingsResponse(true);
                    if (!ServiceClient.IsOk(extendedSettings)) return;
                    // For a given offer the id is a GivenOfferID, which is mapped to its
                    // OfferCollectionID; for an offer the id already is that. An unknown given
                    // offer leaves the collection id null, so no offer matches and nothing opens.
                    var givenOffer = data.appLaunchAction == eAppLaunchAction.OpenGivenOffer ? extendedSettings.GivenOfferList?.FirstOrDefault(m => m.GivenOfferID.ToString() == id) : null;
                    var offerCollectionID = data.appLaunchAction == eAppLaunchAction.OpenOffer ? id : givenOffer?.OfferCollectionID.ToString();
                    var offer = extendedSettings.OfferList?.FirstOrDefault(m => m.OfferCollectionID.ToString() == offerCollectionID);
                    if (offer != null)
                    {
                        page = Views.OfferPage.CreateOfferPage(offer, givenOffer: givenOffer);
                    }
                    break;
                case eAppLaunchAction.OpenUnit:
                    // A unit may be named either by its identifier from the hsaid query or by its
                    // numeric id.
                    var unit = UnitList.FirstOrDefault(m => m.UnitIdentifier == id || m.UnitID.ToString() == id);
                    if (unit != null)
                    {
                        page = new Views.UnitPage(unit, true, true);
                    }
                    break;
            }

            if (page != null)
            {
                await MainPage.Navigation.PushModalAsync(new NavigationPage(page));
            }
        }

        /// <summary>
        /// Reads https://{host}/go/{issue|offer|givenoffer|unit}/{id} and /go/unit?hsaid={unit
        /// identifier}; any path with /aoweb/ belongs to the web app.
        /// </summary>
        private AppLaunchData GetAppLaunchData(string url)
        {
            var data = new AppLaunchData { url = url, appLaunchAction = eAppLaunchAction.None };
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return data;
            }

            // Trimming makes "/go/issue/12/" read like "/go/issue/12", which splits into "", "go",
            // "issue", "12": the kind is the second-to-last segment "issue" and the id is "12".
            // With "/go/unit?hsaid=X" the kind is the last segment "unit" and the id is X.
            var path = uri.AbsolutePath.TrimEnd('/');
            var segments = path.Split('/');
            var hsaid = GetHsaid(HttpUtility.ParseQueryString(uri.Query));
            // An index outside the segments gives null, so a short path becomes None rather than
            // throwing.
            var kind = segments.ElementAtOrDefault(segments.Length - (hsaid == null ? 2 : 1));

            data.IDs = new[] { hsaid ?? GetStringAfterLastSlash(path) };
            // The aoweb test comes first, so a path with that segment is always a web-app link,
            // whatever its kind.
            data.appLaunchAction =
                segments.Contains("aoweb") ? eAppLaunchAction.OpenAOWeb :
                kind == "issue" ? eAppLaunchAction.OpenIssue :
                kind == "offer" ? eAppLaunchAction.OpenOffer :
                kind == "givenoffer" ? eAppLaunchAction.OpenGivenOffer :
                kind == "unit" ? eAppLaunchAction.OpenUnit :
                eAppLaunchAction.None;
            return data;
        }

        /// <summary>
        /// After login the app asks for permission to notify and saves this device's push token
        /// with the backend for the logged-in person.
        /// </summary>
        public static async Task UpdateNotificationsAfterLogin()
        {
            if (!Current.AllowPushOnThisDevice || !await AppHelper.AskForNotificationPermission())
            {
                return;
            }

            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            var token = CrossFirebasePushNotification.Current.Token;
            // The token can still be empty right after registering, and then nothing is saved.
            if (string.IsNullOrWhiteSpace(token) || Current.ResidentProfileLoggedIn == null)
            {
                return;
            }

            var request = new SavePushNotificationTokenRequest
            {
                PersonalNumber = Current.ResidentProfileLoggedIn.PersonalNumber,
                PushNotificationToken = token,
                DeviceIdentifier = Current.DeviceIdentifier
            };
            var resp = await ServiceClient.Post<SavePushNotificationTokenResponse, SavePushNotificationTokenRequest>("SavePushNotificationToken", request);
            // Only the logged-out case of the answer is acted on.
            await ServiceClient.IsLoggedOut(resp);
        }

        /// <summary>
        /// A push that arrives while the app runs is shown as a toast.
        /// </summary>
        private void ListenForPush()
        {
            // Each call adds another handler, so it must run only once; App's constructor is where
            // it is called.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (sender, e) =>
            {
                // The toast is marshalled to the main thread, and it is skipped when no IToast is
                // registered.
                Device.BeginInvokeOnMainThread(() => DependencyService.Get<IToast>()?.LongAlertFromPushData(e.Data));
            };
        }
    }

}
