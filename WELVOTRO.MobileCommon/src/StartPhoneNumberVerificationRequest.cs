/*
 * Request that starts phone verification, passing the Android app hash key.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StartPhoneNumberVerificationRequest
    {
        [DataMember]
        public string AndroidAppHashKey { get; set; }
    }
}
