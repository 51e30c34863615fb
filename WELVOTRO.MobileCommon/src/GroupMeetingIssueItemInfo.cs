using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// An issue item that takes part in a group meeting.
    /// </summary>
    [DataContract]
    public class GroupMeetingIssueItemInfo
    {
        public GroupMeetingIssueItemInfo(int issueID, string issueItemID)
        {
            IssueID = issueID;
            IssueItemID = issueItemID;
        }

        [DataMember]
        public int IssueID { get; set; }

        [DataMember]
        public string IssueItemID { get; set; }
    }
}
