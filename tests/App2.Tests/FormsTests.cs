// Forms, lab orders and consents: one test per job from the start, then the rules they
// rest on (the answer checks and skip rules of a form, the personal number check, the lab result
// categories, the test kit number check).
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;
using Backend;
using StandIn;
using Xunit;

namespace App2.Tests
{
    public class FormsTests : AppTest
    {
        /// <summary>Offer group, offer, and the new issue the offer starts (Anna has one of it already).</summary>
        private void StartOffer(string group, string offer)
        {
            LoginOnThisDevice();
            Phone.Tap(group);
            Phone.Tap(offer);
            // Whether the offer asks for a new issue depends on what the backend already holds for
            // it, so the tap is made only when the screen shows the text.
            if (Phone.Screen().Contains("Nytt ärende"))
            {
                Phone.Tap("Nytt ärende");
            }
            Phone.Tap("Välj");
        }

        /// <summary>A photo in the phone's gallery, which the picture question takes.</summary>
        private static void PutPhotoInGallery()
        {
            // A new file name on each call keeps the photos of separate tests apart in the shared
            // temp folder.
            var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            // A blank 32 by 32 bitmap, encoded as PNG at quality 100, is enough for the picture
            // question; nothing below looks at what the picture shows.
            using (var bitmap = new SkiaSharp.SKBitmap(32, 32))
            using (var data = SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
            {
                File.WriteAllBytes(photo, data.ToArray());
            }
            // The gallery photo must be set before a step answers "Välj från bibliotek", which
            // takes this file.
            StandIn.Phone.GalleryPhoto = photo;
        }

        [Fact]
        public void F1AnswerFormWithEveryKindOfQuestionAndChooseReceivingUnit()
        {
            // The photo goes in first, so it is ready when the form reaches its picture question.
            PutPhotoInGallery();
            StartOffer("Boka besök", "Läkarbesök");
            Phone.Tap("Nästa");  // the information step
            Phone.Tap("Nästa");  // on to the form
            Assert.Contains("1 av 6", Phone.Screen());
            Phone.Type("editorEnhancedAndroid", "Ont i halsen");
            Phone.Tap("Nästa");
            Phone.Tap("Ja");
            // The fever question shows only because "Ja" was answered, so its text proves the skip
            // rule let it through.
            Assert.Contains("Hur hög är febern?", Phone.Screen());
            // The value is typed with a decimal comma, but the backend check below expects "38.5",
            // so the stored answer uses a point.
            Phone.Type("valueEntry", "38,5");
            Phone.Tap("Nästa");
            // Yesterday's date keeps the date and time answer in the past whatever time the test
            // runs.
            Phone.Pick("datePicker", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Phone.Pick("timePicker", "08:30");
            Phone.Tap("Nästa");
            // Next on the picture question with no picture chosen raises the "Bild saknas" alert
            // instead of moving on; OK closes it.
            Phone.Tap("Nästa");
            Assert.Contains("alert \"Bild saknas\"", Phone.Screen());
            Phone.Answer("OK");
            Phone.Tap("Bild på besvären");
            Phone.Answer("Välj från bibliotek");
            Phone.Tap("Nästa");
            Phone.Tap("Vårdcentralen Norr");
            // The confirmation screen is read once and checked for the free text, the fever, the
            // chosen unit, and the date and time joined by a space.
            var confirm = Phone.Screen();
            Assert.Contains("Ont i halsen", confirm);
            // The expected separator comes from CurrentCulture, so the check holds on a machine
            // that uses either a comma or a point.
            Assert.Contains("38" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "5 °C", confirm);
            Assert.Contains("Vårdcentralen Norr", confirm);
            Assert.Contains(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + " 08:30", confirm);
            Phone.Tap("Skicka");
            // The wait gives the sent answers time to reach the backend and the thank-you alert
            // time to show.
            Phone.Wait(1);
            Assert.Contains("Tack! Vårdenheten har fått dina svar.", Phone.Screen());
            // Sent to a unit, the form is shown from the unit's chat, no longer to be changed.
            Phone.Answer("OK");
            Phone.Tap("Hälsodeklaration");
            Phone.Tap("Hälsodeklaration");
            // The sent form still shows the picture question and now carries a sent date.
            var sent = Phone.Screen();
            Assert.Contains("Bild på besvären", sent);
            Assert.Contains("Skickad datum", sent);

            var state = Backend.GetState();
            lock (state)
            {
                // Product 3 is the visit answered above, and Single also proves that exactly one
                // answer set was saved for it.
                var saved = state.FormAnswers.Values.Single(m => m.ProductID == 3);
                // Unit 2 is "Vårdcentralen Norr", the unit tapped on the unit step.
                Assert.Equal(2, saved.UnitID);
                // ToDictionary would throw on a repeated FormItemID, so this line also checks that
                // each question was answered once.
                var answers = saved.FormAnswer.FormItemAnswerList.ToDictionary(m => m.FormItemID, m => m.QuestionItemAnswerList);
                // The keys are sorted because dictionary order is not fixed; all five items, 301
                // to 305, must be present.
                Assert.Equal(new[] { 301, 302, 303, 304, 305 }, answers.Keys.OrderBy(m => m));
                Assert.Equal("Ont i halsen", answers[301].Single().Value);
                Assert.Equal(1, answers[302].Single().QuestionItemID);
                Assert.Equal("38.5", answers[303].Single().Value);
                // The picture answer's value must be a key of the backend's stored files, so the
                // photo was uploaded and the answer refers to it.
                Assert.Contains(answers[305].Single().Value, state.Files.Keys);
            }
        }

        [Fact]
        public void UnitsThatFailedToLoadAreLoadedWhenTheUnitStepShowsAgain()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            var state = Backend.GetState();
            lock (state)
            {
                // The pull in Ärenden reloads the issue list while the null is in it, so that load
                // fails. The null is then taken out, so only that one load fails.
                state.Issues.Add(null);  // the server fails the issue list
            }
            Phone.Pull();
            lock (state)
            {
                state.Issues.Remove(null);
            }
            // OK closes the alert left by the failed load.
            Phone.Answer("OK");
            PutPhotoInGallery();
            Phone.Tap("Sök vård");
            Phone.Tap("Boka besök");
            Phone.Tap("Läkarbesök");
            Phone.Tap("Nytt ärende");
            Phone.Tap("Välj");
            Phone.Tap("Nästa");
            Phone.Tap("Nästa");
            Phone.Type("editorEnhancedAndroid", "Ont i halsen");
            Phone.Tap("Nästa");
            Phone.Tap("Nej");
            Phone.Tap("Nästa");
            Phone.Tap("Bild på besvären");
            Phone.Answer("Välj från bibliotek");
            Phone.Tap("Nästa");
            // After the failed load, the unit step has no unit to offer.
            Assert.DoesNotContain("Vårdcentralen Norr", Phone.Screen());

            // The list loads again, as a pull in Ärenden or the reload after half an hour does; the unit
            // step, shown anew after a link's page on top of it, loads its units.
            OnPhone(() => { App.Current.IssueManager.LoadIssues(); return App.Current.IssueManager.GetIssueListResponse(); });
            // The link's page is shown over the unit step. Going back shows that step again, and
            // it loads its units then.
            Phone.Open("https://service.example/go/unit/1");
            Phone.Back();
            Phone.Tap("Vårdcentralen Norr");
            // The unit can now be chosen, and choosing it leads on to the send step.
            Assert.Contains("Skicka", Phone.Screen());
        }

        [Fact]
        public void F2ViewAndEditSubmittedForm()
        {
            StartOffer("Boka besök", "Videobesök");
            Phone.Tap("Som förut");
            Phone.Tap("Nästa");
            // Next with nothing ticked on the multiple-choice question gives the
            // minimum-and-maximum message, and the step stays.
            Assert.Contains("Du måste välja minst 1 och maximalt 2 val", Phone.Screen());
            Phone.Answer("OK");
            Phone.Tap("Värktabletter");
            Phone.Tap("Nästa");
            Phone.Type("valueEntry", "7");
            Phone.Tap("Nästa");
            // This form has no unit step, so this Next saves it instead of sending it.
            Phone.Tap("Nästa");  // saved: no unit receives this form
            Phone.Wait(1);
            Phone.Back();
            Phone.Tap("Ärenden");
            Phone.Tap("Boka besök");
            Phone.Tap("Uppföljning");
            var form = Phone.Screen();
            Assert.Contains("Som förut", form);
            // The saved form shows the earlier answers, with the hours value followed by its unit.
            Assert.Contains("7 timmar", form);
            // Ändra reopens the form, and "Bättre" replaces the first answer; the second question
            // is passed with Next, unchanged.
            Phone.Tap("Ändra");
            Phone.Tap("Bättre");
            Phone.Tap("Nästa");
            Phone.Type("valueEntry", "8");
            Phone.Tap("Nästa");
            Phone.Tap("Nästa");
            Phone.Wait(1);

            var state = Backend.GetState();
            lock (state)
            {
                var answers = state.FormAnswers.Values.Single(m => m.ProductID == 4).FormAnswer.FormItemAnswerList.ToDictionary(m => m.FormItemID, m => m.QuestionItemAnswerList);
                // Worked through the edit: item 401 now holds choice 11 from "Bättre", item 402
                // keeps choice 15 from the first pass, and item 403 holds the retyped 8.
                Assert.Equal(11, answers[401].Single().QuestionItemID);
                Assert.Equal(15, answers[402].Single().QuestionItemID);
                Assert.Equal("8", answers[403].Single().Value);
            }
        }

        [Fact]
        public void F3OrderTestKitChoosingRecipientAndAddress()
        {
            StartOffer("Snabb hjälp", "Självtest");
            Phone.Tap("Beställ");
            // Ordering before a result recipient is chosen gives this alert and no order.
            Assert.Contains("Ange svarsmottagare", Phone.Screen());
            Phone.Answer("OK");
            Phone.Tap("Vårdcentralen Norr");
            Phone.Type("editor_address2", "Lgh 1102");
            Phone.Tap("Beställ");
            Phone.Wait(3);
            Assert.Contains("Tack! Din beställning är mottagen.", Phone.Screen());

            var state = Backend.GetState();
            lock (state)
            {
                // Single proves that the two presses of Beställ produced one order, the one made
                // once a recipient was chosen.
                var order = state.LabOrderRequests.Values.Single();
                Assert.Equal(3, order.IssueItemEP.EPUnitOfferID);
                Assert.Equal("Storgatan 12", order.Address1);
                Assert.Equal("Lgh 1102", order.Address2);
            }
        }

        [Fact]
        public void F4RegisterTestKitWithNumberAndSamplingTime()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Hemtest");
            Phone.Tap("Beställd");
            Phone.Tap("Registrera provtagningskit");
            Phone.Type("editor_testkitnumber", "ABC123");
            // "ABC123" is short of the 16 letters and digits a kit number needs, so registration
            // is refused with an alert.
            Phone.Tap("Registrera prov");
            Assert.Contains("Ogiltigt provtagningskitsnummer", Phone.Screen());
            Phone.Answer("OK");
            // Two letters and fourteen digits make the 16 characters needed, and no other order
            // holds this number.
            Phone.Type("editor_testkitnumber", "HT00000000000042");
            Phone.Tap("Registrera prov");
            var screen = Phone.Screen();
            Assert.Contains("HT00000000000042", screen);
            // The sampling time is taken as now, and only the date part is compared.
            Assert.Contains("Prov taget " + DateTime.Now.ToString("yyyy-MM-dd"), screen);

            var state = Backend.GetState();
            lock (state)
            {
                var order = state.Issues.Single(m => m.Header == "Hemtest").IssueItemEPList.Single();
                Assert.Equal("HT00000000000042", order.TestkitNumber);
            }
        }

