using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveLabOrderRequest
    {
        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string PostalCode { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string OrderKey { get; set; }

        [DataMember]
        public IssueItemEP IssueItemEP { get; set; }

        /// <summary>
        /// Not nullable: left out, it arrives as DateTime.MinValue; ProductID likewise arrives as
        /// 0.
        /// </summary>
        [DataMember]
        public DateTime TestkitSampleDrawDateTime { get; set; }

        [DataMember]
        public int? GivenOfferID { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public int? OfferID { get; set; }

        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public int? BehaviourNodeID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string IssueHeader { get; set; }
    }
}
