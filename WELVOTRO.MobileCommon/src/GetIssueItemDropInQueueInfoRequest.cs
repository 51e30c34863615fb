/*
 * Asks for the drop-in queue state of one issue item at a given unit and PersonalNumber.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueItemDropInQueueInfoRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
