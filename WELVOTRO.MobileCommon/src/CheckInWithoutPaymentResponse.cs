/*
 * Result of a check-in without payment, with the visit registration and a receipt amount text. Its
 * constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class CheckInWithoutPaymentResponse : Response
    {
        [DataMember]
        public VisitRegistration VisitRegistration { get; set; }

        [DataMember]
        public string ReceiptAmountText { get; set; }

        public CheckInWithoutPaymentResponse()
        {
            Result = new Result();
        }
    }
}
