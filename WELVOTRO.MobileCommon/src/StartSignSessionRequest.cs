/*
 * Request that starts a signing with user-visible text, the contract text and an other-device
 * flag.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StartSignSessionRequest
    {
        [DataMember]
        public string UserVisibleData { get; set; }

        [DataMember]
        public string ContractText { get; set; }

        [DataMember]
        public bool IsOtherDevice { get; set; }
    }
}
