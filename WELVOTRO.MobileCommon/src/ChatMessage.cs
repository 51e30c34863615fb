/*
 * One chat message with its text, save time, author details, optional unit ID and attachments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class ChatMessage
    {
        [DataMember]
        public int ChatMessageID { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public DateTime SavedTimestamp { get; set; }

        /// <summary>
        /// Holds the author's name and a role number that follows CreatedByInfo.RoleType.
        /// </summary>
        [DataMember]
        public CreatedByInfo CreatedByInfo { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public List<ChatMessageAttachment> ChatMessageAttachmentList { get; set; }
    }
}
