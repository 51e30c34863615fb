// Chat, messages, invitation letters and pregnancy items: one test per job through the app as
// MainActivity starts it, then the rules they rest on (the chat view model's merge and read state, a
// chat closed meanwhile, the message cache, a message gone at the server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using App2.ViewModels;
using Backend;
using SkiaSharp;
using Xunit;

namespace App2.Tests
{
    /// <summary>
    /// Tests run through the app as AppTest starts it and check the backend's State for chat logs,
    /// messages, read marks and files.
    /// </summary>
    public class ChatTests : AppTest
    {
        /// <summary>
        /// The resident's personal number, the same one AppTest passes as --eid.
        /// </summary>
        private const string Anna = "198001012387";
        /// <summary>
        /// The conversation row's visible text includes its unread count. With one more staff
        /// message it reads "2 olästa".
        /// </summary>
        private const string ConversationRow = "1 olästa meddelanden. Svara Frågor om kallelsen";

        /// <summary>
        /// Runs a read or a change on the backend state while holding its lock. Changes return a
        /// value too, for example the count returned by RemoveAll.
        /// </summary>
        private T InState<T>(Func<Backend.State, T> read)
        {
            var state = Backend.GetState();
            lock (state)
            {
                return read(state);
            }
        }

        /// <summary>
        /// Single fails unless exactly one issue has this header and it holds exactly one
        /// conversation item.
        /// </summary>
        private string ConversationItemID() => InState(m => m.Issues.Single(n => n.Header == "Kallelse till hälsokontroll").IssueItemConversation2List.Single().IssueItemID);

        private void OpenConversation()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Kallelse till hälsokontroll");
            Phone.Tap(ConversationRow);
        }

        private void OpenMessageList()
        {
            LoginOnThisDevice();
            Phone.Tap("Profil");
            Phone.Tap("Meddelanden");
        }

