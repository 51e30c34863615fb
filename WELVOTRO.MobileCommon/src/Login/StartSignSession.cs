/*
 * Same shape as StartLoginSession but keyed by SignSessionID, holding the ID, auto-start token, QR
 * code and status of a starting sign session.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Login
{
    [DataContract]
    public class StartSignSession
    {
        [DataMember]
        public string SignSessionID { get; set; }

        [DataMember]
        public string AutoStartToken { get; set; }

        [DataMember]
        public string QRCode { get; set; }

        [DataMember]
        public SessionStatus SessionStatus { get; set; }

    }

}