        [Fact]
        public void F5ScanQrCodeOfTestKit()
        {
            StartOffer("Snabb hjälp", "Provtagningskit");
            Phone.Tap("Skanna QR-kod");
            // Js hands the scanner's result to the page; "KIT-42" is not a valid kit number, so
            // the scan is refused.
            Phone.Js("qrcode", "KIT-42");
            Assert.Contains("Ogiltig provtagningskitsnummer, försök att skanna den igen.", Phone.Screen());
            Phone.Answer("OK");
            Phone.Tap("Skanna QR-kod");
            Phone.Js("qrcode", "https://kit.example/k/QR00000000000007");
            // A scanned link is accepted, and the number at the end of its path is put in the kit
            // number field.
            Assert.Contains("editor_testkitnumber \"QR00000000000007\"", Phone.Screen());
            Phone.Type("editor_orderKey", "K-2291");
            Phone.Tap("Beställ och registrera prov");
            Phone.Wait(3);

            var state = Backend.GetState();
            lock (state)
            {
                var order = state.LabOrderRequests.Values.Single();
                Assert.Equal("QR00000000000007", order.IssueItemEP.TestkitNumber);
                Assert.Equal("K-2291", order.OrderKey);
            }
        }

        [Fact]
        public void F6ViewLabResultAndUndoOrder()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Blodprov");
            Phone.Tap("Långtidssocker");
            var result = Phone.Screen();
            // 52 lies above the upper limit 46, so the result falls in the high band of the bad
            // category and is marked outside the range.
            Assert.Contains("Dåligt - Högt", result);
            Assert.Contains("52 mmol/mol", result);
            Assert.Contains("Referensintervall: 31 - 46 mmol/mol (utanför)", result);
            Phone.Back();
            Phone.Tap("Blodfetter");
            Phone.Tap("Ångra beställning");
            // The undo must be confirmed before the order shows as undone.
            Phone.Answer("Ja, ångra");
            Assert.Contains("Ångrad", Phone.Screen());

