using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveFormAnswerRequest
    {
        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? GivenOfferID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }
    }
}
