using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveIssueItemContractRequest
    {
        [DataMember]
        public int? GivenOfferID { get; set; }

        [DataMember]
        public IssueItemContract IssueItemContract { get; set; }

        [DataMember]
        public string Signature { get; set; }

        [DataMember]
        public string CertificateStatus { get; set; }

        /// <summary>
        /// As on MakeBookingRequest, null when the sender gives none; every member here is nullable
        /// or a reference, so missing ones arrive null.
        /// </summary>
        [DataMember]
        public Guid? SaveGUID { get; set; }

        [DataMember]
        public string IssueHeader { get; set; }

        [DataMember]
        public int? OfferID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