            var state = Backend.GetState();
            lock (state)
            {
                var orders = state.Issues.Single(m => m.Header == "Blodprov").IssueItemEPList;
                // Opening the result set its read time on the backend.
                Assert.NotNull(orders.Single(m => m.Header == "Långtidssocker").ReadByResidentTimeStamp);
                Assert.True(orders.Single(m => m.Header == "Blodfetter").IsUndone);
            }
        }

        [Fact]
        public void F7SignConsentWithEid()
        {
            StartOffer("Snabb hjälp", "Journalåtkomst");
            Phone.Tap("Vårdcentralen Norr");
            Phone.Tap("Signera samtycke");
            // Cancelling while the signature is fetched leaves the consent unsigned, and no
            // contract reaches the backend.
            Phone.Tap("Avbryt");  // back out while the signature is fetched
            Phone.Wait(3);
            Assert.Contains("Ej signerad", Phone.Screen());
            var state = Backend.GetState();
            lock (state)
            {
                Assert.Empty(state.Issues.SelectMany(m => m.IssueItemContractList));
            }
            Phone.Tap("Signera samtycke");
            // The wait lets the e-ID signing finish before the issues are checked.
            Phone.Wait(5);
            Phone.Tap("Ärenden");
            Assert.Contains("Samtycke: Klart", Phone.Screen());
            lock (state)
            {
                var contract = state.Issues.SelectMany(m => m.IssueItemContractList).Single();
                // Product 8 is the consent offer, signed for unit 2, the unit chosen above.
                Assert.Equal(8, contract.ProductID);
                Assert.Equal(2, contract.UnitID);
                Assert.NotNull(contract.SignedByResidentTimestamp);
            }
        }

