using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class OpenTokenLoginCriteria
    {
        /// <summary>
        /// A number on the wire, not text; 0 when not sent.
        /// </summary>
        [DataMember]
        public int ApiKey { get; set; }

        [DataMember]
        public string Token { get; set; }
    }
}
