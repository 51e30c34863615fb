using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemDropInResponse : Response
    {
        [DataMember]
        public int IssueID { get; set; }

        /// <summary>
        /// IssueID is always present as an int, but IssueItemID may be null.
        /// </summary>
        [DataMember]
        public int? IssueItemID { get; set; }

        [DataMember]
        public int TimeLeftInQueueMinutes { get; set; }

        [DataMember]
        public int? PositionInQueue { get; set; }

        public IssueItemDropInResponse()
        {
            Result = new Result();
        }
    }
}