        [Fact]
        public void ChatIsReadAndAnsweredWithPhotoFromLibrary()
        {
            // Builds a real 64×48 JPEG in a temporary file and sets it as the gallery photo, so
            // choosing from the library returns it.
            var photo = Path.Combine(Path.GetTempPath(), "app2-tests", Guid.NewGuid().ToString("N") + ".jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(photo));
            using (var bitmap = new SKBitmap(64, 48))
            {
                bitmap.Erase(SKColors.SkyBlue);
                File.WriteAllBytes(photo, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            StandIn.Phone.GalleryPhoto = photo;
            try
            {
                OpenConversation();
                Assert.Contains("Hej! Hör av dig här om du har frågor om kallelsen.", Phone.Screen());
                Phone.Type("Skriv meddelande", "Här är remissen.");
                Phone.Tap("Bifoga bild");
                Phone.Answer("Välj från bibliotek");
                Phone.Wait(1);
                Phone.Tap("Skicka meddelande");
                Assert.Contains("<Ditt meddelande Här är remissen.", Phone.Screen());

                var state = Backend.GetState();
                lock (state)
                {
                    var log = state.ChatLogOf(ConversationItemID());
                    // Opening the chat marked the staff's first message read, and the reply is
                    // stored second with one image attachment.
                    Assert.Equal(log.Messages[0].ChatMessageID, log.LastRead);
                    Assert.Equal("Här är remissen.", log.Messages[1].MessageText);
                    var attachment = Assert.Single(log.Messages[1].ChatMessageAttachmentList);
                    Assert.Equal(AttachmentType.ImageFile, attachment.AttachmentType);
                    // The stored file must start with the JPEG start-of-image marker FF D8, which
                    // shows that the bytes were uploaded and not just a reference.
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, state.Files[attachment.FileGUID].Data.Take(2));
                }

                Phone.Tap("imageView");
                Assert.StartsWith("== ImagePage ==", Phone.Screen());
            }
            finally
            {
                // The finally block clears the gallery photo and deletes the file even if an
                // assertion fails.
                StandIn.Phone.GalleryPhoto = null;
                File.Delete(photo);
            }
        }

        [Fact]
        public void MessagesAreReadOpenOfferAndUnitAndAreDeleted()
        {
            OpenMessageList();
            Assert.StartsWith("== Meddelanden ==", Phone.Screen());
            // The message page's script API returns the list as JSON.
            Assert.Contains("\"MessageID\":2", Phone.Js("GetMessageList", null));
            // Clicking message 1 through the bridge opens it and sets its read timestamp in the
            // backend.
            Phone.Js("onMessageClick", "1");
            Assert.StartsWith("== Meddelande ==", Phone.Screen());
            Assert.Contains("\"IsGivenOfferAvailable\":true", Phone.Js("GetMessage", null));
            Assert.NotNull(InState(m => m.Resident(Anna).Messages.Single(n => n.MessageID == 1).ReadTimestamp));

            Phone.Js("opengivenoffer", "1");
            Assert.Contains("Personligt erbjudande", Phone.Screen());
            Phone.Back();
            Phone.Js("openunit", "1");
            Assert.StartsWith("== Vårdcentralen Centrum ==", Phone.Screen());
            Phone.Back();

            // Deleting the open message returns to the list, leaving only message 2 in the
            // backend.
            Phone.Tap("Ta bort");
            Phone.Answer("Ja, ta bort");
            Phone.Wait(1);
            Assert.StartsWith("== Meddelanden ==", Phone.Screen());
            Assert.Equal(new[] { 2 }, InState(m => m.Resident(Anna).Messages.Select(n => n.MessageID).ToArray()));
            Phone.Tap("Ta bort alla");
            Phone.Answer("Ja, ta bort");
            Phone.Wait(1);
            Assert.Empty(InState(m => m.Resident(Anna).Messages));
            // After deleting all, the bridge returns an empty JSON array.
            Assert.Equal("[]", Phone.Js("GetMessageList", null));
        }

        [Fact]
        public void InvitationLetterIsReadWithItsLinksAndShared()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Kallelse till mammografi");
            // Before reading, the issue page counts the letter as unread.
            Assert.Contains("1 olästa kallelser", Phone.Screen());
            Phone.Tap("Läs");
            Phone.Wait(1);
            var screen = Phone.Screen();
            Assert.Contains("Vårdcentralen Norr", screen);
            // Carriage returns are removed so the check holds for either line ending.
            Assert.Contains("Länkar:\n  https://norr.vard.example/omboka", screen.Replace("\r", ""));
            // The letter's PDF opens in the bundled viewer, with the backend file URL encoded into
            // the query.
            Assert.Contains("web: file:///android_asset/pdfjs/web/viewer.html?file=http%3A%2F%2F127.0.0.1", screen);
            Assert.NotNull(InState(m => m.Issues.Single(n => n.Header == "Kallelse till mammografi").IssueItemInvitationLetterList.Single().ReadByResidentTimeStamp));

            // Shared is cleared so Single checks that this one tap produced exactly one share.
            StandIn.Phone.Shared.Clear();
            Phone.Tap("shareButton");
            Phone.Wait(1);
            var (title, file) = Assert.Single(StandIn.Phone.Shared);
            Assert.Equal("Dela dokument", title);
            Assert.Contains("mammografi", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(file)));
            Phone.Back();
            // After reading, the issue page lists the letter as read.
            Assert.Contains("<Läst Kallelse till mammografi.", Phone.Screen());
        }

        [Fact]
        public void PregnancyItemShowsAssignedUnitAndMarksItRead()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Graviditet");
            Phone.Tap("Läs");
            Assert.Contains("Förlossningen Centrallasarettet", Phone.Screen());
            // Reading the item stores ReadAssignedPartusUnitTimestamp in the backend.
            Assert.NotNull(InState(m => m.Issues.Single(n => n.Header == "Graviditet").IssueItemPregnancyList.Single().ReadAssignedPartusUnitTimestamp));
            Phone.Back();
            Assert.Contains("<Visa Val av förlossningsenhet>", Phone.Screen());

