/*
 * Holds the display state of a payment receipt for one booking, filled from a payment and a visit
 * registration by Update. Update writes each field through its setter so bindings are notified.
 * Setters also raise the derived properties that read those fields: IsRepaid, ShowWarningText and
 * the name color. The computed getters read Payment and IssueItemBooking directly, so they give
 * results only after Update has run with a booking.
 */
using System;
using _WELVOTRO.MobileCommon;
using MvvmHelpers;
using Xamarin.Forms;

namespace App2.ViewModels
{
    public class PaymentReceiptViewModel : BaseViewModel
    {
        private DateTime? _updatedTimestamp;
        private Payment _payment;
        private string _amountText;
        private string _createdByResidentName;
        private bool _isCreatedByAgent;
        private string _sourceCounterID;
        private string _sourceReceiptID;
        private string _sourceRegistrationDocumentID;
        private IssueItemBooking _issueItemBooking;
        /// <summary>
        /// The profile this receipt is for. A visit registered by any other profile counts as
        /// created by an agent.
        /// </summary>
        private int _subjectResidentProfileID;
        private bool _isBusySharing;
        private string _issueItemBookingID;
        private string _warningText;
        private string _repaidText;

        /// <summary>
        /// Stores only the subject and booking IDs. Every other field stays unset until Update
        /// runs.
        /// </summary>
        public PaymentReceiptViewModel(int subjectResidentProfileID, string issueItemBookingID)
        {
            this._subjectResidentProfileID = subjectResidentProfileID;
            this._issueItemBookingID = issueItemBookingID;
        }

        public DateTime? UpdatedTimestamp
        {
            get
            {
                return this._updatedTimestamp;
            }
            set
            {
                this._updatedTimestamp = value;
                OnPropertyChanged("UpdatedTimestamp");
            }
        }

        public string AmountText
        {
            get
            {
                return this._amountText;
            }
            set
            {
                this._amountText = value;
                OnPropertyChanged(nameof(AmountText));
            }
        }

        public string RepaidText
        {
            get
            {
                return this._repaidText;
            }
            set
            {
                this._repaidText = value;
                OnPropertyChanged(nameof(RepaidText));
                // IsRepaid reads _repaidText, so it is raised whenever the text changes.
                OnPropertyChanged(nameof(IsRepaid));
            }
        }

        /// <summary>
        /// True only when the payment's status is Refunded and a non-blank repaid text exists. Both
        /// setters that feed it raise it.
        /// </summary>
        public bool IsRepaid
        {
            get
            {
                return this._payment.PaymentStatus == (int)Payment.PaymentStatusEnum.Refunded
                    && !string.IsNullOrWhiteSpace(this._repaidText);
            }
        }

        public string IssueItemBookingID
        {
            get
            {
                return this._issueItemBookingID;
            }
        }

        public string PaymentInstrumentAsString
        {
            get
            {
                // A zero amount shows no instrument. The two known instrument codes map to fixed
                // labels, and any other value maps to an unknown label.
                if (Payment.Amount == 0)
                {
                    return "";
                }

                if (Payment.PaymentInstrument == (int)Payment.PaymentInstrumentEnum.CreditCard)
                {
                    return "Swedbank pay - Kort";
                }

                if (Payment.PaymentInstrument == (int)Payment.PaymentInstrumentEnum.Swish)
                {
                    return "Swedbank pay - Swish";
                }

                return "Okänd";
            }
        }

        public string CreatedByResidentName
        {
            get
            {
                return this._createdByResidentName;
            }
            set
            {
                this._createdByResidentName = value;
                OnPropertyChanged("CreatedByResidentName");
            }
        }

        public Color CreatedByResidentNameTextColor
        {
            get
            {
                // Agent-created receipts use the Agent resource color and all others black. The
                // IsCreatedByAgent setter raises this property.
                return this.IsCreatedByAgent ? (Color)Application.Current.Resources["Agent"] : Color.Black;
            }
        }


        public bool IsCreatedByAgent
        {
            get
            {
                return this._isCreatedByAgent;
            }
            set
            {
                this._isCreatedByAgent = value;
                OnPropertyChanged("IsCreatedByAgent");
                OnPropertyChanged("CreatedByResidentNameTextColor");
            }
        }

