/*
 * Result of a signing session: its ID and type, the signature string, the certificate status and a
 * SessionStatus.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Login
{
    [DataContract]
    public class SignSession
    {
        /// <summary>
        /// The members have no Name, so the property names are the wire names.
        /// </summary>
        [DataMember]
        public string SignSessionID { get; set; }

        [DataMember]
        public int SignSessionType { get; set; }

        [DataMember]
        public string Signature { get; set; }

        [DataMember]
        public string CertificateStatus { get; set; }

        [DataMember]
        public SessionStatus SessionStatus { get; set; }

    }

}
