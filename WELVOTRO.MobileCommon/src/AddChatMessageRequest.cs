/*
 * Request body that adds a chat message, with an optional attachment list, to an issue item.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AddChatMessageRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public List<ChatMessageAttachment> ChatMessageAttachmentList { get; set; }

        /// <summary>
        /// Flags a message written during a video meeting.
        /// </summary>
        [DataMember]
        public bool IsCreatedInVideoMeeting { get; set; }

        /// <summary>
        /// Nullable, so a message can be sent without a group meeting ID.
        /// </summary>
        [DataMember]
        public int? GroupMeetingID { get; set; }
    }
}
