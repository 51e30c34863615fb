/*
 * Asks for the fee and payment details of one issue item for a given PersonalNumber.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetFeeAndPaymentInfoRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
