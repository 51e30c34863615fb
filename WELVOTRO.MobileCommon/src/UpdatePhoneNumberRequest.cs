/*
 * Request setting a new phone number for the given personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdatePhoneNumberRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }
    }

}
