/*
 * Shows one booking's start time and the cancelling terms, and builds its cancel request. The
 * booking passed in must carry a Booking, which every member reads.
 */
using MvvmHelpers;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    public class BookingCancelViewModel : BaseViewModel
    {
        private readonly IssueItemBooking _issueItemBooking;

        public BookingCancelViewModel(IssueItemBooking issueItemBooking)
        {
            _issueItemBooking = issueItemBooking;
        }

        public string StartTime => AppHelper.FormatDateTimeBooking(_issueItemBooking.Booking.StartTime);

        /// <summary>
        /// The units' terms for cancelling, from the setting CANCELBOOKINGINFO; empty hides it.
        /// </summary>
        public string CancelBookingInfo => AppHelper.ValueForKey(App.Current.Settings.SettingList, "CANCELBOOKINGINFO");

        /// <summary>
        /// Cancels for the shown resident (ResidentProfile), whose personal number is sent with the
        /// booking's ID and the reason as given.
        /// </summary>
        public CancelBookingRequest MakeCancelBookingRequest(string cancelReason)
        {
            return new CancelBookingRequest
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                BookingID = _issueItemBooking.Booking.BookingID,
                CancelReason = cancelReason,
            };
        }
    }
}
