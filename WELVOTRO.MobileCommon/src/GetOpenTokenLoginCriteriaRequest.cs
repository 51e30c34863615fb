/*
 * Asks for login criteria for the session named by OpenTokSessionID, where IsGroupMeeting and the
 * optional GroupMeetingID describe a group meeting.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetOpenTokenLoginCriteriaRequest
    {
        [DataMember]
        public string OpenTokSessionID { get; set; }

        [DataMember]
        public bool IsGroupMeeting { get; set; }

        [DataMember]
        public int? GroupMeetingID { get; set; }
    }
}
