/*
 * Data contract for an authenticated session: its ID, type and expiry, the user's personal numbers
 * and names, a status and a password flag, plus a helper that builds its cache key.
 */
using System;
using System.Runtime.Serialization;
using System.Data.SqlTypes;

namespace _WELVOTRO.MobileCommon.Login
{
    [DataContract]
    public class LoginSession
    {
        [DataMember]
        public string LoginSessionID { get; set; }

        [DataMember]
        public int LoginSessionType { get; set; }

        [DataMember]
        public DateTime LoginSessionValidUntil { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string PersonalNumberOriginal { get; set; }

        [DataMember]
        public string GivenName { get; set; }

        [DataMember]
        public string Surname { get; set; }

        [DataMember]
        public SessionStatus SessionStatus { get; set; }

        [DataMember]
        public bool SystemPasswordCorrect { get; set; }

        /// <summary>
        /// Concatenates the prefix, api and ID: CacheKey("abc", "web") gives "session_web_abc". A
        /// null argument concatenates as an empty string.
        /// </summary>
        public static string CacheKey(string sessionID, string api)
        {
            return "session_" + api + "_" + sessionID;
        }

    }
}
