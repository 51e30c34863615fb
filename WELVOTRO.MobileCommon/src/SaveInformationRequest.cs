using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveInformationRequest
    {
        /// <summary>
        /// Only BehaviourNodeID is not nullable; left out, it arrives as 0, while the other numbers
        /// arrive null.
        /// </summary>
        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? GivenOfferID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int? OfferID { get; set; }

        /// <summary>
        /// The information step that was read.
        /// </summary>
        [DataMember]
        public int BehaviourNodeID { get; set; }

        [DataMember]
        public string IssueHeader { get; set; }
    }
}
