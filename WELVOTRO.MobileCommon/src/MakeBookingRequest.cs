using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class MakeBookingRequest
    {
        /// <summary>
        /// IssueID is nullable, so a request may carry no issue at all, unlike UnitID.
        /// </summary>
        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string SourceID { get; set; }

        /// <summary>
        /// UnitID, StartTime and EndTime are not nullable: left out of the message, they arrive as
        /// 0 and DateTime.MinValue, not null.
        /// </summary>
        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public string SourceTimeTypeID { get; set; }

        [DataMember]
        public string SourceResourceID { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public string PatientReason { get; set; }

        [DataMember]
        public string AgentID { get; set; }

        [DataMember]
        public int? OfferID { get; set; }

        [DataMember]
        public int? GivenOfferID { get; set; }

        [DataMember]
        public int? ProductID { get; set; }

        [DataMember]
        public int? SourceAdapterID { get; set; }

        /// <summary>
        /// Lets the server recognise a booking sent twice.
        /// </summary>
        [DataMember]
        public Guid? SaveGUID { get; set; }

        [DataMember]
        public int? BehaviourNodeID { get; set; }

        [DataMember]
        public int? IssueProcessID { get; set; }
    }
}
