using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetChatRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public int IssueID { get; set; }

        /// <summary>
        /// -1 when nothing is fetched yet; otherwise only messages with a higher ID are asked for.
        /// </summary>
        [DataMember]
        public int LastFetchedChatMessageID { get; set; }

        [DataMember]
        public int? GroupMeetingID { get; set; }
    }
}
