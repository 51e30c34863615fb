/*
 * Verification reply carrying the verification time, which is null when no timestamp is sent.
 */
using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class VerifyPhoneNumberResponse : Response
    {
        [DataMember]
        public DateTime? PhoneNumberVerifiedTimestamp { get; set;}
    }
}
