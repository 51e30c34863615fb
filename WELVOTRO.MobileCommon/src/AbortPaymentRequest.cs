/*
 * Request body that aborts a payment order, named by its external ID, for the resident's personal
 * number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AbortPaymentRequest
    {
        [DataMember]
        public string PaymentOrderExternalID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
