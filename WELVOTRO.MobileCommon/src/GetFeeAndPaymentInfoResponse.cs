/*
 * Returns what is known about paying for one issue item: visit registration, payment, fee and
 * three receipt texts, with Result created in the constructor.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetFeeAndPaymentInfoResponse : Response
    {
        [DataMember]
        public VisitRegistration VisitRegistration { get; set; }

        [DataMember]
        public Payment Payment { get; set; }

        /// <summary>
        /// Null when the booking has no fee information.
        /// </summary>
        [DataMember]
        public Fee Fee { get; set; }

        /// <summary>
        /// The receipt texts arrive as finished strings, separate from Fee.NetAmount in hundredths
        /// of a krona, where 25000 means 250 kronor.
        /// </summary>
        [DataMember]
        public string ReceiptAmountText { get; set; }

        [DataMember]
        public string ReceiptWarningText { get; set; }

        [DataMember]
        public string ReceiptRepaidText { get; set; }

        public GetFeeAndPaymentInfoResponse()
        {
            Result = new Result();
        }
    }
}
