/*
 * Request marking one message, by its ID, as read for the user with this personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetMessageReadRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int MessageID { get; set; }

    }

}
