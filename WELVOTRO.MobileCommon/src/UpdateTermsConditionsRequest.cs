/*
 * Request carrying a personal number and an optional external terms and conditions version.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateTermsConditionsRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int? ExternalSystemTermsConditionsVersion { get; set; }
    }
}
