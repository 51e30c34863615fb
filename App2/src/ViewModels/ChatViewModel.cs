using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmHelpers;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// The chat of one issue item, kept by IssueManager and shared by every view showing it. An item
    /// without a chat gets a view model with ChatExists false until a chat arrives through Update.
    /// </summary>
    public class ChatViewModel : ObservableObject
    {
        private DateTime? _chatClosedDateTime;
        private int _unreadByResidentCount;
        private bool _linkedBookingIsCancelled;

        public ChatViewModel(Chat chatIn, int? unitID, bool linkedBookingIsCancelled)
            : this(chatIn.IssueID, chatIn.IssueItemID, unitID)
        {
            Update(chatIn, unitID, linkedBookingIsCancelled);
        }

        public ChatViewModel(int issueID, string issueItemID, int? unitID)
        {
            IssueID = issueID;
            IssueItemID = issueItemID;
            UnitID = unitID;
        }

        public int IssueID { get; }
        public string IssueItemID { get; }
        public int? UnitID { get; private set; }
        public int? GroupMeetingID { get; set; }
        public bool ChatExists { get; private set; }
        public int TotalMessageCount { get; private set; }
        public int? LastChatMessageCreatedByIdentityID { get; private set; }
        public ObservableCollection<ChatMessageViewModel> ChatMessageViewModelObservableCollection { get; } = new ObservableCollection<ChatMessageViewModel>();

        public DateTime? ChatClosedDateTime
        {
            get => _chatClosedDateTime;
            set => SetProperty(ref _chatClosedDateTime, value);
        }

        public int UnreadByResidentCount
        {
            get => _unreadByResidentCount;
            set => SetProperty(ref _unreadByResidentCount, value);
        }

        public bool AnyUnreadMessages => ChatExists && UnreadByResidentCount > 0;

        /// <summary>
        /// A chat whose linked booking is cancelled no longer counts as open.
        /// </summary>
        public bool OpenChatExists => ChatExists && ChatClosedDateTime == null && !_linkedBookingIsCancelled;

        public string VoiceOverName => AnyUnreadMessages ? $"Visa chat, {UnreadByResidentCount} olästa meddelanden" : "Visa chat";

        /// <summary>
        /// Takes the chat's state and adds the messages not shown yet, in ChatMessageID order; a
        /// chat fetched after LastFetchedChatMessageID carries only the newer messages.
        /// </summary>
        public void Update(Chat chatIn, int? unitID, bool linkedBookingIsCancelled)
        {
            UnitID = unitID;
            _linkedBookingIsCancelled = linkedBookingIsCancelled;
            ChatExists = true;
            GroupMeetingID = chatIn.GroupMeetingID;
            TotalMessageCount = chatIn.TotalMessageCount;
            LastChatMessageCreatedByIdentityID = chatIn.LastChatMessageCreatedByIdentityID;
            _chatClosedDateTime = chatIn.ChatClosedDateTime;
            _unreadByResidentCount = chatIn.UnreadByResidentCount;

            var messages = ChatMessageViewModelObservableCollection;
            foreach (var chatMessage in (chatIn.ChatMessageList ?? Enumerable.Empty<ChatMessage>()).OrderBy(m => m.ChatMessageID))
            {
                if (messages.Any(m => m.ChatMessageID == chatMessage.ChatMessageID))
                {
                    continue;
                }
                var index = messages.TakeWhile(m => m.ChatMessageID < chatMessage.ChatMessageID).Count();
                messages.Insert(index, new ChatMessageViewModel(chatMessage));
            }
            for (int i = 0; i < messages.Count; i++)
            {
                messages[i].IsFirstMessage = i == 0;
                messages[i].IsNewDate = i == 0 || messages[i - 1].SavedTimestamp.Date != messages[i].SavedTimestamp.Date;
            }

            BroadcastChanges();
        }

        public void BroadcastChanges()
        {
            OnPropertyChanged(null);
        }
    }
}
