/*
 * Data returned when a login session starts: its ID, the auto-start token and QR code for the
 * client, and a status.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Login
{
    [DataContract]
    public class StartLoginSession
    {
        [DataMember]
        public string LoginSessionID { get; set; }

        [DataMember]
        public string AutoStartToken {get;set;}

        [DataMember]
        public string QRCode { get; set; }

        [DataMember]
        public SessionStatus SessionStatus { get; set; }
    }
}
