/*
 * Returns what starting a payment takes: a script URL and content type, an external payment order
 * ID, reload and complete URLs, and URL prefixes listed for external launch.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class InitializePaymentResponse : Response
    {
        /// <summary>
        /// The constructor sets only Result, so this flag defaults to false and every string and
        /// the list default to null.
        /// </summary>
        [DataMember]
        public bool IsAlreadyPaid { get; set; }

        [DataMember]
        public string JavaScriptSourceUrl { get; set; }

        [DataMember]
        public string JavaScriptContentType { get; set; }

        [DataMember]
        public string PaymentOrderExternalID { get; set; }

        [DataMember]
        public string PaymentUrlReload { get; set; }

        [DataMember]
        public string PaymentUrlComplete { get; set; }

        [DataMember]
        public List<string> ExternalLaunchUrlPrefixList { get; set; }

        public InitializePaymentResponse()
        {
            Result = new Result();
        }
    }
}
