/*
 * Reply to starting a signing, wrapping a StartSignSession with its ID, token, QR code and status.
 */
using _WELVOTRO.MobileCommon.Login;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StartSignSessionResponse : Response
    {
        [DataMember]
        public StartSignSession StartSignSession { get; set; }
    }
}
