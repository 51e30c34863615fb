using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Payment
    {
        /// <summary>
        /// Values of PaymentStatus beside those in PaymentStatus4US.
        /// </summary>
        public enum PaymentStatusEnum
        {
            Refunded = 8
        }

        /// <summary>
        /// Values of PaymentInstrument.
        /// </summary>
        public enum PaymentInstrumentEnum
        {
            CreditCard = 1,
            Swish = 2
        }

        /// <summary>
        /// 3 is paid and 7 is called out (BookingPage reads them as numbers); see also
        /// PaymentStatus4US and PaymentStatusEnum.
        /// </summary>
        [DataMember]
        public int PaymentStatus { get; set; }

        /// <summary>
        /// In hundredths of a krona.
        /// </summary>
        [DataMember]
        public int Amount { get; set; }

        [DataMember]
        public int PaymentInstrument { get; set; }

        /// <summary>
        /// The checkout's transaction number; null until paid.
        /// </summary>
        [DataMember]
        public long? PaidTransactionNumber { get; set; }

        [DataMember]
        public bool IsCreatedByAgent { get; set; }

        [DataMember]
        public string CreatedByResidentName { get; set; }

        [DataMember]
        public DateTime? PaymentOrderExternalUpdatedTimestamp { get; set; }
    }
}
