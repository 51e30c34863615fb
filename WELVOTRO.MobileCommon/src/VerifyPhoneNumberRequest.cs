/*
 * Request carrying the code entered to verify a phone number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class VerifyPhoneNumberRequest
    {
        [DataMember]
        public string VerificationCode { get; set; }

    }

}
