/*
 * Describes one issue: header, pathway, offer links, state flags, stop times and a session ID. It
 * also holds one list per kind of issue item: bookings, forms, conversations, invitation letters,
 * EP items, contracts, pregnancy items, drop-ins and information. No constructor fills the lists,
 * and DataContractSerializer skips constructors, so a list the sender leaves out stays null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Issue
    {
        [DataMember]
        public int IssueID { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public Pathway Pathway { get; set; }

        [DataMember]
        public int? OfferID { get; set; }

        [DataMember]
        public int? OfferCollectionID { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public bool IsHot { get; set; }

        [DataMember]
        public bool CanBeStopped { get; set; }

        /// <summary>
        /// Seconds from now to the issue's nearest event; orders the issue list.
        /// </summary>
        [DataMember]
        public int? SmallestTimeDiffFromNowSeconds { get; set; }

        /// <summary>
        /// There are two separate stop times, one for a stop by the resident and one by the system,
        /// and either may be null.
        /// </summary>
        [DataMember]
        public DateTime? StoppedByResidentDateTime { get; set; }

        [DataMember]
        public DateTime? StoppedBySystemDateTime { get; set; }

        [DataMember]
        public string OpenTokenSessionID { get; set; }

        [DataMember]
        public bool BookingsStoredAsRead { get; set; }

        /// <summary>
        /// Items are kept in one list per kind, so code that walks every item of an issue must
        /// visit each list and allow for null.
        /// </summary>
        [DataMember]
        public List<IssueItemBooking> IssueItemBookingList { get; set; }

        [DataMember]
        public List<IssueItemForm> IssueItemFormList { get; set; }

        [DataMember]
        public List<IssueItemConversation2> IssueItemConversation2List { get; set; }

        [DataMember]
        public List<IssueItemInvitationLetter> IssueItemInvitationLetterList { get; set; }

        [DataMember]
        public List<IssueItemEP> IssueItemEPList { get; set; }

        [DataMember]
        public List<IssueItemContract> IssueItemContractList { get; set; }

        [DataMember]
        public List<IssueItemPregnancy> IssueItemPregnancyList { get; set; }

        [DataMember]
        public List<IssueItemDropIn> IssueItemDropInList { get; set; }

        [DataMember]
        public List<IssueItemInformation> IssueItemInformationList { get; set; }
    }
}