            // A choice sent but no unit assigned yet.
            Phone.Tap("Tillbaka");
            Phone.Tap("Ny graviditet");
            Phone.Tap("Visa");
            var screen = Phone.Screen();
            Assert.Contains("Ingen förlossningsenhet är tilldelad ännu.", screen);
            Assert.Contains("Ditt val av enhet skickades:", screen);
        }

        [Fact]
        public void ReplyToChatClosedMeanwhileIsRefusedAndChatLocks()
        {
            OpenConversation();
            // The chat is closed in the backend after the page has opened, so the app still offers
            // sending.
            Backend.GetState().CloseChat(int.Parse(ConversationItemID()));
            Phone.Type("Skriv meddelande", "Hallå?");
            Phone.Tap("Skicka meddelande");
            Assert.Contains("alert \"Kunde inte skicka meddelandet\": Chatten har stängts av vården.", Phone.Screen());
            Phone.Answer("OK");
            var screen = Phone.Screen();
            Assert.Contains("Du kan inte skicka fler meddelanden.", screen);
            Assert.DoesNotContain("Hallå?", screen);
            // After the refusal, the send button is gone, and tapping it throws.
            Assert.Throws<InvalidOperationException>(() => Phone.Tap("Skicka meddelande"));
            // Only the original staff message remains in the log, so "Hallå?" was never stored.
            Assert.Single(InState(m => m.ChatLogOf(ConversationItemID()).Messages));
        }

        [Fact]
        public void PdfAttachmentInBookingChatOpensInViewerAndIsShared()
        {
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Läkarbesök");
            // The chat is reached through its badge, whose text is the unread count.
            Phone.Tap("1");  // the chat icon's badge
            Phone.Tap("Förberedelser inför besöket.pdf");
            var screen = Phone.Screen();
            Assert.StartsWith("== Förberedelser inför besöket.pdf ==", screen);
            // The viewer loads the attachment through GetTemporaryFile, URL-encoded inside the
            // viewer's file parameter.
            Assert.Contains("GetTemporaryFile%3FfileName%3D", screen);

            StandIn.Phone.Shared.Clear();
            Phone.Tap("shareButton");
            var (title, file) = Assert.Single(StandIn.Phone.Shared);
            // The shared file keeps the attachment's name and holds PDF content.
            Assert.Equal("Förberedelser inför besöket.pdf", Path.GetFileName(file));
            Assert.StartsWith("%PDF", File.ReadAllText(file));
        }

        [Fact]
        public void VideoInvitationInChatStartsMeeting()
        {
            // The staff invitation is added before login, so the conversation row shows two unread
            // messages.
            Backend.GetState().AddStaffChatMessage(int.Parse(ConversationItemID()), "Välkommen till videomötet.", videoInvitation: true);
            LoginOnThisDevice();
            Phone.Tap("Ärenden");
            Phone.Tap("Kallelse till hälsokontroll");
            Phone.Tap("2 olästa meddelanden. Svara Frågor om kallelsen");
            Assert.Contains("Gäller i", Phone.Screen());
            Phone.Tap("Starta video");
            Phone.Answer("OK");  // the notice before the camera, microphone and phone permissions
            Phone.Wait(2);
            Assert.StartsWith("== VideoMeetingPage ==", Phone.Screen());
            // Joining from chat connects the resident to the session of the conversation's issue.
            var sessionID = InState(m => m.Issues.Single(n => n.Header == "Kallelse till hälsokontroll").OpenTokenSessionID);
            Assert.Contains(InState(m => m.VideoSessions[sessionID].Participants), m => m.PersonalNumber == Anna && m.Connected);
        }

        [Fact]
        public void ChatViewModelMergesMessagesInOrderAndTakesLatestState()
        {
            // Every message is made with the same CreatedByInfoRole, 3, so only IDs and times
            // differ.
            ChatMessage Message(int id, DateTime saved) => new ChatMessage { ChatMessageID = id, SavedTimestamp = saved, CreatedByInfo = new CreatedByInfo { CreatedByInfoRole = 3 } };
            var today = DateTime.Today.AddHours(9);
            // Messages 5 and 3 are given out of order, with two unread.
            var chat = new ChatViewModel(new Chat { IssueID = 1, IssueItemID = "7", ChatMessageList = new List<ChatMessage> { Message(5, today), Message(3, today) }, UnreadByResidentCount = 2 }, 1, false);
            Assert.True(chat.AnyUnreadMessages);
            Assert.True(chat.OpenChatExists);

            // The update adds 7, dated the next day, and 4, and repeats 5. The merge gives 3, 4,
            // 5, 7 with 5 only once.
            chat.Update(new Chat { IssueID = 1, IssueItemID = "7", ChatMessageList = new List<ChatMessage> { Message(7, today.AddDays(1)), Message(4, today), Message(5, today) }, ChatClosedDateTime = today }, 1, false);
            var messages = chat.ChatMessageViewModelObservableCollection;
            Assert.Equal(new[] { 3, 4, 5, 7 }, messages.Select(m => m.ChatMessageID));
            Assert.Equal(new[] { true, false, false, false }, messages.Select(m => m.IsFirstMessage));
            // Message 3 starts the first day and 7 starts the next, so only those two begin a new
            // date.
            Assert.Equal(new[] { true, false, false, true }, messages.Select(m => m.IsNewDate));
            // The update sets no unread count and closes the chat, so both flags turn false.
            Assert.False(chat.AnyUnreadMessages);
            Assert.False(chat.OpenChatExists);

            // A chat whose booking is cancelled is not open; an item without a chat has none, and no unread messages.
            Assert.False(new ChatViewModel(new Chat { IssueItemID = "8" }, 1, true).OpenChatExists);
            // Even with an unread count of 3, an item without a chat reports no unread messages.
            var none = new ChatViewModel(1, "9", 1) { UnreadByResidentCount = 3 };
            Assert.False(none.OpenChatExists);
            Assert.False(none.AnyUnreadMessages);
        }

        [Fact]
        public void MessageListIsKeptUntilInvalidated()
        {
            LoginOnThisDevice();
            var manager = App.Current.MessageManager;
            // The lambda returns 0 only because OnPhone needs a result type.
            OnPhone(async () => { await manager.LoadAllMessages(); return 0; });
            Assert.Equal(2, manager.GetMessageList().Count);
            InState(m => m.Resident(Anna).Messages.RemoveAll(n => n.MessageID == 2));
            // Reloading after the server removed message 2 still gives two messages, because the
            // list is cached. Only after InvalidateMessageList does the load fetch the one that
            // remains.
            OnPhone(async () => { await manager.LoadAllMessages(); return 0; });
            Assert.Equal(2, manager.GetMessageList().Count);
            manager.InvalidateMessageList();
            OnPhone(async () => { await manager.LoadAllMessages(); return 0; });
            Assert.Equal(new[] { 1 }, manager.GetMessageList().Select(m => m.MessageID));
        }

        [Fact]
        public void DeletingMessageGoneAtServerShowsErrorAndReturnsToList()
        {
            OpenMessageList();
            // The list is fetched through the bridge before the click, as the message page's
            // script does.
            Phone.Js("GetMessageList", null);
            Phone.Js("onMessageClick", "2");
            // Message 2 is removed at the server while it is open on the phone, so the delete
            // meets a missing message.
            InState(m => m.Resident(Anna).Messages.RemoveAll(n => n.MessageID == 2));
            Phone.Tap("Ta bort");
            Phone.Answer("Ja, ta bort");
            Phone.Wait(1);
            // The app shows the server's error, returns to the list after OK, and no longer lists
            // message 2.
            Assert.Contains("Meddelandet finns inte.", Phone.Screen());
            Phone.Answer("OK");
            Assert.StartsWith("== Meddelanden ==", Phone.Screen());
            Assert.DoesNotContain("\"MessageID\":2", Phone.Js("GetMessageList", null));
        }
    }
}