        [Fact]
        public void F8ListSignedConsentsFromProfile()
        {
            StartOffer("Snabb hjälp", "Provtagning");
            Phone.Tap("Signera samtycke");
            Phone.Wait(5);
            Phone.Tap("Stäng");
            Phone.Tap("Profil");
            // The profile counts the signed consents in the entry's name, one after the signing
            // above.
            Phone.Tap("Mina samtycken (1)");
            Phone.Tap("Samtycke till provtagning");
            var contract = Phone.Screen();
            Assert.Contains("Signerad med BankID", contract);
            // The contract page shows this value exactly as the test gives it.
            Assert.Contains("561f467d9685a7ba9b46101694f18d1128e3e24547e9072b31187120e027dda3", contract);
        }

        /// <summary>
        /// Builds one condition of a form item. All the conditions in an item's list must hold, and
        /// each one holds when any of its alternatives does.
        /// </summary>
        private static FormItemAndCondition Or(params FormItemOrCondition[] conditions) => new FormItemAndCondition { FormItemOrConditionList = conditions.ToList() };

        /// <summary>
        /// A null questionItemID makes the alternative hold for any answer to the question.
        /// </summary>
        private static FormItemOrCondition Choice(int questionID, int? questionItemID) => new FormItemOrCondition { QuestionID = questionID, QuestionItemID = questionItemID };

        /// <summary>
        /// A minimal answer to an item: one answer row with the given choice (0 when none is given)
        /// and a placeholder text.
        /// </summary>
        private static FormItemAnswer Answer(int formItemID, int questionItemID = 0) => new FormItemAnswer { FormItemID = formItemID, QuestionItemAnswerList = new List<QuestionItemAnswer> { new QuestionItemAnswer { QuestionItemID = questionItemID, Value = "x" } } };

