/*
 * Reply to starting a login, wrapping a StartLoginSession with its ID, token, QR code and status.
 */
using _WELVOTRO.MobileCommon.Login;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StartLoginSessionResponse : Response
    {
        [DataMember]
        public StartLoginSession StartLoginSession { get; set; }
    }

}
