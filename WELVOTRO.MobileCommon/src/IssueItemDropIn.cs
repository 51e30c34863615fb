using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemDropIn
    {
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        /// <summary>
        /// When the resident joined the queue.
        /// </summary>
        [DataMember]
        public DateTime CreatedTimestamp { get; set; }

        [DataMember]
        public DateTime SavedTimestamp { get; set; }

        /// <summary>
        /// The status string arrives with three bools, which can be tested instead of comparing the
        /// string.
        /// </summary>
        [DataMember]
        public string DropInStatus { get; set; }

        [DataMember]
        public bool DropInStatusIsMeetingStarted { get; set; }

        [DataMember]
        public bool DropInStatusIsMeetingHandled { get; set; }

        [DataMember]
        public bool DropInStatusIsCancelledByResident { get; set; }

        /// <summary>
        /// Nullable, while TimeLeftInQueueMinutes is a plain int that reads as 0 when unset.
        /// </summary>
        [DataMember]
        public int? PositionInQueue { get; set; }

        [DataMember]
        public int TimeLeftInQueueMinutes { get; set; }

        [DataMember]
        public string MeetingResourceName { get; set; }

        [DataMember]
        public DateTime? MeetingStartedDateTime { get; set; }

        /// <summary>
        /// Nullable like MeetingStartedDateTime; both stay null until the server sets them.
        /// </summary>
        [DataMember]
        public DateTime? MeetingStartsSoonNotificationDateTime { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
