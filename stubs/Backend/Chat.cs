// Stand-in for the backend's chats: one per issue item, messages stored and read back with the
// resident's read mark. The unit's side writes through AddStaffChatMessage and CloseChat.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public class ChatLog
    {
        public List<ChatMessage> Messages = new();
        public int LastRead = -1;
        public DateTime? Closed;
    }

    public partial class State
    {
        const int Me = 1, Staff = 3;
        readonly Dictionary<string, ChatLog> chats = new();

        public ChatLog ChatLogOf(string issueItemID) => chats.TryGetValue(issueItemID, out var log) ? log : chats[issueItemID] = new ChatLog();

        Chat ChatOf(Issue issue, string issueItemID, int afterMessageID)
        {
            var log = ChatLogOf(issueItemID);
            var fromStaff = log.Messages.Where(m => m.CreatedByInfo.CreatedByInfoRole == Staff).ToList();
            return new Chat
            {
                IssueID = issue.IssueID,
                IssueItemID = issueItemID,
                ChatMessageList = log.Messages.Where(m => m.ChatMessageID > afterMessageID).ToList(),
                TotalMessageCount = log.Messages.Count,
                UnreadByResidentCount = fromStaff.Count(m => m.ChatMessageID > log.LastRead),
                LastChatMessageCreatedByIdentityID = fromStaff.Count > 0 ? 1 : null,
                ChatClosedDateTime = log.Closed,
            };
        }

        int AddChatMessage(string issueItemID, string text, CreatedByInfo by, int? unitID, List<ChatMessageAttachment> attachments)
        {
            var message = new ChatMessage { ChatMessageID = NewID(), MessageText = text, SavedTimestamp = DateTime.Now, CreatedByInfo = by, UnitID = unitID, ChatMessageAttachmentList = attachments ?? new() };
            ChatLogOf(issueItemID).Messages.Add(message);
            return message.ChatMessageID;
        }

        /// <summary>For tests and the seed: the unit writes in an item's chat, optionally with a PDF titled
        /// attachmentName, or with an invitation to the issue's video meeting.</summary>
        public int AddStaffChatMessage(int issueItemID, string text, string attachmentName = null, bool videoInvitation = false)
        {
            lock (this)
            {
                var item = Item<object>(null, issueItemID).Item;
                var unitID = (int?)item.GetType().GetProperty("UnitID")?.GetValue(item) ?? (item as IssueItemBooking)?.Booking.UnitID;
                var unit = Data.Settings.UnitList.FirstOrDefault(m => m.UnitID == unitID);
                var attachments = videoInvitation ? new List<ChatMessageAttachment> { new ChatMessageAttachment { AttachmentType = AttachmentType.VirtualMeetingInvitation } }
                    : attachmentName == null ? null : new List<ChatMessageAttachment> {
                    new ChatMessageAttachment { FileGUID = Store(Pdf(attachmentName, "", text), "application/pdf", attachmentName + ".pdf"), FileName = attachmentName + ".pdf", AttachmentType = AttachmentType.PdfFile } };
                return AddChatMessage(issueItemID.ToString(), text, new CreatedByInfo { CreatedByInfoRole = Staff, FirstName = "Vårdpersonal", LastName = unit?.UnitName }, unitID, attachments);
            }
        }

        /// <summary>For tests: the unit closes an item's chat.</summary>
        public void CloseChat(int issueItemID)
        {
            lock (this)
                ChatLogOf(issueItemID.ToString()).Closed = DateTime.Now;
        }

        [Api]
        public GetChatResponse GetChat(Call c, GetChatRequest r)
        {
            var issue = Item<object>(c, r.IssueItemID).Issue;
            return new GetChatResponse { Chat = ChatOf(issue, r.IssueItemID.ToString(), r.LastFetchedChatMessageID) };
        }

        [Api("AddChatMessage")]
        public AddChatMessageResponse AddResidentChatMessage(Call c, AddChatMessageRequest r)
        {
            var item = Item<object>(c, r.IssueItemID).Item;
            if (ChatLogOf(r.IssueItemID.ToString()).Closed != null)
                throw Error("Konversationen är stängd.", "ConversationIsClosed");
            CheckText(r.MessageText);
            if (string.IsNullOrWhiteSpace(r.MessageText) && !(r.ChatMessageAttachmentList?.Count > 0))
                throw Error("Meddelandet är tomt.");
            var attachments = r.ChatMessageAttachmentList?.Select(m => new ChatMessageAttachment
            {
                FileGUID = m.FileGUID,
                FileName = (Files.GetValueOrDefault(m.FileGUID ?? "") ?? throw Error("Bilagan finns inte.")).Name,
                SortOrder = m.SortOrder,
                AttachmentType = m.AttachmentType,
            }).ToList();
            var profile = Resident(c.Login).Profile;
            AddChatMessage(r.IssueItemID.ToString(), r.MessageText, new CreatedByInfo { CreatedByInfoRole = Me, FirstName = profile.FirstName, LastName = profile.LastName }, null, attachments);
            return new AddChatMessageResponse();
        }

        [Api]
        public SetLastReadChatMessageResponse SetLastReadChatMessage(Call c, SetLastReadChatMessageRequest r)
        {
            Item<object>(c, r.IssueItemID);
            var log = ChatLogOf(r.IssueItemID.ToString());
            log.LastRead = Math.Max(log.LastRead, r.LastReadChatMessageID);
            return new SetLastReadChatMessageResponse();
        }
    }
}
