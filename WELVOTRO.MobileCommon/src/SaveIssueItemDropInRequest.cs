using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveIssueItemDropInRequest
    {
        [DataMember]
        public int? GivenOfferID { get; set; }

        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int? OfferID { get; set; }

        /// <summary>
        /// Not nullable, unlike the other IDs: left out of the message, it arrives as 0.
        /// </summary>
        [DataMember]
        public int BehaviourNodeID { get; set; }

        [DataMember]
        public int? ProductID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public string IssueHeader { get; set; }
    }
}
