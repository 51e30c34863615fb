using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemEP
    {
        /// <summary>
        /// An int, unlike the string IssueItemID of the other item kinds.
        /// </summary>
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public DateTime SavedTimestamp { get; set; }

        [DataMember]
        public bool IsUndone { get; set; }

        [DataMember]
        public string OrderStatus { get; set; }

        [DataMember]
        public bool HasLabResult { get; set; }

        /// <summary>
        /// Spelled TimeStamp, as in IssueItemInvitationLetter. The serialized name keeps this
        /// casing.
        /// </summary>
        [DataMember]
        public DateTime? ReadByResidentTimeStamp { get; set; }

        [DataMember]
        public bool HasSendMaterialReminderNotification { get; set; }

        /// <summary>
        /// A plain int, unlike the nullable IssueID and UnitID above.
        /// </summary>
        [DataMember]
        public int EPUnitOfferID { get; set; }

        /// <summary>
        /// A string, so leading zeros or letters survive as sent.
        /// </summary>
        [DataMember]
        public string TestkitNumber { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
