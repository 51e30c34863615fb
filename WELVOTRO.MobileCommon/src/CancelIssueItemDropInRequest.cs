/*
 * Request body that cancels a drop-in visit, named by issue item ID and issue ID, for a resident's
 * personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class CancelIssueItemDropInRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int IssueID { get; set; }
    }
}
