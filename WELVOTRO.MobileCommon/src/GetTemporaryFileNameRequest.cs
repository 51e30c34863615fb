/*
 * Asks for a temporary file name for FileGuid, optionally tied to a group meeting.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetTemporaryFileNameRequest
    {
        [DataMember]
        public string FileGuid { get; set; }

        [DataMember]
        public int? GroupMeetingID { get; set; }
    }
}