        [Fact]
        public void NextQuestionFollowsSkipRulesOnAnswersOfThePathTaken()
        {
            LoginOnThisDevice();
            var state = Backend.GetState();
            lock (state)
            {
                // Form 99 is added to the backend data here, so the manager below loads it like
                // any other form.
                state.Data.Forms.Add(new Form
                {
                    ProductID = 99,
                    FormItemList = new List<FormItem>
                    {
                        new FormItem { FormItemID = 1, QuestionID = 1 },
                        // after "Ja" (choice 11) to question 1
                        new FormItem { FormItemID = 2, QuestionID = 2, FormItemAndConditionList = new List<FormItemAndCondition> { Or(Choice(1, 11)) } },
                        // after "Nej" (choice 12) to question 1, or any answer to question 2
                        new FormItem { FormItemID = 3, QuestionID = 3, FormItemAndConditionList = new List<FormItemAndCondition> { Or(Choice(1, 12), Choice(2, null)) } },
                        // after "Ja" and an answer to question 3
                        new FormItem { FormItemID = 4, QuestionID = 4, FormItemAndConditionList = new List<FormItemAndCondition> { Or(Choice(1, 11)), Or(Choice(3, null)) } },
                        // after any answer to question 2
                        new FormItem { FormItemID = 5, QuestionID = 5, FormItemAndConditionList = new List<FormItemAndCondition> { Or(Choice(2, null)) } },
                    },
                });
            }
            var manager = new Managers.FormManager { FormInfo = new Managers.FormInfo { ProductID = 99 } };
            // The load runs on the thread pool and is waited for here, keeping it off the phone's
            // main thread.
            Assert.True(ServiceClient.IsOk(System.Threading.Tasks.Task.Run(manager.GetFormResponse).Result));

            manager.InProgressFormItemAnswerList = new List<FormItemAnswer> { Answer(1, 11), Answer(2) };
            // The path list holds the indexes visited, newest first. From index 0, after "Ja",
            // item 2 at index 1 comes next.
            Assert.Equal(1, manager.GetNextIndex(0, new List<int> { 0 }));
            // From index 1, item 3 holds through its second alternative, the answer to question 2,
            // giving index 2.
            Assert.Equal(2, manager.GetNextIndex(1, new List<int> { 1, 0 }));
            manager.InProgressFormItemAnswerList.Add(Answer(3));
            // After the answer to question 3, item 4 needs "Ja" and that answer; both hold, so the
            // next index is 3, ahead of item 5.
            Assert.Equal(3, manager.GetNextIndex(2, new List<int> { 2, 1, 0 }));

            // "Nej" after all: question 2 is skipped, and its answer left from before no longer counts.
            manager.InProgressFormItemAnswerList[0] = Answer(1, 12);
            // After "Nej", item 2's condition fails, so from index 0 the form goes straight to
            // item 3 at index 2.
            Assert.Equal(2, manager.GetNextIndex(0, new List<int> { 0 }));
            // Item 4 needs "Ja", and item 5 needs an answer to question 2. That answer belongs to
            // item 2, which is not on the path, so nothing follows and the result is null.
            Assert.Null(manager.GetNextIndex(2, new List<int> { 2, 0 }));
            // Only answers to items on the path are kept, giving items 1 and 3, in item order
            // though the path is given newest first.
            Assert.Equal(new[] { 1, 3 }, manager.GetFinalFormItemAnswerList(new List<int> { 2, 0 }).Select(m => m.FormItemID));
        }

        /// <summary>
        /// Depth-first search of the logical tree: the root itself if it matches, otherwise the
        /// first match among its children in order, or null.
        /// </summary>
        private static T Find<T>(Xamarin.Forms.Element root, Func<T, bool> fits) where T : Xamarin.Forms.Element =>
            root is T found && fits(found) ? found : ((Xamarin.Forms.IElementController)root).LogicalChildren.Select(m => Find(m, fits)).FirstOrDefault(m => m != null);

