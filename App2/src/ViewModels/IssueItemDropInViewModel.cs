using System;
using MvvmHelpers;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// A drop-in queue entry, kept by IssueManager and updated in place from the issue, from the
    /// live queue events and from the drop-in page's own queue polls. The status flags follow
    /// DropInStatus ("InQueue", "Taken", "MeetingStarted", "MeetingHandled",
    /// "CancelledByResident"); a new entry, not yet saved, has an empty status.
    /// </summary>
    public class IssueItemDropInViewModel : BaseViewModel
    {
        private string _dropInStatus;
        private int? _positionInQueue;
        private int _timeLeftInQueueMinutes;
        private string _meetingResourceName;
        private DateTime? _meetingStartedDateTime;
        private DateTime? _meetingStartsSoonNotificationDateTime;

        /// <summary>
        /// A new entry, filled in by the caller, before the resident has joined the queue.
        /// </summary>
        public IssueItemDropInViewModel()
        {
        }

        public IssueItemDropInViewModel(IssueItemDropIn issueItemDropIn)
        {
            Update(issueItemDropIn);
        }

        public string IssueItemID { get; private set; }

        public int? IssueID { get; set; }

        public string PersonalNumber { get; set; }

        public int? OfferID { get; set; }

        public int? GivenOfferID { get; set; }

        public int? BehaviourNodeID { get; set; }

        public int? ProductID { get; set; }

        public int? UnitID { get; set; }

        public string IssueHeader { get; set; }

        public string Description { get; set; }

        public DateTime EventDate { get; set; }

        public DateTime CreatedTimestamp { get; private set; }

        public DateTime SavedTimestamp { get; private set; }

        /// <summary>
        /// When the queue fields were last known to be fresh: from the issue or a live queue event.
        /// </summary>
        public DateTime DropInQueueUpdateTimestamp { get; set; }

        public string DropInStatus
        {
            get => _dropInStatus;
            set => SetProperty(ref _dropInStatus, value);
        }

        public int? PositionInQueue
        {
            get => _positionInQueue;
            set => SetProperty(ref _positionInQueue, value);
        }

        public int TimeLeftInQueueMinutes
        {
            get => _timeLeftInQueueMinutes;
            set => SetProperty(ref _timeLeftInQueueMinutes, value);
        }

        public string MeetingResourceName
        {
            get => _meetingResourceName;
            set => SetProperty(ref _meetingResourceName, value);
        }

        public DateTime? MeetingStartedDateTime
        {
            get => _meetingStartedDateTime;
            set => SetProperty(ref _meetingStartedDateTime, value);
        }

        public DateTime? MeetingStartsSoonNotificationDateTime
        {
            get => _meetingStartsSoonNotificationDateTime;
            set => SetProperty(ref _meetingStartsSoonNotificationDateTime, value);
        }

        /// <summary>
        /// Staff have begun working with the entry; the resident still waits but may not leave.
        /// </summary>
        public bool DropInStatusIsTaken => DropInStatus == "Taken";

        public bool DropInStatusIsMeetingStarted => DropInStatus == "MeetingStarted";

        public bool DropInStatusIsMeetingHandled => DropInStatus == "MeetingHandled";

        public bool DropInStatusIsCancelledByResident => DropInStatus == "CancelledByResident";

        public bool ResidentIsInQueue => DropInStatus == "InQueue" || DropInStatusIsTaken;

        public void Update(IssueItemDropIn issueItemDropIn)
        {
            IssueItemID = issueItemDropIn.IssueItemID;
            UnitID = issueItemDropIn.UnitID;
            CreatedTimestamp = issueItemDropIn.CreatedTimestamp;
            SavedTimestamp = issueItemDropIn.SavedTimestamp;
            DropInQueueUpdateTimestamp = DateTime.Now;
            DropInStatus = issueItemDropIn.DropInStatus;
            PositionInQueue = issueItemDropIn.PositionInQueue;
            TimeLeftInQueueMinutes = issueItemDropIn.TimeLeftInQueueMinutes;
            MeetingResourceName = issueItemDropIn.MeetingResourceName;
            MeetingStartedDateTime = issueItemDropIn.MeetingStartedDateTime;
            MeetingStartsSoonNotificationDateTime = issueItemDropIn.MeetingStartsSoonNotificationDateTime;
            OnPropertyChanged(null);
        }
    }
}
