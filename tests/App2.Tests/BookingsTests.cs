// Bookings, payment, receipts, drop-in queues and video meetings: one test per job from the
// start, then the rules they rest on (a slot taken meanwhile, the video time window, the fee and
// check-in states of the booking page, the drop-in queue timer).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using App2.Views;
using Backend;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace App2.Tests
{
    /// <summary>
    /// Each test starts from AppTest's fresh backend and phone, drives the app only through visible
    /// texts, taps and answers, and checks the effect by reading or changing the backend's State
    /// object while holding its lock.
    /// </summary>
    public class BookingsTests : AppTest
    {
        /// <summary>
        /// GetState is called on every use, and each read or write of the returned object below is
        /// made under lock on it.
        /// </summary>
        private global::Backend.State State => Backend.GetState();

        /// <summary>Anna's booking in the issue with this header (the Läkarbesök one is in two days; Cecilia's in seven).</summary>
        private IssueItemBooking Booking(string header)
        {
            lock (State)
            {
                // Every issue with this header is searched, and all their bookings are flattened
                // into one list. The cut at five days from today leaves out a later seeded
                // booking, for example the one seven days away. First throws if nothing matches.
                return State.Issues.Where(m => m.Header == header).SelectMany(m => m.IssueItemBookingList).First(m => m.Booking.StartTime < DateTime.Today.AddDays(5));
            }
        }

        /// <summary>
        /// Returns the earliest unbooked product-1 slot of the unit, or null if there is none. In
        /// that case BookUntilConfirm fails at slot.TimeSlot.
        /// </summary>
        private Slot FirstFreeSlot(int unitID)
        {
            lock (State)
            {
                // Slots starting within the next minute are skipped, so the chosen time still lies
                // ahead when the phone lists it.
                return State.Slots.Where(m => m.BookedBy == null && m.TimeSlot.UnitID == unitID && m.TimeSlot.ProductID == 1 && m.TimeSlot.StartTime > DateTime.Now.AddMinutes(1))
                    .OrderBy(m => m.TimeSlot.StartTime).FirstOrDefault();
            }
        }

        /// <summary>
        /// Assumes the phone shows the home tabs after login. The issue is found by its header and
        /// the step by its visible name.
        /// </summary>
        private void OpenBooking(string issue, string step)
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap(issue);
            Phone.Tap(step);
        }

        /// <summary>The booking offer from the home tab, at Vårdcentralen Norr, to the confirm page.</summary>
        private Slot BookUntilConfirm()
        {
            LoginOnThisDevice();
            // The slot is read before the taps, so its HH:mm label can be tapped on the time list
            // and the same slot object returned to the caller.
            var slot = FirstFreeSlot(2);
            Phone.Tap("Boka besök");
            Phone.Tap("Boka tid");
            Phone.Tap("Välj");
            Phone.Tap("Vårdcentralen Norr");
            // The time is tapped by its HH:mm text. If several resources offer that time, the tap
            // lands on whichever element the touchscreen finds first.
            Phone.Tap(slot.TimeSlot.StartTime.ToString("HH:mm"));
            Phone.Type("description", "Ont i halsen sedan en vecka");
            Phone.Tap("Nästa");
            // The caller may still change the slot in State before tapping Boka, as the slot-taken
            // test does.
            Assert.StartsWith("== Bekräfta bokning ==", Phone.Screen());
            return slot;
        }

        /// <summary>The hosted checkout on the payment page: it loads, then (the user done) goes to the complete URL.</summary>
        private void CheckoutCompletes(IssueItemBooking booking)
        {
            // The bridge call stands for the hosted checkout reporting that it has loaded. After
            // it, the payment order for this booking's item is read from State.
            Phone.Js("oneventnotification", "{\"sourceEvent\":\"OnCheckoutLoaded\"}");
            string orderID;
            lock (State)
            {
                // Last takes the newest order for the item, in case the booking has been paid for
                // more than once.
                orderID = State.PaymentOrders.Last(m => m.IssueItemID == booking.IssueItemID).OrderID;
            }
            // The test thread is attached to the phone's main loop, as OnPhone does, before it
            // reads Forms views and their renderers.
            StandIn.MainLoop.Attach();
            // Searches every page on the screen, passing true to Elements, for the single WebView
            // and takes its native control from the Android renderer. Single fails if there are
            // none or several.
            var checkout = StandIn.Screen.Pages.SelectMany(p => StandIn.Screen.Elements(p, true)).OfType<Xamarin.Forms.WebView>()
                .Select(m => ((WebViewRenderer)Platform.GetRenderer(m)).Control).Single();
            // Loading the complete URL stands for the user finishing the checkout. The app then
            // learns the order's status from the backend.
            checkout.Navigate(Backend.Urls.First() + "/checkout/" + orderID + "/complete");
            Phone.Wait(1);
        }

        private VideoSession VideoSession(IssueItemBooking booking)
        {
            lock (State)
            {
                // The issue that holds this booking owns the video session. The session dictionary
                // is keyed by the issue's OpenTokenSessionID and throws if no session exists.
                var issue = State.Issues.First(m => m.IssueItemBookingList.Contains(booking));
                return State.VideoSessions[issue.OpenTokenSessionID];
            }
        }

        private void StartVideo()
        {
            Phone.Tap("Starta videomöte");
            // The answered notice comes before the phone's own permission prompts, and the wait
            // lets the meeting page connect.
            Phone.Answer("OK");  // the camera and microphone notice before the phone asks
            Phone.Wait(1);
        }

        [Fact]
        public void BookATimeTakesTheSlotAndShowsTheBookingInTheIssue()
        {
            var slot = BookUntilConfirm();
            Phone.Tap("Boka");
            Phone.Wait(2);
            Phone.Tap("Ärenden");
            // A new issue titled "Boka besök" appears in the list once the booking is saved.
            Assert.Contains("Boka besök", Phone.Screen());
            Phone.Tap("Boka besök");
            Assert.Contains(slot.TimeSlot.StartTime.ToString("HH:mm"), Phone.Screen());
            lock (State)
            {
                // Single fails unless exactly one booked slot of unit 2 has the chosen start. Its
                // BookedBy must be an item of the new issue.
                var booked = State.Slots.Single(m => m.TimeSlot.UnitID == 2 && m.TimeSlot.StartTime == slot.TimeSlot.StartTime && m.BookedBy != null);
                Assert.Contains(State.Issues.Single(m => m.Header == "Boka besök").IssueItemBookingList, m => m.IssueItemID == booked.BookedBy);
            }
        }

        [Fact]
        public void ViewABookingShowsTimeUnitStatusAndItsButtons()
        {
            OpenBooking("Återbesök", "Sjuksköterskebesök");
            var screen = Phone.Screen();
            Assert.StartsWith("== Bokning ==", screen);
            Assert.Contains(Booking("Återbesök").Booking.StartTime.ToString("yyyy-MM-dd HH:mm"), screen);
            // The nurse visit is free, so its row offers check-in without a fee. The bracketed
            // texts are buttons in the screen dump.
            foreach (var text in new[] { "Vårdcentralen Norr", "Bokad", "Ingen avgift. Checka in", "[Visa vårdenhet]", "[Chatt]", "[Ändra tid]", "[Avboka]" })
            {
                Assert.Contains(text, screen);
            }
        }

        /// <summary>The nurse's free visit moves to the doctor's first free time (listed first), whose visit type and fee it takes.</summary>
        [Fact]
        public void RescheduleMovesTheBookingToAnotherSlot()
        {
            var booking = Booking("Återbesök");
            Slot old, slot;
            lock (State)
            {
                old = State.Slots.Single(m => m.BookedBy == booking.IssueItemID);
                // The target is the earliest free slot of resource R21 that starts more than a
                // minute ahead.
                slot = State.Slots.Where(m => m.BookedBy == null && m.TimeSlot.SourceResourceID == "R21" && m.TimeSlot.StartTime > DateTime.Now.AddMinutes(1)).OrderBy(m => m.TimeSlot.StartTime).First();
            }
            OpenBooking("Återbesök", "Sjuksköterskebesök");
            Phone.Tap("Ändra tid");
            // One forward tap per day from today to the slot's date. For example, a slot two days
            // ahead takes two taps.
            for (var day = DateTime.Today; day < slot.TimeSlot.StartTime.Date; day = day.AddDays(1))
            {
                Phone.Tap("btnForward");
            }
            Phone.Tap(slot.TimeSlot.StartTime.ToString("HH:mm"));
            Assert.Contains("Vill du ändra till denna mötestid?", Phone.Screen());
            Phone.Answer("Ändra");
            Phone.Wait(3);
            Assert.Contains("Återbesök", Phone.Screen());
            lock (State)
            {
                // The booking object held since the start is the one in State, so the moved start
                // time shows on it directly.
                Assert.Equal(slot.TimeSlot.StartTime, booking.Booking.StartTime);
                // The old slot is freed and exactly one slot, at the new time, holds the item.
                Assert.Null(old.BookedBy);
                Assert.Single(State.Slots, m => m.BookedBy == booking.IssueItemID && m.TimeSlot.StartTime == slot.TimeSlot.StartTime);
            }
            Phone.Tap("Återbesök");
            Phone.Tap("Sjuksköterskebesök");  // the step keeps its name
            var screen = Phone.Screen();
            // The step keeps its name, but the visit type and the 200 SEK fee now come from the
            // new slot.
            Assert.Contains("Läkarbesök", screen);
            Assert.Contains("Avgift 200 SEK. Betala och checka in", screen);
        }

        [Fact]
        public void CancelWithAReasonFreesTheSlotAndRefusedCharactersAreNamed()
        {
            var booking = Booking("Återbesök");
            OpenBooking("Återbesök", "Sjuksköterskebesök");
            Phone.Tap("Avboka");
            // The "<" makes the app refuse the reason with an alert that names the character. The
            // assertion after it checks that nothing was cancelled.
            Phone.Type("reasonEditor", "Kan inte <komma>");
            Phone.Tap("cancelbookingbutton");
            Assert.Contains("alert \"Felaktiga tecken\": Specialtecken som \"<\" stödjs inte.", Phone.Screen());
            Phone.Answer("OK");
            Assert.False(booking.IsCancelled);

            // The second, plain reason is accepted. The slot is freed and the reason is stored
            // under the booking's item ID.
            Phone.Type("reasonEditor", "Kan inte komma");
            Phone.Tap("cancelbookingbutton");
            Phone.Wait(3);
            var screen = Phone.Screen();
            Assert.StartsWith("== Återbesök ==", screen);
            Assert.Contains("Avbokad", screen);
            lock (State)
            {
                Assert.True(booking.IsCancelled);
                Assert.DoesNotContain(State.Slots, m => m.BookedBy == booking.IssueItemID);
                Assert.Equal("Kan inte komma", State.CancelReasons[booking.IssueItemID]);
            }
        }

        [Fact]
        public void PayTheFeeStaysUnpaidAtTheCheckoutAndAFreeVisitChecksIn()
        {
            var visit = Booking("Läkarbesök");
            OpenBooking("Läkarbesök", "Boka läkarbesök");
            // Tapping the fee row opens the payment page with the hosted checkout.
            Phone.Tap("Avgift 250 SEK. Betala och checka in");
            Assert.StartsWith("== Betala med kort eller Swish ==", Phone.Screen());
            CheckoutCompletes(visit);
            // The backend was never told the order was paid, so the app reports a failed payment
            // and the fee row stays.
            Assert.Contains("alert \"Betalningen misslyckades\"", Phone.Screen());
            Phone.Answer("OK");
            Assert.Contains("Avgift 250 SEK. Betala och checka in", Phone.Screen());
            lock (State)
            {
                // Single also checks that exactly one payment order was created.
                Assert.Equal(1, State.PaymentOrders.Single().Payment.PaymentStatus);  // pending: the checkout answers unpaid
                Assert.False(visit.Booking.IsCheckedIntoSourceSystem);
            }

            var free = Booking("Återbesök");
            // Two steps back go from the booking page to the issue page and then to the issue
            // list.
            Phone.Back();
            Phone.Back();
            Phone.Tap("Återbesök");
            Phone.Tap("Sjuksköterskebesök");
            Phone.Tap("Ingen avgift. Checka in");
            Assert.Contains("Incheckad. Visa kvittens", Phone.Screen());
            // A free visit is checked in at once, without a payment order.
            Assert.True(free.Booking.IsCheckedIntoSourceSystem);
        }

        [Fact]
        public void ReceiptOfAPaidVisitIsShownAndShared()
        {
            var visit = Booking("Läkarbesök");
            OpenBooking("Läkarbesök", "Boka läkarbesök");
            Phone.Tap("Avgift 250 SEK. Betala och checka in");
            // The order is marked paid in the backend before the checkout completes, so the app
            // finds it paid and checks in. The item ID is parsed because MarkPaymentPaid takes an
            // int.
            State.MarkPaymentPaid(int.Parse(visit.IssueItemID));
            CheckoutCompletes(visit);
            Phone.Wait(2);
            Phone.Tap("Incheckad. Visa kvittens");
            var screen = Phone.Screen();
            Assert.Contains("Kvittens", screen);
            Assert.Contains("250,00 kr", screen);
            Assert.Contains("Anna Andersson", screen);

            Phone.Tap("Dela");
            // The share records the title and the file path. Last is the file just shared.
            var (title, file) = StandIn.Phone.Shared.Last();
            Assert.Equal("Dela dokument", title);
            // Latin1 maps each byte to one character, so the PDF's ASCII markers and amount can be
            // searched as text.
            var pdf = Encoding.Latin1.GetString(File.ReadAllBytes(file));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Belopp 250,00 kr", pdf);
        }

        [Fact]
        public void VideoMeetingOpensWithinItsWindow()
        {
            var booking = Booking("Videobesök");
            OpenBooking("Videobesök", "Boka videobesök");
            StartVideo();
            var screen = Phone.Screen();
            Assert.StartsWith("== VideoMeetingPage ==", screen);
            Assert.Contains("Sjuksköterska Sara Ek", screen);
            lock (State)
            {
                // The resident is found among the session's participants by personal number and
                // must be both connected and publishing.
                var anna = VideoSession(booking).Participants.Single(m => m.PersonalNumber == "198001012387");
                Assert.True(anna.Connected && anna.Publishing);
                Assert.True(booking.Booking.IsCheckedIntoSourceSystem);  // a free video visit is checked in on joining
            }

            // Leaving ends the meeting together with its page.
            Phone.Tap("Lämna");
        }

        [Fact]
        public void DropInQueueIsJoinedAndLeft()
        {
            LoginOnThisDevice();
            Phone.Tap("Snabb hjälp");
            Phone.Tap("Drop-in video");
            Phone.Tap("Välj");
            Assert.Contains("Vårdcentralen Norr", Phone.Screen());
            Phone.Tap("Vårdcentralen Centrum");
            // Two are queued before the resident joins, so the resident takes place 3.
            Assert.Contains("Antal i kön: 2", Phone.Screen());
            Phone.Tap("Ställ dig i kön");
            Assert.Contains("Din plats i kön: 3", Phone.Screen());
            // Index 2 is the third place, which holds the resident's new drop-in item ID.
            var queue = State.Data.DropInQueues.First(m => m.UnitID == 1);
            string id;
            lock (State)
            {
                id = queue.Queue[2];
                Assert.NotNull(id);
            }

            Phone.Tap("Lämna kön");
            Phone.Answer("Ja, lämna kön");
            lock (State)
            {
                Assert.DoesNotContain(id, queue.Queue);
                // Leaving removes the ID from the queue and sets the item's DropInStatus to
                // CancelledByResident.
                Assert.Contains(State.Issues.SelectMany(m => m.IssueItemDropInList), m => m.IssueItemID == id && m.DropInStatus == "CancelledByResident");
            }
        }

        [Fact]
        public void VideoMeetingControlsReachTheVideoService()
        {
            var booking = Booking("Videobesök");
            OpenBooking("Videobesök", "Boka videobesök");
            StartVideo();
            var session = VideoSession(booking);
            // A staff member is added to the session in the backend. The wait lets the phone's
            // meeting page pick them up.
            State.AddVideoStaff(session.IssueID, "Dr Lisa Lind");
            Phone.Wait(1.5);
            Assert.Contains("Dr Lisa Lind", Phone.Screen());

            Phone.Tap("Stäng av mikrofon");
            Phone.Tap("Stäng av videokamera");
            Phone.Tap("Växla kamera");
            Phone.Tap("Öppna popup-meny med olika val");
            Phone.Tap("Räck upp handen");
            Phone.Wait(1);
            // After muting, the microphone button offers to turn the microphone on again.
            Assert.Contains("<Slå på mikrofon>", Phone.Screen());
            lock (State)
            {
                var anna = session.Participants.Single(m => m.PersonalNumber == "198001012387");
                Assert.False(anna.HasAudio);
                Assert.False(anna.HasVideo);
                // Each control reaches the backend session: audio and video off, the back camera,
                // and a raisedHand signal with data "true" from the resident's connection.
                Assert.Equal("back", anna.Camera);
                Assert.Contains(session.Signals, m => m.From == anna.ConnectionID && m.Type == "raisedHand" && m.Data == "true");
            }

            Phone.Tap("Öppna popup-meny med olika val");
            // In the double layout, tapping the staff member pins them, which the "Ta bort" option
            // shows.
            Phone.Tap("Dubbel");
            Phone.Tap("Dr Lisa Lind");
            Assert.Contains("Ta bort", Phone.Screen());  // pinned

            Phone.Tap("Visa chat");
            Phone.Type("Skriv meddelande", "Jag har stängt av mikrofonen.");
            Phone.Tap("Skicka meddelande");
            Assert.Contains("Jag har stängt av mikrofonen.", Phone.Screen());
            lock (State)
            {
                // Chat sent from the meeting is stored in the chat log of the booking's item.
                Assert.Equal("Jag har stängt av mikrofonen.", State.ChatLogOf(booking.IssueItemID).Messages.Last().MessageText);
            }
            Phone.Tap("Stäng");

            Phone.Tap("Lämna");
            // Leaving shows the help prompt and disconnects the resident in the session.
            Assert.Contains("Problem att ansluta?", Phone.Screen());
            lock (State)
            {
                Assert.False(session.Participants.Single(m => m.PersonalNumber == "198001012387").Connected);
            }
        }

        /// <summary>Back at the time list, the taken time is gone (another resource's at the same time may stay).</summary>
        [Fact]
        public void ASlotTakenMeanwhileIsRefusedAndNothingIsBooked()
        {
            var slot = BookUntilConfirm();
            int others;
            lock (State)
            {
                // The slot is taken in State between the confirm page and the Boka tap, so the
                // app's booking request meets a slot that is already booked.
                slot.BookedBy = "someone else";
                // Counts the other free product-1 slots of unit 2 at the same time, which belong
                // to other resources and should stay listed.
                others = State.Slots.Count(m => m.BookedBy == null && m.TimeSlot.UnitID == 2 && m.TimeSlot.ProductID == 1 && m.TimeSlot.StartTime == slot.TimeSlot.StartTime);
            }
            Phone.Tap("Boka");
            Assert.Contains("Tiden hann tyvärr bokas av någon annan. Välj en annan tid.", Phone.Screen());
            Phone.Answer("OK");
            var screen = Phone.Screen();
            Assert.StartsWith("== Välj tidpunkt ==", screen);
            // Splitting on the bracketed button label gives one more piece than there are buttons.
            // For example, two other resources at 10:00 give three pieces, so the count is 2.
            Assert.Equal(others, screen.Split("[" + slot.TimeSlot.StartTime.ToString("HH:mm") + "]").Length - 1);
            lock (State)
            {
                // No "Boka besök" issue is created when the booking is refused.
                Assert.DoesNotContain(State.Issues, m => m.Header == "Boka besök");
            }
        }

        /// <summary>Open from VirtualMeetingAvailableWithinMinutesBeforeAndAfter (15) before the start to as long after the end.</summary>
        [Fact]
        public void VideoMeetingWindowOpensAndClosesFifteenMinutesAroundTheMeeting()
        {
            LoginOnThisDevice();
            // The seeded virtual booking comes from the app's own issue list after login.
            var seeded = App.Current.IssueManager.IssueList.SelectMany(m => m.IssueItemBookingList).First(m => m.Booking.IsVirtual);
            string Window(int startInMinutes, bool cancelled = false)
            {
                // Each case starts from State.Copy of the seeded booking, starts it the given
                // number of minutes from now, gives it a 15-minute length, and reads the title
                // unless the meeting can start.
                var booking = global::Backend.State.Copy(seeded);
                booking.Booking.StartTime = DateTime.Now.AddMinutes(startInMinutes);
                booking.Booking.EndTime = booking.Booking.StartTime.AddMinutes(15);
                booking.IsCancelled = cancelled;
                var (isPossible, title, _) = new BookingViewModel(booking, null).IsVirtualMeetingPossibleToStart;
                return isPossible ? "open" : title;
            }
            // At 16 minutes ahead the meeting is one minute before its window opens, and at 14 it
            // is inside. At -29 it ended 14 minutes ago, so it is still open. At -31 it ended 16
            // minutes ago, so it is closed. A cancelled booking is refused even inside the window.
            Assert.Equal("Mötet har inte börjat", Window(16));
            Assert.Equal("open", Window(14));
            Assert.Equal("open", Window(-15 - 14));
            Assert.Equal("Mötet är slut", Window(-15 - 16));
            Assert.Equal("Mötet är avbokat", Window(5, cancelled: true));
        }

        [Fact]
        public void PaymentRowFollowsTheFeeTheSettingAndTheUnit()
        {
            OpenBooking("Videobesök", "Boka videobesök");
            // Tapping the free video visit's row creates no payment order.
            Phone.Tap("Ingen avgift");  // a free video visit: nothing to pay, no check-in from the row
            Assert.Contains("Ingen avgift", Phone.Screen());
            Assert.Empty(State.PaymentOrders);

            // With this setting the app's settings object changes while it runs, so the booking
            // page is reopened to show the on-site text.
            App.Current.Settings.OnlyAllowCheckInWithoutPayment = true;
            Phone.Back();
            Phone.Back();
            Phone.Tap("Läkarbesök");
            Phone.Tap("Boka läkarbesök");
            Assert.Contains("Betalning och incheckning görs på plats.", Phone.Screen());

            // Turning off payment and check-in for unit 1, the unit this test expects the doctor's
            // visit to belong to, removes the payment row entirely.
            App.Current.Settings.UnitList.First(m => m.UnitID == 1).PaymentAndCheckInIsPossible = false;
            Phone.Back();
            Phone.Tap("Boka läkarbesök");
            Assert.DoesNotContain("Betalning", Phone.Screen());
        }

        /// <summary>Every unit's times loaded anew merge into that unit's one segment.</summary>
        [Fact]
        public void TimesLoadedAnewForEveryUnitKeepOneSegmentAUnit()
        {
            LoginOnThisDevice();
            var manager = new App2.Managers.BookingManager { BookingInfo = new App2.Managers.BookingInfo { ProductID = 1 } };
            // The date is passed in the int form made by JSONHelper.DateToInt.
            int today = JSONHelper.DateToInt(DateTime.Today);
            // The first load fills the unit cache. After ReloadUnitCache a second load must still
            // give exactly one segment each for units 1 and 2, so a repeated unit ID fails the
            // assertion.
            OnPhone(() => manager.GetTimeSlotsResponse(null, today));
            manager.ReloadUnitCache();
            var units = OnPhone(() => manager.GetTimeSlotsResponse(null, today)).TimeSlotUnitSegmentResponseList.Select(m => m.UnitID);
            Assert.Equal(new[] { 1, 2 }, units.OrderBy(m => m));
        }

        /// <summary>Each minute the page asks for its place in the queue, but only when what it knows is over two minutes old.</summary>
        [Fact]
        public void DropInQueueTimerPollsOnlyStaleQueueDataAndTheMeetingStarts()
        {
            LoginOnThisDevice();
            Phone.Tap("Snabb hjälp");
            Phone.Tap("Drop-in video");
            Phone.Tap("Välj");
            Phone.Tap("Vårdcentralen Centrum");
            Phone.Tap("Ställ dig i kön");
            var page = (DropInPage)StandIn.Screen.CurrentPage;
            string id;
            lock (State)
            {
                // The last ID in unit 1's queue is the resident's item just joined.
                id = State.Data.DropInQueues.First(m => m.UnitID == 1).Queue.Last();
            }
            var entry = App.Current.IssueManager.GetIssueItemDropInViewModel(id);
            // Backdating the entry's timestamp by three minutes makes it older than two minutes.
            // The private timer handler is then called by reflection with null sender and
            // arguments. GetMethod returns null if the handler's name changes.
            void Tick(bool stale)
            {
                if (stale)
                {
                    entry.DropInQueueUpdateTimestamp = DateTime.Now.AddMinutes(-3);
                }
                typeof(DropInPage).GetMethod("QueueUpdateCheckTimerEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, null });
                Phone.Wait(1);
            }

            // The queue moves, but the page's data is fresh, so the tick asks nothing and place 3
            // stays. With stale data the next tick asks and shows place 2.
            State.AdvanceDropInQueue(1);
            Tick(stale: false);
            Assert.Contains("Din plats i kön: 3", Phone.Screen());
            Tick(stale: true);
            Assert.Contains("Din plats i kön: 2", Phone.Screen());

            // Two more advances bring the resident to the front, and the page shows the staff
            // member who will take the meeting.
            State.AdvanceDropInQueue(1);
            State.AdvanceDropInQueue(1);
            Tick(stale: true);
            Assert.Contains("Sjuksköterska Eva Holm", Phone.Screen());
            Phone.Tap("Starta video");
            Phone.Answer("OK");
            Phone.Wait(2);
            var screen = Phone.Screen();
            Assert.StartsWith("== VideoMeetingPage ==", screen);
            Assert.Contains("Sjuksköterska Eva Holm", screen);
            Phone.Tap("Lämna");  // the meeting ends with its page, as the test does
        }
    }
}
