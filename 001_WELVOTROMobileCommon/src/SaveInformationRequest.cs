using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveInformationRequest
    {
        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? GivenOfferID { get; set; }
    }
}