        /// <summary>The page of a question of the data file's form, the answer typed into it; whether Next may be pressed.</summary>
        private static Func<string, bool> NumberQuestion(int productID, int formItemIndex, out Xamarin.Forms.Entry entry)
        {
            // The form is loaded from the backend for the given product, so the question's range
            // comes from the data file.
            var manager = new Managers.FormManager { FormInfo = new Managers.FormInfo { ProductID = productID } };
            Assert.True(ServiceClient.IsOk(System.Threading.Tasks.Task.Run(manager.GetFormResponse).Result));
            // The page is built on the test thread, so the main loop is attached here to run what
            // the page posts.
            MainLoop.Attach();
            var page = new Views.FormQuestionPage(manager, formItemIndex, null);
            var input = entry = Find<Xamarin.Forms.Entry>(page, m => m.StyleId == "valueEntry");
            var next = Find<Xamarin.Forms.Button>(page, m => m.Text == "Nästa");
            // The returned check types the text, pumps the loop for 0.2 seconds so the entry's
            // handlers and the button's state can update, then reads whether Next is enabled.
            return text =>
            {
                input.Text = text;
                MainLoop.Run(TimeSpan.FromSeconds(0.2));
                return next.IsEnabled;
            };
        }

        [Fact]
        public void NumberAnswersMustFitTheQuestionsRangeAndFormat()
        {
            LoginOnThisDevice();
            var fever = NumberQuestion(3, 2, out var feverEntry);  // 35–43 °C
            // Both decimal separators are accepted, and the range is inclusive, so 43 passes but
            // 43,001 and 34,999 fail.
            Assert.True(fever("38,5"));
            Assert.True(fever("38.5"));
            Assert.True(fever("43"));
            Assert.False(fever("43,001"));
            Assert.False(fever("34,999"));
            // The field is first set to 38,5, because a refused edit puts back the previous text.
            fever("38,5");
            // The fourth decimal is refused, and the field returns to 38,5.
            fever("38,5555");  // a fourth decimal is taken back
            Assert.Equal("38,5", feverEntry.Text);
            fever("38,5,5");  // so is a second separator
            Assert.Equal("38,5", feverEntry.Text);

            // The sleep question at index 2 of product 4 accepts whole hours up to 24, so 7,5 and
            // an empty field disable Next.
            var sleep = NumberQuestion(4, 2, out _);  // 0–24 hours
            Assert.True(sleep("24"));
            Assert.False(sleep("25"));
            Assert.False(sleep("7,5"));
            Assert.False(sleep(""));
        }

        [Fact]
        public void DateAnswerMustKeepToItsSideOfNow()
        {
            MainLoop.Attach();
            // A date-and-time item limited to now or the past starts at now, so it passes its
            // check at once.
            var history = new Views.FormQuestionDateTimeItem(null, "DateAndTime", "NowOrHistory", null);
            Assert.True(history.ValidateTimeInput().Item1);
            // Today at 23:59:59 lies ahead of the current time, so the history item refuses it
            // with this message.
            Find<Xamarin.Forms.TimePicker>(history, m => true).Time = new TimeSpan(23, 59, 59);
            Assert.Equal("Välj en tidpunkt bakåt i tiden och försök igen", history.ValidateTimeInput().Item2);
            // An earlier day puts any time in the past.
            history.DatePicker.Date = DateTime.Today.AddDays(-1);  // any time of an earlier day will do
            Assert.True(history.ValidateTimeInput().Item1);

            var future = new Views.FormQuestionDateTimeItem(null, "DateAndTime", "NowOrFuture", null);
            // Midnight today has already passed, so the future item refuses it.
            Find<Xamarin.Forms.TimePicker>(future, m => true).Time = TimeSpan.Zero;
            Assert.Equal("Välj en tidpunkt framåt i tiden och försök igen", future.ValidateTimeInput().Item2);

            // A date-only question has no time to check.
            var dateOnly = new Views.FormQuestionDateTimeItem(null, "Date", "NowOrFuture", null);
            // The same time is set on a date-only item, and it passes because no time is checked.
            Find<Xamarin.Forms.TimePicker>(dateOnly, m => true).Time = TimeSpan.Zero;
            Assert.True(dateOnly.ValidateTimeInput().Item1);
        }

