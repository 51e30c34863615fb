/*
 * Request with a personal number and an IssueItemID that travels as a string here, not as an int.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetReadAssignedPartusUnitTimestampRequest
    {
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

    }
}
