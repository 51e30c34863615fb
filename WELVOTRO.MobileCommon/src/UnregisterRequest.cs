/*
 * Request that unregisters the user with this personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UnregisterRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
