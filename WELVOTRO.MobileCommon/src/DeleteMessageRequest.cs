/*
 * Request body that deletes one message, named by ID, for a resident's personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class DeleteMessageRequest
    {
        [DataMember]
        public int MessageID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