        [Fact]
        public void TestkitNumberIsCheckedHereThenByTheBackend()
        {
            LoginOnThisDevice();
            var state = Backend.GetState();
            lock (state)
            {
                // Giving the existing order this number makes the number count as already
                // registered in the backend check.
                state.Issues.Single(m => m.Header == "Hemtest").IssueItemEPList.Single().TestkitNumber = "HT00000000000001";
            }
            (bool, string) Check(string number) => System.Threading.Tasks.Task.Run(() => EPHelper.CheckTestkitNumberIsValid(number)).Result;

            // A blank number asks for the number itself.
            Assert.Equal((false, "Ange provtagningskitets nummer."), Check(" "));
            // Fifteen characters are too few.
            Assert.Equal((false, "Ogiltigt provtagningskitsnummer. Numret består av 16 bokstäver och siffror."), Check("HT0000000000001"));
            // Sixteen characters fail here too, because the hyphen is neither a letter nor a
            // digit.
            Assert.Equal((false, "Ogiltigt provtagningskitsnummer. Numret består av 16 bokstäver och siffror."), Check("HT00000000-00001"));
            // A well-formed number passes the local check but is refused by the backend, since an
            // order already holds it.
            Assert.Equal((false, "Provtagningskitet är redan registrerat."), Check("HT00000000000001"));
            // A valid, unused number gives true and no message.
            Assert.Equal((true, null), Check("HT00000000000002"));
        }

        /// <summary>Rules that need no phone.</summary>
        public class Rules
        {
            [Fact]
            public void PersonalNumberMustBeTwelveDigitsWithValidCheckDigitAndDate()
            {
                // An accepted number leaves the message empty rather than null.
                Assert.True(ValidationHelper.IsPatientIdOK("198001012387", out var message));
                Assert.Equal("", message);
                // Surrounding spaces and a hyphen before the last four digits are accepted.
                Assert.True(ValidationHelper.IsPatientIdOK(" 19800101-2387 ", out _));
                // The refused numbers include a wrong last digit, only ten digits, an impossible
                // month or day, another century, a letter and null. Every one gets the same
                // message.
                foreach (var refused in new[] { "198001012388", "8001012387", "198001612384", "198001322380", "178001012387", "19800101238A", null })
                {
                    Assert.False(ValidationHelper.IsPatientIdOK(refused, out message));
                    Assert.Equal("Fel format på personnummer. Ange giltigt personnummer med 12 siffror.", message);
                }
            }

            [Fact]
            public void LabResultCategoriesRankGoodThenTechnicalErrorThenBad()
            {
                var types = EPInsightHelper.GetInsightResultTypeList();
                // IDs must be unique across all result types.
                Assert.Equal(types.Count, types.Select(m => m.ID).Distinct().Count());
                // The three categories are listed in the order of their rising priorities, each
                // with the colour its members must carry.
                var categories = new[] { ("Bra", ApplicationHelper.ColorStyleID.OKColor), ("Tekniskt fel", ApplicationHelper.ColorStyleID.TechErrorColor), ("Dåligt", ApplicationHelper.ColorStyleID.NoKColor) };
                int lastPrio = int.MinValue;
                foreach (var (name, color) in categories)
                {
                    // A category's members are the type with its exact name plus every "name - …"
                    // variant, sorted by priority.
                    var members = types.Where(m => m.Name == name || m.Name.StartsWith(name + " - ")).OrderBy(m => m.Prio).ToList();
                    Assert.All(members, m => Assert.Equal((int)color, m.ColorID));
                    // Each category's lowest priority must lie above the previous category's
                    // highest, so the three priority ranges never overlap.
                    Assert.True(members.First().Prio > lastPrio);
                    lastPrio = members.Last().Prio;
                    var basePrio = members.Single(m => m.Name == name).Prio;
                    // Around the base priority, the high variant sits one above and the low
                    // variant one below; for example, base 10 gives Lågt 9 and Högt 11.
                    Assert.All(members.Where(m => m.Name.EndsWith("Högt")), m => Assert.Equal(basePrio + 1, m.Prio));
                    Assert.All(members.Where(m => m.Name.EndsWith("Lågt")), m => Assert.Equal(basePrio - 1, m.Prio));
                }
                // The member counts of the three categories add up to the whole list, so no result
                // type falls outside them.
                Assert.Equal(types.Count, categories.Sum(c => types.Count(m => m.Name == c.Item1 || m.Name.StartsWith(c.Item1 + " - "))));
            }
        }
    }
}
