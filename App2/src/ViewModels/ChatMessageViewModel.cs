using System;
using System.Collections.Generic;
using System.Linq;
using MvvmHelpers;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// One message of a chat as a bubble shows it. IsFirstMessage and IsNewDate depend on the
    /// message's place in the chat, so ChatViewModel sets them.
    /// </summary>
    public class ChatMessageViewModel : ObservableObject
    {
        private readonly ChatMessage _chatMessage;

        public ChatMessageViewModel(ChatMessage chatMessage)
        {
            _chatMessage = chatMessage;
            ChatMessageAttachmentList = chatMessage.ChatMessageAttachmentList?.OrderBy(m => m.SortOrder).ToList();
        }

        public int ChatMessageID => _chatMessage.ChatMessageID;
        public string MessageText => _chatMessage.MessageText;
        public DateTime SavedTimestamp => _chatMessage.SavedTimestamp;
        public CreatedByInfo CreatedByInfo => _chatMessage.CreatedByInfo;
        public int? UnitID => _chatMessage.UnitID;

        /// <summary>
        /// The attachments in their SortOrder; one list, so a view bound to it is not rebuilt on every refresh.
        /// </summary>
        public List<ChatMessageAttachment> ChatMessageAttachmentList { get; }

        public bool IsFirstMessage { get; set; }

        /// <summary>
        /// True when the message was saved on another day than the one before it.
        /// </summary>
        public bool IsNewDate { get; set; }

        /// <summary>
        /// Raises a change for every property, so views re-read the time-dependent values.
        /// </summary>
        public void BroadcastChanges()
        {
            OnPropertyChanged(null);
        }
    }
}
