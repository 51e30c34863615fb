using _WELVOTRO.MobileCommon.Forms;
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

        [DataMember]
        public int? OfferID { get; set; }

        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string IssueHeader { get; set; }

        /// <summary>
        /// IssueItemID 0 for a new form; the ID of the form item when a submitted form is edited.
        /// </summary>
        [DataMember]
        public FormAnswer FormAnswer { get; set; }
    }
}
