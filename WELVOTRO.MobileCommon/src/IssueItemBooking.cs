/*
 * Holds one booking item of an issue: the Booking, its status and flags, meeting details and its
 * Chat. TemporaryRead is local state left out of serialization.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemBooking
    {
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public Booking Booking { get; set; }

        [DataMember]
        public int BookingStatus { get; set; }

        [DataMember]
        public bool IsCancelled { get; set; }

        [DataMember]
        public bool IsActiveBooking { get; set; }

        [DataMember]
        public bool IsUnread { get; set; }

        [DataMember]
        public string GroupOpenTokenSessionID { get; set; }

        [DataMember]
        public string MeetingCode { get; set; }

        [DataMember]
        public Chat Chat { get; set; }

        /// <summary>
        /// Set on the device when the booking page has been shown; not sent.
        /// </summary>
        [IgnoreDataMember]
        public bool TemporaryRead { get; set; }

        /// <summary>
        /// The badge shows only when IsUnread is true and TemporaryRead is false. A copy fetched
        /// anew starts with TemporaryRead false, and this property has no DataMember, so it is
        /// never sent.
        /// </summary>
        public bool ShowUnreadBadge => IsUnread && !TemporaryRead;
    }
}
