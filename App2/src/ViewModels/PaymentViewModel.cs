/*
 * Holds the payment row's state and derives the row's text and tap rules from it. Four values make
 * up the state (busy flag, page state, amount, paid-or-checked-in), and each setter calls
 * OnStateChanged, because the derived properties have no setters that could raise their own
 * change. UpdateFromReceipt fills the receipt view model before switching to ReceiptInfo, so the
 * row turns to the receipt only after the receipt holds data. GetCheckInPaymentStatus reads the
 * booking fresh on each call instead of using the stored state.
 */
using System;
using MvvmHelpers;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// The fee, payment and check-in row of a booking. BookingPage fetches the state and sets it
    /// here; the receipt comes from UpdateFromReceipt.
    /// </summary>
    public class PaymentViewModel : BaseViewModel
    {
        private readonly IssueItemBooking _issueItemBooking;
        private readonly Unit _unit;
        private bool _paymentIsBusy;
        /// <summary>
        /// The row reads "Hämtar betalningsinformation..." and can't be tapped until BookingPage
        /// sets another state.
        /// </summary>
        private BookingPagePaymentState _bookingPagePaymentState = BookingPagePaymentState.FetchingPaymentInfo;
        private int _amount;
        private bool _isPaidAndOrCheckedIn;

        public PaymentViewModel(IssueItemBooking issueItemBooking, Unit unit)
        {
            _issueItemBooking = issueItemBooking;
            _unit = unit;
            // Made once per booking and refilled in place by UpdateFromReceipt;
            // App.Current.ResidentProfile must already be set when the row is built.
            PaymentReceiptViewModel = new PaymentReceiptViewModel(App.Current.ResidentProfile.ResidentProfileID, issueItemBooking.IssueItemID);
        }

        public PaymentReceiptViewModel PaymentReceiptViewModel { get; }

        /// <summary>
        /// Only units that take payment and check-in through the app, and only for a booking that
        /// still stands.
        /// </summary>
        public bool PaymentAndCheckInIsPossible => _unit?.PaymentAndCheckInIsPossible == true && !_issueItemBooking.IsCancelled;

        public bool PaymentIsBusy
        {
            get => _paymentIsBusy;
            // OnStateChanged runs only when the value actually changes, as SetProperty skips equal
            // values.
            set => SetProperty(ref _paymentIsBusy, value, onChanged: OnStateChanged);
        }

        public BookingPagePaymentState BookingPagePaymentState
        {
            get => _bookingPagePaymentState;
            set => SetProperty(ref _bookingPagePaymentState, value, onChanged: OnStateChanged);
        }

        /// <summary>
        /// In hundredths of a krona; 0 means check-in without payment.
        /// </summary>
        public int Amount
        {
            get => _amount;
            // Only read for the FeeInfo text; a negative amount falls through to the no-fee text
            // like 0.
            set => SetProperty(ref _amount, value, onChanged: OnStateChanged);
        }

        public bool IsPaidAndOrCheckedIn
        {
            get => _isPaidAndOrCheckedIn;
            // Only UpdateFromReceipt sets this, so it stays false until a receipt arrives.
            private set => SetProperty(ref _isPaidAndOrCheckedIn, value, onChanged: OnStateChanged);
        }

        /// <summary>
        /// The row can be tapped: to pay or check in, or to see the receipt.
        /// </summary>
        public bool ButtonInteractionIsPossible =>
            !PaymentIsBusy &&
            (BookingPagePaymentState == BookingPagePaymentState.FeeInfo || BookingPagePaymentState == BookingPagePaymentState.ReceiptInfo);

        public bool FetchingPaymentInfoFailed => BookingPagePaymentState == BookingPagePaymentState.FetchingPaymentInfoError;

        public string PaymentText
        {
            get
            {
                switch (BookingPagePaymentState)
                {
                    case BookingPagePaymentState.FetchingPaymentInfo:
                        return "Hämtar betalningsinformation...";
                    case BookingPagePaymentState.FetchingPaymentInfoError:
                        return "Kunde inte hämta betalningsinformation.";
                    case BookingPagePaymentState.FeeInfo:
                        // For example, Amount 0 on a virtual booking gives "Ingen avgift", and on
                        // one that is not virtual gives "Ingen avgift. Checka in".
                        if (Amount > 0)
                            return "Avgift " + AppHelper.AmountFormat(Amount) + ". Betala och checka in";
                        return _issueItemBooking.Booking.IsVirtual ? "Ingen avgift" : "Ingen avgift. Checka in";
                    case BookingPagePaymentState.ReceiptInfo:
                        return (IsPaidAndOrCheckedIn ? "Incheckad. " : "") + "Visa kvittens";
                    // Any state not listed above, not only one named for on-site payment, ends up
                    // with this text.
                    default:
                        return "Betalning och incheckning görs på plats.";
                }
            }
        }

        /// <summary>
        /// Whether a tap on the row may start a payment or check-in now, and the message otherwise.
        /// </summary>
        public (bool ButtonInteractionIsPossible, string ErrTitle, string ErrMsg) GetCheckInPaymentStatus()
        {
            // Checked before the end time, so a cancelled booking that has also ended reports the
            // cancellation.
            if (_issueItemBooking.IsCancelled)
            {
                return (false, "Bokningen är avbokad", "Det går inte att betala eller checka in på en avbokad tid.");
            }

            // Compared with the local clock at the moment of the tap, so a booking whose end time
            // passed a minute ago is refused even if the row still shows FeeInfo.
            if (_issueItemBooking.Booking.EndTime < DateTime.Now)
            {
                return (false, "Tiden har passerat", "Det går inte längre att betala eller checka in på denna tid.");
            }

            return (true, null, null);
        }

        public void UpdateFromReceipt(Payment payment, string receiptAmountText, VisitRegistration visitRegistration, IssueItemBooking issueItemBooking, string receiptWarningText, bool isCheckedInFocus, string receiptRepaidText)
        {
            PaymentReceiptViewModel.Update(payment, receiptAmountText, visitRegistration, issueItemBooking, receiptWarningText, receiptRepaidText);
            // Set before the state so that PaymentText already includes "Incheckad." when
            // ReceiptInfo is raised.
            IsPaidAndOrCheckedIn = isCheckedInFocus;
            BookingPagePaymentState = BookingPagePaymentState.ReceiptInfo;
        }

        private void OnStateChanged()
        {
            OnPropertyChanged(nameof(ButtonInteractionIsPossible));
            OnPropertyChanged(nameof(FetchingPaymentInfoFailed));
            OnPropertyChanged(nameof(PaymentText));
        }
    }
}
