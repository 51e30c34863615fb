using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Pushed while the resident waits in a drop-in queue; the IDs come as strings.
    /// </summary>
    [DataContract]
    public class IssueItemDropInQueueUpdate
    {
        [DataMember]
        public string IssueID { get; set; }

        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public string DropInState { get; set; }

        [DataMember]
        public int? PositionInQueue { get; set; }

        [DataMember]
        public int TimeLeftInQueueMinutes { get; set; }

        [DataMember]
        public string MeetingResourceName { get; set; }

        [DataMember]
        public DateTime? MeetingStartedDateTime { get; set; }

        [DataMember]
        public DateTime? MeetingStartsSoonNotificationDateTime { get; set; }
    }
}
