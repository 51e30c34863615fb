// Offers, units and issues: one test per job through the app as MainActivity starts it, then
// the rules they rest on (PathwayHelper's routing, IssueManager's cache, PositionHelper).
using System;
using System.Collections.Generic;
using System.Linq;
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using App2.Managers;
using App2.Views;
using Backend;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace App2.Tests
{
    public class IssuesTests : AppTest
    {
        /// <summary>
        /// Used as both Login and Subject of the Call that
        /// IssuePageShowsPathwayOpensStepAndListsCancelledBooking passes to CancelBooking and
        /// MakeBooking, so those backend changes count as this resident's own.
        /// </summary>
        private const string Anna = "198001012387";

        /// <summary>The elements the user sees now, in order.</summary>
        private static List<Element> OnScreen()
        {
            MainLoop.Attach();
            // Flattens every page's elements in page order, so callers can filter by element type
            // and binding context rather than by the rendered screen text.
            return Screen.Pages.SelectMany(p => Screen.Elements(p)).ToList();
        }

        /// <summary>
        /// Reads the issue straight from backend state, not from the app. Single fails the test if
        /// no issue or more than one issue has this header.
        /// </summary>
        private Issue IssueOf(string header)
        {
            var state = Backend.GetState();
            // The tests lock the same state object wherever they read or change it.
            lock (state)
            {
                return state.Issues.Single(m => m.Header == header);
            }
        }

        [Fact]
        public void HomeTabRowsOpenGroupUnitsTabAndGuide()
        {
            LoginOnThisDevice();
            Phone.Tap("Boka besök");
            var screen = Phone.Screen();
            Assert.Contains("Läkarbesök", screen);
            Assert.Contains("Besök på vårdcentralen", screen);
            // Tillbaka returns from the offer group page to the home tab before the Vårdenheter
            // row is tapped.
            Phone.Tap("Tillbaka");
            Phone.Tap("Vårdenheter");
            Assert.StartsWith("== Enheter ==", Phone.Screen());
            // Sök vård is the first tab (see LoginTests.TabBar); going back to it makes the
            // Vårdguiden row reachable again.
            Phone.Tap("Sök vård");
            Phone.Tap("Vårdguiden");
            Assert.StartsWith("== Vårdguiden ==", Phone.Screen());
        }

        [Fact]
        public void OfferGuideLeadsToOfferAndFindsNothingForUnknownText()
        {
            LoginOnThisDevice();
            Phone.Tap("Vårdguiden");
            // A search for "tandläkare" hides the "Jag är sjuk" row; typing an empty string then
            // restores the full guide so that row can be tapped.
            Phone.Type("Sök", "tandläkare");
            Assert.DoesNotContain("Jag är sjuk", Phone.Screen());
            Phone.Type("Sök", "");
            Phone.Tap("Jag är sjuk");
            Phone.Tap("Jag vill träffa en läkare");
            var screen = Phone.Screen();
            // Anna already has an active issue of this offer.
            Assert.StartsWith("== Läkarbesök ==", screen);
            Assert.Contains("Du har redan ett pågående ärende för detta erbjudande. Vad vill du göra?", screen);
            Assert.Contains("Nytt ärende", screen);
        }

        [Fact]
        public void OfferPathwayStartsWithInformationThenAsksForProduct()
        {
            LoginOnThisDevice();
            Phone.Tap("Boka besök");
            Phone.Tap("Besök på vårdcentralen");
            Phone.Tap("Välj");
            Assert.Contains("page: Besöket tar 30 minuter. Avboka senast dagen innan.", Phone.Screen());
            // Nästa confirms the information page and leads to the page shown between pathway
            // steps.
            Phone.Tap("Nästa");
            Assert.StartsWith("== IssueBetweenStepsPage ==", Phone.Screen());
            var issue = IssueOf("Besök på vårdcentralen");
            // Step 81 now has StepStatus 3, the same value
            // InformationStepIsReadOnOpeningAndShownReadAfterwards expects once an information
            // step is read. The issue also holds exactly one information item.
            Assert.Equal(3, issue.Pathway.PathwayStepList.Single(m => m.BehaviourNodeID == 81).StepStatus);
            Assert.Single(issue.IssueItemInformationList);

            // A second Nästa moves on to the product step, which offers "Besök på plats".
            Phone.Tap("Nästa");
            var screen = Phone.Screen();
            Assert.StartsWith("== Välj besökstyp ==", screen);
            Assert.Contains("Besök på plats", screen);
            Phone.Tap("Besök på plats");
            Assert.StartsWith("== Välj vårdenhet ==", Phone.Screen());

            // The offer may not be started twice while its issue is active.
            Phone.Back();
            // The two Back presses and Stäng leave the pathway. The issue created above stays
            // active in the backend, so starting the offer again must be refused.
            Phone.Back();
            Phone.Tap("Stäng");
            Phone.Tap("Boka besök");
            Phone.Tap("Besök på vårdcentralen");
            Assert.Contains("kan därför inte skapa fler", Phone.Screen());
        }

        [Fact]
        public void UnitsTabSearchesAndMarksFavouriteAndListedUnits()
        {
            LoginOnThisDevice();
            Phone.Tap("Enheter");
            var marked = OnScreen().OfType<Label>().Where(m => m.Text == "\uF1DA" || m.Text == "\uF005")
                .Select(m => (m.Text == "\uF005" ? "listad " : "favorit ") + ((UnitWithFavourite)m.BindingContext).Unit.UnitName).ToList();
            // Order follows the screen. Centrum carries both marks, Norr only the favourite one,
            // and Labbet Syd has no mark.
            Assert.Equal(new[] { "favorit Vårdcentralen Centrum", "listad Vårdcentralen Centrum", "favorit Vårdcentralen Norr" }, marked);

            // The upper-case "NORR" still finds "Vårdcentralen Norr", so the unit search ignores
            // case.
            Phone.Type("searchinput", "NORR");
            var screen = Phone.Screen();
            Assert.Contains("Vårdcentralen Norr", screen);
            Assert.DoesNotContain("Vårdcentralen Centrum", screen);
            // "tandvård" matches no unit, so neither the health centres nor Labbet Syd remain
            // listed.
            Phone.Type("searchinput", "tandvård");
            screen = Phone.Screen();
            Assert.DoesNotContain("Vårdcentralen", screen);
            Assert.DoesNotContain("Labbet Syd", screen);
        }

        [Fact]
        public void UnitPageCallsShowsMapAndWeb()
        {
            LoginOnThisDevice();
            Phone.Tap("Enheter");
            Phone.Tap("Vårdcentralen Centrum");
            var screen = Phone.Screen();
            Assert.Contains("Du är listad på denna enhet", screen);
            Assert.Contains("Besök på vårdcentralen", screen);
            Phone.Tap("010-123 45 67");
            Phone.Tap("Hemsida");
            Phone.Tap("Storgatan 1, 111 20 Staden");
            // Opened records each URI in tap order. For the phone number the spaces are dropped
            // but the dash is kept. The address goes into a geo query, with spaces encoded as "+"
            // and the comma as "%2C".
            Assert.Equal(new[] { "tel:010-1234567", "https://centrum.vard.example/", "geo:0,0?q=Storgatan+1%2C+111+20+Staden" }, StandIn.Phone.Opened.TakeLast(3));

            Phone.Tap("Besök på vårdcentralen");
            Assert.Contains("Om besöket", Phone.Screen());
        }

        [Fact]
        public void UnitsExplorePageListsUnitsAndShowsThemOnMap()
        {
            LoginOnThisDevice();
            Phone.Tap("Enheter");
            Phone.Tap("Visa på karta");
            // Calls the map page's JavaScript GetUnitList. The returned JSON text must hold the
            // pair naming Labbet Syd.
            Assert.Contains("\"_3\":\"Labbet Syd\"", Phone.Js("GetUnitList", null));
            // openunit with "2" must lead to Vårdcentralen Norr's page.
            Phone.Js("openunit", "2");
            Assert.StartsWith("== Vårdcentralen Norr ==", Phone.Screen());

            Phone.Back();
            Phone.Tap("Karta");
            // Collects the trimmed "pin: " lines in screen order, so the assertion checks both the
            // pin texts and their order.
            var pins = Phone.Screen().Split('\n').Where(l => l.Trim().StartsWith("pin: ")).Select(l => l.Trim());
            Assert.Equal(new[] { "pin: Vårdcentralen Centrum — Storgatan 1", "pin: Vårdcentralen Norr — Norra vägen 10", "pin: Labbet Syd — Södra gatan 5", "pin: Förlossningen Centrallasarettet — Lasarettsvägen 1" }, pins);
            Phone.Tap("Labbet Syd");
            Assert.StartsWith("== Labbet Syd ==", Phone.Screen());
        }

        [Fact]
        public void IssuesTabShowsCurrentAndEarlierAndNoIssuesAfterRefresh()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            var screen = Phone.Screen();
            // IndexOf gives -1 for a missing header, which makes the range checks below fail
            // rather than pass by accident.
            int current = screen.IndexOf("AKTUELLA ÄRENDEN"), earlier = screen.IndexOf("TIDIGARE ÄRENDEN");
            Assert.InRange(screen.IndexOf("Kontrollbesök"), current, earlier);
            Assert.True(screen.IndexOf("Kallelse till hälsokontroll") > earlier);

            var state = Backend.GetState();
            lock (state)
            {
                // Changes the issues at the server only. The app shows the change after the pull
                // to refresh below.
                state.Issues.RemoveAll(m => m.Header != "Kontrollbesök");
            }
            Phone.Pull();
            screen = Phone.Screen();
            Assert.Contains("Kontrollbesök", screen);
            Assert.DoesNotContain("Kallelse till hälsokontroll", screen);

            lock (state)
            {
                // With no issues left, the tab shows an empty-state text and a "Sök vård nu"
                // button that leads to the Sök vård page.
                state.Issues.Clear();
            }
            Phone.Pull();
            Assert.Contains("Du har inte några ärenden ännu", Phone.Screen());
            Phone.Tap("Sök vård nu");
            Assert.StartsWith("== Sök vård ==", Phone.Screen());
        }

        [Fact]
        public void IssuePageShowsPathwayOpensStepAndListsCancelledBooking()
        {
            var state = Backend.GetState();
            var anna = new Call { Login = Anna, Subject = Anna };
            IssueItemBooking cancelled;
            TimeSlot booked;
            lock (state)
            {
                var issue = state.Issues.Single(m => m.Header == "Kontrollbesök");
                // Kontrollbesök must hold exactly one booking. It is cancelled in the backend, and
                // a new one is made on the same issue.
                cancelled = issue.IssueItemBookingList.Single();
                state.CancelBooking(anna, new CancelBookingRequest { BookingID = cancelled.Booking.BookingID });
                // Takes the first unbooked slot at the same unit on a day after today, so the new
                // booking is an upcoming one.
                booked = state.Slots.First(m => m.BookedBy == null && m.TimeSlot.UnitID == cancelled.Booking.UnitID && m.TimeSlot.StartTime.Date > DateTime.Today).TimeSlot;
                state.MakeBooking(anna, new MakeBookingRequest { IssueID = issue.IssueID, UnitID = booked.UnitID, SourceID = booked.SourceID });
            }
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Kontrollbesök");
            // Only the text after the HISTORIK heading is checked. The cancelled booking's time
            // must appear there, and the new upcoming booking's time must not.
            var history = Phone.Screen().Split("HISTORIK")[1];
            Assert.Contains(AppHelper.FormatDateTimeBooking(cancelled.Booking.StartTime), history);
            Assert.DoesNotContain(AppHelper.FormatDateTimeBooking(booked.StartTime), history);
            // Opening the cancelled entry shows who cancelled it: "Avbokad av dig".
            Phone.Tap("Avbokad");
            Assert.Contains("Avbokad av dig", Phone.Screen());
            Phone.Back();

            Phone.Tap("Tillbaka");
            Phone.Tap("Kallelse till hälsokontroll");
            Assert.Contains("Frågor om kallelsen", Phone.Screen());
            Phone.Tap("Läs");
            Assert.StartsWith("== Kallelse till hälsokontroll ==", Phone.Screen());
            // Beyond the title, the page type itself is checked.
            Assert.IsType<InvitationLetterPage>(Screen.CurrentPage);
        }

        [Fact]
        public void FinishedIssueIsListedAsFinishedAndOneWithComingBookingIsNot()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Kontrollbesök");
            Phone.Tap("Avsluta ärende");
            // Kontrollbesök has a coming booking, so finishing it is refused with this alert. OK
            // dismisses it.
            Assert.Contains("alert \"Kan ej avsluta ärende\": Du har en framtida mötesbokning", Phone.Screen());
            Phone.Answer("OK");
            Phone.Tap("Tillbaka");

            Phone.Tap("Kallelse till hälsokontroll");
            Phone.Tap("Avsluta ärende");
            Phone.Answer("Ja, avsluta");
            // Gives the finish request time to complete and the list time to redraw before the
            // screen is read.
            Phone.Wait(3);
            // Carriage returns are removed so the header and its "Avslutat av dig" line can be
            // matched across a plain "\n".
            Assert.Contains("Kallelse till hälsokontroll\n  Avslutat av dig", Phone.Screen().Replace("\r", ""));
            var issue = IssueOf("Kallelse till hälsokontroll");
            Assert.False(issue.IsActive);
            Assert.NotNull(issue.StoppedByResidentDateTime);
            // Refusing to finish Kontrollbesök left it active, while the letter issue is stopped
            // with a stop time recorded.
            Assert.True(IssueOf("Kontrollbesök").IsActive);
        }

        [Fact]
        public void InformationStepIsReadOnOpeningAndShownReadAfterwards()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Läkarbesök");
            Phone.Tap("Innan du bokar");
            Assert.Contains("page: Ta med legitimation och kom tio minuter före besöket.", Phone.Screen());
            var state = Backend.GetState();
            lock (state)
            {
                // Searches the steps of every issue. Single requires exactly one step with node 11
                // that is tied to an issue item.
                var step = state.Issues.SelectMany(m => m.Pathway.PathwayStepList).Single(m => m.BehaviourNodeID == 11 && m.IssueItemID != null);
                Assert.Equal(3, step.StepStatus);
            }
            Phone.Back();
            Phone.Tap("Tillbaka");
            // The issue page now lists the step as read: "Läst".
            Assert.Contains("Innan du bokar: Läst", Phone.Screen());

            // A step already read opens as read, with nothing more to confirm.
            Phone.Tap("Läkarbesök");
            Phone.Tap("Innan du bokar");
            var screen = Phone.Screen();
            Assert.Contains("Läst Idag", screen);
            // No "[Nästa]" button is shown, so the user has nothing left to confirm.
            Assert.DoesNotContain("[Nästa]", screen);
        }

        [Fact]
        public void LinksOpenAtOnceWhenLoggedIn()
        {
            LoginOnThisDevice();
            // With a user logged in, the link opens its page at once instead of waiting for a
            // login.
            Phone.Open("https://service.example/go/offer/8");
            Assert.StartsWith("== Erbjudande ==", Phone.Screen());
            Assert.Contains("Besök på vårdcentralen", Phone.Screen());
            Phone.Tap("Tillbaka");
            // The issue link is built from the backend's IssueID for Kontrollbesök.
            Phone.Open("https://service.example/go/issue/" + IssueOf("Kontrollbesök").IssueID);
            Assert.StartsWith("== Kontrollbesök ==", Phone.Screen());
        }

        [Fact]
        public void PathwayStepOpensPageByStatusAndProductType()
        {
            LoginOnThisDevice();
            var issue = App.Current.IssueManager.IssueList.Single(m => m.Header == "Kallelse till hälsokontroll");
            // Opens the step on a fresh NavigationPage whose root is a blank ContentPage, then
            // returns the page left on top. Assert.IsType matches the exact type, so a plain
            // ContentPage result means no page of a more specific type was opened.
            Page Opened(PathwayStep step)
            {
                var nav = new NavigationPage(new ContentPage());
                OnPhone(async () => { await nav.Navigation.OpenPathwayStep(step, issue.Pathway, issue, "Rubrik", null, null, null, null); return 0; });
                return nav.CurrentPage;
            }
            var product = new PathwayProduct { ProductID = 1, ProductType = 1, ProductName = "Läkarbesök", UnitIDList = new List<int>() };
            var other = new PathwayProduct { ProductID = 2, ProductType = 1, ProductName = "Videobesök", UnitIDList = new List<int>() };

            // With status 1, node type 5 opens an InformationPage, and node type 1 with two
            // products opens a ProductSelectionPage.
            Assert.IsType<InformationPage>(Opened(new PathwayStep { StepStatus = 1, BehaviourNodeType = 5, Header = "Info", PathwayProductList = new List<PathwayProduct> { product } }));
            Assert.IsType<ProductSelectionPage>(Opened(new PathwayStep { StepStatus = 1, BehaviourNodeType = 1, Header = "Välj", PathwayProductList = new List<PathwayProduct> { product, other } }));
            // Product type 7 opens no more specific page.
            Assert.IsType<ContentPage>(Opened(new PathwayStep { StepStatus = 1, BehaviourNodeType = 1, PathwayProductList = new List<PathwayProduct> { new PathwayProduct { ProductType = 7 } } }));
            // The step tied to the issue's first invitation letter opens an InvitationLetterPage.
            // The same IssueItemID with StepStatus 4 and no products opens nothing more specific.
            var letterStep = issue.Pathway.PathwayStepList.First(m => m.IssueItemID == issue.IssueItemInvitationLetterList[0].IssueItemID);
            Assert.IsType<InvitationLetterPage>(Opened(letterStep));
            Assert.IsType<ContentPage>(Opened(new PathwayStep { StepStatus = 4, IssueItemID = letterStep.IssueItemID, PathwayProductList = new List<PathwayProduct>() }));

            // A unit is chosen for the user only where nothing else could be meant.
            Assert.Equal(7, PathwayHelper.GetPreSelectedUnitID(7, new PathwayProduct { UseUnitIDList = true, UnitIDList = new List<int> { 4, 7 } }));
            Assert.Equal(4, PathwayHelper.GetPreSelectedUnitID(null, new PathwayProduct { UseUnitIDList = true, UnitIDList = new List<int> { 4 } }));
            Assert.Null(PathwayHelper.GetPreSelectedUnitID(7, new PathwayProduct { UseUnitIDList = true, UnitIDList = new List<int> { 4 } }));
            // Without a unit list the result depends on ProductID: product 1 gets none, product 5
            // gets unit 3.
            Assert.Null(PathwayHelper.GetPreSelectedUnitID(null, new PathwayProduct { ProductID = 1, ProductType = 1 }));
            Assert.Equal(3, PathwayHelper.GetPreSelectedUnitID(null, new PathwayProduct { ProductID = 5, ProductType = 1 }));
        }

        [Fact]
        public void IssueListIsCachedUntilAskedAnewOrExpired()
        {
            LoginOnThisDevice();
            var manager = App.Current.IssueManager;
            int count = manager.IssueList.Count;
            var state = Backend.GetState();
            lock (state)
            {
                state.Issues.RemoveAt(0);
            }
            // With true the cached list is returned, still holding the removed issue. With false
            // the list is fetched again and has one fewer.
            Assert.Equal(count, OnPhone(() => manager.GetIssueListResponse(true)).issueList.Count);
            Assert.Equal(count - 1, OnPhone(() => manager.GetIssueListResponse(false)).issueList.Count);

            var version = manager.IssuesVersion;
            // A page holding the current version needs no update. One holding a version a second
            // older does.
            Assert.False(manager.NeedUpdateMyIssues(version));
            Assert.True(manager.NeedUpdateMyIssues(version.Value.AddSeconds(-1)));
            // Past its half hour the list is old whatever version the page holds, and is loaded again.
            typeof(IssueManager).GetProperty(nameof(IssueManager.IssuesVersion)).SetValue(manager, DateTime.Now.AddSeconds(-1));
            lock (state)
            {
                state.Issues.RemoveAt(0);
            }
            Assert.True(manager.NeedUpdateMyIssues(manager.IssuesVersion));
            // Although true asks for the cache, the list is expired, so it is fetched again and
            // sees both removals. The version is renewed to more than 29 minutes ahead.
            Assert.Equal(count - 2, OnPhone(() => manager.GetIssueListResponse(true)).issueList.Count);
            Assert.True(manager.IssuesVersion > DateTime.Now.AddMinutes(29));
        }

        [Fact]
        public void DistanceIsFromThePhonesPositionInMetresOrKilometres()
        {
            // The comma decimal and the spaces around the longitude still parse, since the
            // distance to centrum is computed below.
            var centrum = new Unit { Latitude = "59,3326", Longitude = " 18.0649 " };
            var lasarettet = new Unit { Latitude = "59.3400", Longitude = "18.0800" };
            // An empty or non-numeric coordinate gives no position.
            Assert.Null(new Unit { Latitude = "59.33", Longitude = "" }.Position());
            Assert.Null(new Unit { Latitude = "norr", Longitude = "18.06" }.Position());
            Assert.Equal("", OnPhone(() => centrum.Distance()));  // no fix

            StandIn.Phone.Position = (59.3400, 18.0600);
            try
            {
                // Clearing CurrentPositionLastFetched makes the next Distance call read the
                // phone's position afresh.
                App.Current.CurrentPositionLastFetched = null;
                // Phone at 59.3400, 18.0600 and centrum at 59.3326, 18.0649 are 0.0074° of
                // latitude (about 823 m) and 0.0049° of longitude (about 278 m) apart, roughly 868
                // m in all, shown in metres. Lasarettet is 0.02° of longitude away, about 1134 m,
                // shown as 1.1 km with the culture's decimal sign.
                Assert.Equal("868m", OnPhone(() => centrum.Distance()));
                Assert.Matches(@"^1[.,]1km$", OnPhone(() => lasarettet.Distance()));
                // The position is kept a minute.
                StandIn.Phone.Position = (59.3326, 18.0649);
                // The phone now stands on centrum, yet the earlier position is still used.
                Assert.Equal("868m", OnPhone(() => centrum.Distance()));

                StandIn.Phone.GrantedPermissions.Clear();
                App.Current.CurrentPositionLastFetched = null;
                // Without location permission, a fresh lookup gives an empty text, as with no
                // position at all.
                Assert.Equal("", OnPhone(() => centrum.Distance()));
            }
            finally
            {
                // Resets the phone to having no position, so other tests do not inherit this one.
                StandIn.Phone.Position = null;
            }
        }
    }
}
