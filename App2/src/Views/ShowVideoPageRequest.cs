/*
 * Bundles a chat, unit and issue identifiers, a cancellation flag and meeting details into one
 * settable object.
 */
using System;
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    internal class ShowVideoPageRequest
    {
        public Chat Chat { get; set; }
        public int UnitID { get; set; }
        public int IssueID { get; set; }
        public string IssueItemID { get; set; }
        public bool LinkedBookingIsCancelled { get; set; }
        public string OpenTokenSessionID { get; set; }
        /// <summary>
        /// Nullable, so this and the start time below may be left unset.
        /// </summary>
        public int? GroupMeetingID { get; set; }
        public DateTime? MeetingStartTime { get; set; }
    }
}
