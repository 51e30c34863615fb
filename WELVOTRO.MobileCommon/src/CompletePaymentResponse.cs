/*
 * Result of completing a payment, with the payment, the visit registration and texts for the
 * receipt amount and a receipt warning. Its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class CompletePaymentResponse : Response
    {
        /// <summary>
        /// One flag covers paid, checked in, or both.
        /// </summary>
        [DataMember]
        public bool IsPaidAndOrCheckedIn { get; set; }

        [DataMember]
        public Payment Payment { get; set; }

        [DataMember]
        public VisitRegistration VisitRegistration { get; set; }

        [DataMember]
        public string ReceiptAmountText { get; set; }

        [DataMember]
        public string ReceiptWarningText { get; set; }

        public CompletePaymentResponse()
        {
            Result = new Result();
        }
    }
}
