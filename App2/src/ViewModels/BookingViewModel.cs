using System;
using MvvmHelpers;
using _WELVOTRO.MobileCommon;
using App2.Managers;

namespace App2.ViewModels
{
    /// <summary>
    /// One booking as BookingPage shows it: time, unit, status, the video meeting's time window,
    /// cancel and reschedule, the chat and the payment row. The time-dependent parts are
    /// re-announced by BroadcastTimedependantChanges.
    /// </summary>
    public class BookingViewModel : BaseViewModel
    {
        private bool _userDidTryToEnterThisVideoMeeting;

        public BookingViewModel(IssueItemBooking issueItemBooking, Issue issue)
        {
            IssueItemBooking = issueItemBooking;
            Issue = issue;
            Header = issue?.Header;
            Unit = AppHelper.GetUnit(issueItemBooking.Booking.UnitID);
            PaymentViewModel = new PaymentViewModel(issueItemBooking, Unit);
            ChatViewModel = App.Current.IssueManager.GetChatViewModel(issueItemBooking.IssueItemID);
        }

        public IssueItemBooking IssueItemBooking { get; }

        public Issue Issue { get; }

        public Unit Unit { get; }

        public PaymentViewModel PaymentViewModel { get; }

        public ChatViewModel ChatViewModel { get; }

        public bool HasUnit => Unit != null;

        public string UnitName => Unit?.UnitName ?? "";

        public bool IsVirtual => IssueItemBooking.Booking.IsVirtual;

        public bool IsGroupBooking => !string.IsNullOrEmpty(IssueItemBooking.GroupOpenTokenSessionID);

        public TimeTypeMap TimeTypeMap => AppHelper.GetTimeTypeMap(IsVirtual, IssueItemBooking.Booking.SourceTimeTypeName);

        public string StartTimeText => AppHelper.FormatDateTimeBooking(IssueItemBooking.Booking.StartTime);

        public bool IsPassed => IssueItemBooking.Booking.EndTime < DateTime.Now;

        public string TimeToText => IssueItemBooking.IsCancelled || IssueItemBooking.Booking.StartTime <= DateTime.Now ? "" : "Om " + AppHelper.TimeTo(IssueItemBooking.Booking.StartTime);

        public string StatusText
        {
            get
            {
                if (IssueItemBooking.BookingStatus == (int)eIssueBookingStatus.CancelledByResident)
                    return "Avbokad av dig";
                if (IssueItemBooking.BookingStatus == (int)eIssueBookingStatus.CancelledByHealthCare)
                    return "Avbokad av vårdgivaren";
                if (IssueItemBooking.IsCancelled)
                    return "Avbokad";
                if (IsPassed)
                    return "Tiden har passerat";
                if (IssueItemBooking.Booking.IsCheckedIntoSourceSystem)
                    return "Incheckad";
                if (IssueItemBooking.BookingStatus == (int)eIssueBookingStatus.BookedByHealthCare)
                    return "Bokad av vårdgivaren";
                return "Bokad";
            }
        }

        /// <summary>
        /// A booking can be cancelled or moved only while it stands and has not started; a group
        /// meeting's time is not the resident's to move.
        /// </summary>
        public bool CanMeetingBeCancelled => !IssueItemBooking.IsCancelled && IssueItemBooking.IsActiveBooking && IssueItemBooking.Booking.StartTime > DateTime.Now;

        public bool CanMeetingBeRescheduled => CanMeetingBeCancelled && !IsGroupBooking;

        /// <summary>
        /// A video booking's button starts the meeting (or says why it can't); another booking's
        /// button shows its unit.
        /// </summary>
        public bool ActionButtonIsEnabled => IsVirtual ? !IssueItemBooking.IsCancelled : HasUnit;

        public string ActionButtonText => IsVirtual ? "Starta videomöte" : "Visa vårdenhet";

        /// <summary>
        /// The meeting opens VirtualMeetingAvailableWithinMinutesBeforeAndAfter minutes before its
        /// start and closes as long after its end.
        /// </summary>
        public (bool isPossible, string errTitle, string errMsg) IsVirtualMeetingPossibleToStart
        {
            get
            {
                var within = App.Current.Settings.VirtualMeetingAvailableWithinMinutesBeforeAndAfter;

                if (IssueItemBooking.IsCancelled || !IssueItemBooking.IsActiveBooking)
                    return (false, "Mötet är avbokat", "Det går inte att ansluta till ett avbokat möte.");
                if (!AppHelper.NowIsGreaterThanMinTime(IssueItemBooking.Booking.StartTime))
                    return (false, "Mötet har inte börjat", $"Du kan ansluta till mötet tidigast {within} minuter före starttiden.");
                if (!AppHelper.NowIsLessThanMaxTime(IssueItemBooking.Booking.EndTime))
                    return (false, "Mötet är slut", "Tiden för mötet har passerat.");
                return (true, null, null);
            }
        }

        /// <summary>
        /// Set when the resident has already tried to join this meeting; the connection problems
        /// link is offered from then on.
        /// </summary>
        public bool UserDidTryToEnterThisVideoMeeting
        {
            get => _userDidTryToEnterThisVideoMeeting;
            set => SetProperty(ref _userDidTryToEnterThisVideoMeeting, value, onChanged: () => OnPropertyChanged(nameof(ShowConnectionProblems)));
        }

        public bool ShowConnectionProblems =>
            IsVirtual && UserDidTryToEnterThisVideoMeeting &&
            !string.IsNullOrWhiteSpace(AppHelper.ValueForKey(App.Current.Settings.SettingList, "CONNECTIONPROBLEMSURL"));

        /// <summary>
        /// A manager for moving this booking: its unit and the resident are fixed, the time is
        /// chosen on BookingCreateTimePage.
        /// </summary>
        public BookingManager GetBookingManager()
        {
            return new BookingManager(IssueItemBooking)
            {
                BookingInfo = new BookingInfo
                {
                    IssueID = Issue?.IssueID,
                    PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                    AgentID = App.Current.ResidentProfileLoggedIn.PersonalNumber,
                    UnitID = IssueItemBooking.Booking.UnitID.GetValueOrDefault(),
                    Header = Issue?.Header,
                }
            };
        }

        public void BroadcastTimedependantChanges()
        {
            OnPropertyChanged(nameof(TimeToText));
            OnPropertyChanged(nameof(StatusText));
            OnPropertyChanged(nameof(CanMeetingBeCancelled));
            OnPropertyChanged(nameof(CanMeetingBeRescheduled));
        }
    }
}
