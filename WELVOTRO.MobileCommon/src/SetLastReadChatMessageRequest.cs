/*
 * Request recording the last chat message read for an issue item, within a group meeting when
 * GroupMeetingID is set.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetLastReadChatMessageRequest
    {
        [DataMember(Name = "_1")]
        public int IssueItemID { get; set; }

        [DataMember(Name = "_2")]
        public int LastReadChatMessageID { get; set; }

        [DataMember(Name = "_3")]
        public int? GroupMeetingID { get; set; }
    }
}
