/*
 * Request body that deletes several messages at once, listed by ID, for a resident's personal
 * number.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class DeleteAllMessagesRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public List<int> MessageIDList { get; set; }
    }
}
