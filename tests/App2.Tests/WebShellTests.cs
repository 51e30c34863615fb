// The web shell and its script bridge, agent mode and push notifications;
// then the rules they rest on: the web view's URL matching against the server list and
// App.OpenPageFromUrl's pending link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Backend;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace App2.Tests
{
    /// <summary>
    /// Drives the app end to end through a simulated phone and an in-process backend. Each test
    /// logs in, most through OpenWebShell, then calls bridge methods by name with Phone.Js and
    /// checks the rendered screen text, the links and intents the phone recorded, or the backend's
    /// state. Every read or change of that backend state happens inside lock(state). Tests that set
    /// the phone's position, gallery photo or denied permissions reset them in finally blocks, so
    /// later tests start without them.
    /// </summary>
    public class WebShellTests : AppTest
    {
        /// <summary>
        /// Personal number of the resident that LoginOnThisDevice and the simulated e-ID log in as;
        /// tests look her up in the backend state by it.
        /// </summary>
        private const string Anna = "198001012387";
        /// <summary>
        /// Android permission that one test adds to the phone's denied list before login and
        /// removes again afterwards.
        /// </summary>
        private const string PostNotifications = "android.permission.POST_NOTIFICATIONS";

        /// <summary>
        /// Takes the first backend address and adds a trailing slash, so paths such as aoweb/go
        /// append directly; for the local server the environment's WebUrl is this plus aoweb/.
        /// </summary>
        private string BackendUrl => Backend.Urls.First() + "/";

        /// <summary>Logs in and opens the web shell with a link to the web app, as a user does.</summary>
        private void OpenWebShell()
        {
            LoginOnThisDevice();
            // The link is opened after login, so it goes to the web shell at once instead of being
            // held as pending until login.
            Phone.Open(BackendUrl + "aoweb/go");
        }

        [Fact]
        public void WebShellOpensFromLinkAndBridgeAnswersThePage()
        {
            OpenWebShell();
            // The screen renders the web view as its current URL after "web: ".
            Assert.Contains("web: " + BackendUrl + "aoweb/go", Phone.Screen());

            // GetEnvironments returns the server list as a JSON array; the local entry's WebUrl
            // must be the backend's own aoweb/ path.
            var environments = JArray.Parse(Phone.Js("GetEnvironments", null));
            Assert.Contains(BackendUrl + "aoweb/", environments.Select(m => (string)m["WebUrl"]));
            // UpdateEnvironment picks an entry by Name and reloads the web view at that entry's
            // web URL.
            Phone.Js("UpdateEnvironment", "{\"Name\":\"Test\"}");
            Assert.Contains("web: https://test.service.example/aoweb/", Phone.Screen());
            Phone.Js("UpdateEnvironment", "{\"Name\":\"Finns inte\"}");  // a name not in the list is ignored
            Assert.Contains("web: https://test.service.example/aoweb/", Phone.Screen());
            Phone.Js("UpdateEnvironment", "{\"Name\":\"Lokal\"}");
            Assert.Contains("web: " + BackendUrl + "aoweb/", Phone.Screen());

            // With the default go-back turned off, the back button does not navigate the web view;
            // the app instead runs the page's xamarinAppSaysGoBack if the page defines it.
            Phone.Js("SetUseDefaultGoBack", "false");
            Phone.Back();
            Assert.Contains("page ran: window.xamarinAppSaysGoBack && window.xamarinAppSaysGoBack()", Phone.Screen());

            // LaunchUrl hands the link to the phone, which records it in Opened, rather than
            // loading it in the web view.
            Phone.Js("LaunchUrl", "https://www.example.org/hjalp");
            Assert.Equal("https://www.example.org/hjalp", StandIn.Phone.Opened.Last());

            // Video unlocks rotation to the sensor and Default locks the activity back to
            // portrait.
            Phone.Js("SetStatusBar", "Video");
            Assert.Equal(Android.Content.PM.ScreenOrientation.Sensor, StandIn.Screen.Activity.RequestedOrientation);
            Phone.Js("SetStatusBar", "Default");
            Assert.Equal(Android.Content.PM.ScreenOrientation.Portrait, StandIn.Screen.Activity.RequestedOrientation);
        }

        /// <summary>The web page's own call to the identity service.</summary>
        private static JObject IdentityService(HttpRequestMessage request)
        {
            // Sends the request synchronously with a new client per call and parses the whole
            // response body as one JSON object.
            using (var http = new HttpClient())
            using (var reader = new System.IO.StreamReader(http.Send(request).Content.ReadAsStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        [Fact]
        public void PageLogsOutAndInAgainThroughTheBridge()
        {
            OpenWebShell();
            // A JSON null clears the session, and GetLoginSession then returns the text "null".
            Phone.Js("UpdateLoginSession", "null");
            Assert.Equal("null", Phone.Js("GetLoginSession", null));

            // The page starts an e-ID login at the identity service and has the app launch the e-ID app.
            var settings = Backend.GetState().Data.Settings;
            // Starts the login with gui=false using the keys from the backend's settings; the
            // answer carries the sessionId and autoStartToken used below.
            var started = IdentityService(new HttpRequestMessage(HttpMethod.Post, $"{BackendUrl}grandid/FederatedLogin?authenticateServiceKey={settings.GrandIDAuthenticateServiceKey2}&apiKey={settings.GrandIDAPIKey}")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["gui"] = "false" })
            });
            string sessionID = (string)started["sessionId"];
            // With LoginSessionType 4 the app opens the app.bankid.com link carrying the autostart
            // token, as the next assertion checks.
            Phone.Js("LaunchAuthenticator", JsonConvert.SerializeObject(new { AutoStartToken = (string)started["autoStartToken"], LoginSessionType = 4 }));
            Assert.StartsWith("https://app.bankid.com/?autostarttoken=" + started["autoStartToken"], StandIn.Phone.Opened.Last());
            // The simulated identity service finishes the login as Anna without any user step, so
            // the session can be read at once.
            var session = IdentityService(new HttpRequestMessage(HttpMethod.Get, $"{BackendUrl}grandid/GetSession?sessionId={sessionID}"));
            Assert.Equal(Anna, (string)session["userAttributes"]["personalNumber"]);

            var state = Backend.GetState();
            string profile;
            lock (state)
            {
                // Tokens are cleared first, so the single token asserted at the end can only come
                // from the login the page reports next.
                state.Resident(Anna).PushTokens.Clear();
                profile = JsonConvert.SerializeObject(state.Resident(Anna).Profile);
            }
            // The page reports the new session and both profiles to the app, in the same order a
            // page would after its own login.
            Phone.Js("UpdateLoginSession", JsonConvert.SerializeObject(new { loginSessionId = sessionID, loginSessionType = 4 }));
            Phone.Js("SetLoggedInResidentProfile", profile);
            Phone.Js("SetSubjectResidentProfile", profile);

            // The app must hand back exactly the sessionId it was given.
            Assert.Equal(sessionID, (string)JObject.Parse(Phone.Js("GetLoginSession", null))["loginSessionId"]);
            lock (state)
            {
                Assert.Equal(StandIn.Phone.PushToken, state.Resident(Anna).PushTokens.Values.Single());  // saved again on the page's login
            }
        }

        [Fact]
        public void LaunchAuthenticatorWithoutTheEidAppInstalledTellsTheUser()
        {
            OpenWebShell();
            // With the e-ID app's package gone, the launch cannot open it and the app shows an
            // alert instead.
            StandIn.Phone.Packages.Remove("com.verisec.mobile.frejaeid");
            Phone.Js("LaunchAuthenticator", "{\"AutoStartToken\":\"abc\",\"LoginSessionType\":2}");
            Assert.Contains("alert \"Fel vid inloggning\"", Phone.Screen());
            Assert.Contains("verkar inte vara installerat på denna enheten", Phone.Screen());
        }

        [Fact]
        public void LocationIsGivenAtTheFirstAskAndPictureGoesBackToPage()
        {
            // A set position lets GetLocation answer with coordinates instead of an error.
            StandIn.Phone.Position = (59.33, 18.06);
            // A 4 by 4 PNG under a unique temp name gives the gallery pick a real image file to
            // read.
            StandIn.Phone.GalleryPhoto = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new SkiaSharp.SKBitmap(4, 4))
            using (var file = System.IO.File.Create(StandIn.Phone.GalleryPhoto))
            {
                bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
            }
            try
            {
                OpenWebShell();
                var location = JObject.Parse(Phone.Js("GetLocation", null));
                Assert.False((bool)location["isError"]);
                Assert.Equal(59.33, (double)location["latitude"]);

                // AttachPicture takes the name of the page's callback; after the library choice
                // the app must run pictureAttached exactly once, with a JSON object holding an
                // Image field.
                Phone.Js("AttachPicture", "pictureAttached");
                Phone.Answer("Välj från bibliotek");
                var ran = Phone.Screen().Split('\n').Single(m => m.Contains("page ran: pictureAttached("));
                Assert.Contains("{\"Image\":\"", ran);
            }
            finally
            {
                // Resets the phone's shared fakes even when an assertion failed, so later tests
                // see no position or photo.
                System.IO.File.Delete(StandIn.Phone.GalleryPhoto);
                StandIn.Phone.Position = null;
                StandIn.Phone.GalleryPhoto = null;
            }
        }

        [Fact]
        public void BridgeOpensLetterPdfAndVideoMeetingNatively()
        {
            OpenWebShell();
            // The letter and booking come from the issues the app loaded at login, and the PDF's
            // key from the backend's stored files.
            var issues = App.Current.IssueManager.IssueList;
            var letter = issues.SelectMany(m => m.IssueItemInvitationLetterList).First();
            var booking = issues.First(m => m.IssueItemBookingList.Count > 0);
            var state = Backend.GetState();
            string pdf;
            lock (state)
            {
                pdf = state.Files.First(m => m.Value.ContentType == "application/pdf").Key;
            }
            // The letter opens as a native page; Wait(1) lets the navigation finish before the
            // screen is read.
            Phone.Js("ShowInvitationLetter", $"{{\"IssueID\":{letter.IssueID},\"IssueItemID\":\"{letter.IssueItemID}\"}}");
            Phone.Wait(1);
            Assert.StartsWith("== Kallelse till hälsokontroll ==", Phone.Screen());
            Phone.Back();
            // Coming back from the letter makes the web shell ask the page to reload that issue by
            // its IssueID.
            Assert.Contains($"page ran: reloadIssueFromApp({letter.IssueID})", Phone.Screen());

            Phone.Js("ShowPDF", $"{{\"FileGUID\":\"{pdf}\",\"FileName\":\"Förberedelser.pdf\"}}");
            Phone.Wait(1);
            // The PDF is shown through a temporary-file URL whose query,
            // GetTemporaryFile?fileName=, appears URL-encoded in the screen text.
            Assert.Contains("GetTemporaryFile%3FfileName%3D", Phone.Screen());
            Phone.Back();

            // Uses the first booking item of the first issue that has one.
            Phone.Js("StartVideoMeeting", $"{{\"IssueID\":{booking.IssueID},\"IssueItemID\":\"{booking.IssueItemBookingList[0].IssueItemID}\"}}");
            Phone.Answer("OK");  // the notice before the camera, microphone and phone permissions
            Phone.Wait(2);
            Assert.StartsWith("== VideoMeetingPage ==", Phone.Screen());
        }

        [Fact]
        public void InAppNavigationOnlyToServerListHosts()
        {
            OpenWebShell();
            StandIn.MainLoop.Attach();
            var web = Xamarin.Forms.Platform.Android.Platform.GetRenderer(StandIn.Screen.Elements(StandIn.Screen.CurrentPage).OfType<ExtendedWebView>().Single());
            // The native web view behind the shell; Navigate returns true when the URL stays in
            // the app and false when it is handed to the phone.
            var control = ((WebViewRenderer)web).Control;

            Assert.True(control.Navigate("https://qa.service.example/aoweb/arenden"));  // a listed web host, in the app
            Assert.False(control.Navigate("https://www.example.org/"));  // any other host goes to the phone's browser
            Assert.False(control.Navigate("http://qa.service.example/aoweb/"));  // a listed host on another scheme too
            // Only the accepted navigation changes the control's URL.
            Assert.Equal("https://qa.service.example/aoweb/arenden", control.Url);
            // Both refused URLs went to the phone, in the order they were tried.
            Assert.Equal(new[] { "https://www.example.org/", "http://qa.service.example/aoweb/" }, StandIn.Phone.Opened.TakeLast(2));
        }

        [Fact]
        public void AgentAddsWardSwitchesToItAndBack()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Assert.Contains("Kallelse till hälsokontroll", Phone.Screen());
            Phone.Tap("Profil");
            Phone.Tap("Lägg till barn");
            // 201904151239 has the wrong last digit; 20190415-1238 below is accepted and stored
            // without the hyphen, as 201904151238.
            Phone.Type("pnrEntry", "201904151239");  // wrong check digit
            Phone.Tap("Klar");
            Assert.Contains("Fel format på personnummer", Phone.Screen());
            Phone.Answer("OK");
            Phone.Type("pnrEntry", "20190415-1238");
            Phone.Tap("Klar");
            Phone.Wait(2);
            Phone.Answer("Ja, agera ombud nu");
            // Carriage returns are removed so the two-line label matches on any line ending.
            Assert.Contains("Du utför ärenden för\n  Elias Andersson", Phone.Screen().Replace("\r", ""));
            var state = Backend.GetState();
            lock (state)
            {
                Assert.Contains("201904151238", state.Resident(Anna).Profile.ResidentProfileRelationList.Select(m => m.PersonalNumber));
            }

            // Switching to another relation shows only that person's issues.
            Phone.Tap("Cecilia Andersson");
            Phone.Tap("Ärenden");
            var screen = Phone.Screen();
            Assert.Contains("Läkarbesök", screen);  // Cecilia's one issue, asked for with her number and agent type
            Assert.DoesNotContain("Kallelse till hälsokontroll", screen);
            Phone.Tap("Profil");
            // Tapping the logged-in resident ends acting as agent and shows her own issues again.
            Phone.Tap("Anna Andersson");
            Assert.Contains("Inloggad som", Phone.Screen());
            Phone.Tap("Ärenden");
            Assert.Contains("Kallelse till hälsokontroll", Phone.Screen());
        }

        [Fact]
        public void PushTokenIsSavedAfterLoginAndPushIsShown()
        {
            LoginOnThisDevice();
            var state = Backend.GetState();
            lock (state)
            {
                // Login alone must have saved exactly one token for this phone.
                Assert.Equal(StandIn.Phone.PushToken, state.Resident(Anna).PushTokens.Values.Single());
            }
            // A push with a body is shown to the user as a toast with that text.
            StandIn.Phone.DeliverPush(new Dictionary<string, object> { ["body"] = "Du har fått ett nytt meddelande." });
            Phone.Wait(0);
            Assert.Equal("Du har fått ett nytt meddelande.", StandIn.Phone.Toasts.Last());
        }

        [Fact]
        public void WithoutPermissionNoTokenIsSavedAndPageOpensNotificationSettings()
        {
            // Denied before login, so the login saves no token.
            StandIn.Phone.DeniedPermissions.Add(PostNotifications);
            try
            {
                OpenWebShell();
                var state = Backend.GetState();
                lock (state)
                {
                    Assert.Empty(state.Resident(Anna).PushTokens);
                }
                Phone.Js("OpenAppNotificationSettings", null);
                // The page can send the user to the phone's notification settings for this app.
                Assert.Equal("android.settings.APP_NOTIFICATION_SETTINGS", StandIn.Phone.Intents.Last().Action);
                // The user comes back from the settings; the page is asked to read them again.
                Lifecycle.Leave(StandIn.Screen.Activity);
                Lifecycle.Return(StandIn.Screen.Activity);
                Phone.Wait(0);
                Assert.Contains("page ran: refreshNotificationData();", Phone.Screen());
            }
            finally
            {
                StandIn.Phone.DeniedPermissions.Remove(PostNotifications);
            }
        }

        [Fact]
        public void EarlyLinkOlderThanTenMinutesIsDropped()
        {
            Phone.Open("https://service.example/go/unit/1");
            // Backdates the pending link by 11 minutes, past the ten-minute limit, so after login
            // the app drops it and shows Sök vård instead of the unit page a fresh link opens.
            App.Current.PendingAppLaunchTimestamp = DateTime.Now.AddMinutes(-11);
            LoginOnThisDevice();
            Assert.StartsWith("== Sök vård ==", Phone.Screen());
        }
    }
}
