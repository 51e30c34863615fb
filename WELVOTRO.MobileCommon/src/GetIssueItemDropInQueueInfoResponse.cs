/*
 * Returns where an issue item stands in a drop-in queue: status text, position, minutes left, and
 * the meeting's resource and start time.
 */
using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueItemDropInQueueInfoResponse : Response
    {
        [DataMember]
        public string DropInStatus { get; set; }

        /// <summary>
        /// This is nullable, unlike TimeLeftInQueueMinutes, which reads 0 when unset.
        /// </summary>
        [DataMember]
        public int? PositionInQueue { get; set; }

        [DataMember]
        public int TimeLeftInQueueMinutes { get; set; }

        [DataMember]
        public string MeetingResourceName { get; set; }

        [DataMember]
        public DateTime? MeetingStartedDateTime { get; set; }

        public GetIssueItemDropInQueueInfoResponse()
        {
            Result = new Result();
        }
    }
}