        public string SourceCounterID
        {
            get
            {
                return this._sourceCounterID;
            }
            set
            {
                this._sourceCounterID = value;
                OnPropertyChanged("SourceCounterID");
            }
        }

        public string SourceRegistrationDocumentID
        {
            get
            {
                return this._sourceRegistrationDocumentID;
            }
            set
            {
                this._sourceRegistrationDocumentID = value;
                OnPropertyChanged("SourceRegistrationDocumentID");
            }
        }

        public string SourceReceiptID
        {
            get
            {
                return this._sourceReceiptID;
            }
            set
            {
                this._sourceReceiptID = value;
                OnPropertyChanged("SourceReceiptID");
            }
        }

        public IssueItemBooking IssueItemBooking
        {
            get
            {
                return this._issueItemBooking;
            }
            set
            {
                this._issueItemBooking = value;
                OnPropertyChanged("IssueItemBooking");
            }
        }

        public string SubTitle
        {
            get
            {
                string text;
                // Virtual bookings show only the payment title. Otherwise an amount above zero
                // gives the combined payment-and-check-in title, and zero gives check-in alone.
                if (IssueItemBooking.Booking.IsVirtual)
                {
                    text = "Betalning";
                }
                else if (Payment.Amount > 0)
                {
                    text = "Betalning och incheckning";
                }
                else
                {
                    text = "Incheckning";
                }

                return text;
            }
        }

        /// <summary>
        /// Refreshes every field from the new data. For the timestamp and the name it prefers the
        /// payment and falls back to the visit registration.
        /// </summary>
        public void Update(Payment payment, string receiptAmountText, VisitRegistration visitRegistration, IssueItemBooking issueItemBooking, string warningText, string receiptRepaidText)
        {
            this.WarningText = warningText;
            this.AmountText = receiptAmountText;
            this.RepaidText = receiptRepaidText;

            // If the payment or its timestamp is null, the visit's timestamp is used; if both are
            // null, the result is null.
            this.UpdatedTimestamp = payment?.PaymentOrderExternalUpdatedTimestamp ?? visitRegistration?.UpdatedTimestamp;
            this.CreatedByResidentName = payment?.CreatedByResidentName ?? visitRegistration?.RegisteredByResidentName;

            // Example: with subject 42, a visit registered by profile 7 gives true. A visit
            // registered by 42, or with no registering profile, gives false unless the payment
            // itself is flagged as agent-created.
            bool isCreatedByAgent = payment?.IsCreatedByAgent == true || (visitRegistration?.RegisteredByResidentProfileID != null && visitRegistration.RegisteredByResidentProfileID != this._subjectResidentProfileID);

            this.IsCreatedByAgent = isCreatedByAgent;
            this.SourceCounterID = visitRegistration?.SourceCounterID;
            this.SourceReceiptID = visitRegistration?.SourceReceiptID;
            this.SourceRegistrationDocumentID = visitRegistration?.SourceRegistrationDocumentID;

            // Sharing state is cleared on every refresh.
            this.IsBusySharing = false;
            this.IssueItemBooking = issueItemBooking;
            // Payment is set last and replaced by an empty Payment when null, so getters that read
            // Payment find an object. Its setter re-raises IsRepaid with the new status.
            this.Payment = payment ?? new Payment();
        }

        public string WarningText
        {
            get
            {
                return this._warningText;
            }
            set
            {
                this._warningText = value;
                OnPropertyChanged(nameof(WarningText));
                OnPropertyChanged(nameof(ShowWarningText));
            }
        }

        public bool ShowWarningText
        {
            get
            {
                // Shown only for non-blank warning text.
                return !string.IsNullOrWhiteSpace(_warningText);
            }
        }

        public bool IsBusySharing
        {
            get
            {
                return this._isBusySharing;
            }
            set
            {
                this._isBusySharing = value;
                OnPropertyChanged(nameof(IsBusySharing));
            }
        }

        public bool IsCheckedIn
        {
            get
            {
                // Checked in when the visit has a registration document ID, or when the booking
                // reports check-in in the source system.
                return SourceRegistrationDocumentID != null || IssueItemBooking.Booking.IsCheckedIntoSourceSystem;
            }
        }

        public Payment Payment
        {
            get
            {
                return this._payment;
            }
            set
            {
                this._payment = value;
                OnPropertyChanged("Payment");
                OnPropertyChanged(nameof(IsRepaid));
            }
        }
    }
}
