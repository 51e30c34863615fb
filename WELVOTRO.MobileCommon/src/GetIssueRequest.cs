/*
 * Asks for one issue by IssueID, sent together with a PersonalNumber.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueRequest
    {
        [DataMember]
        public int IssueID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
