using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// The conversation of one issue item.
    /// </summary>
    [DataContract]
    public class Chat
    {
        [DataMember]
        public int IssueID { get; set; }

        [DataMember]
        public string IssueItemID { get; set; }

        /// <summary>
        /// Set when the chat belongs to a group meeting; its messages then reach every item of the
        /// meeting.
        /// </summary>
        [DataMember]
        public int? GroupMeetingID { get; set; }

        /// <summary>
        /// Only the messages after the LastFetchedChatMessageID asked for.
        /// </summary>
        [DataMember]
        public List<ChatMessage> ChatMessageList { get; set; }

        [DataMember]
        public int TotalMessageCount { get; set; }

        [DataMember]
        public int UnreadByResidentCount { get; set; }

        /// <summary>
        /// Null while nobody at the unit has written in the chat.
        /// </summary>
        [DataMember]
        public int? LastChatMessageCreatedByIdentityID { get; set; }

        /// <summary>
        /// Null while the chat is open for replies.
        /// </summary>
        [DataMember]
        public DateTime? ChatClosedDateTime { get; set; }
    }
}
