/*
 * A code and message pair that reports a session's state, shared by the login and sign session
 * contracts.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Login
{
    [DataContract]
    public class SessionStatus 
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

}
