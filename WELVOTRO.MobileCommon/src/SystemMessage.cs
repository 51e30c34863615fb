/*
 * A message with a numeric type, a text and a title, sent under the keys _1 to _3.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SystemMessage
    {
        [DataMember(Name = "_1")]
        public int SystemMessageType { get; set; }

        [DataMember(Name = "_2")]
        public string SystemMessageText { get; set; }

        [DataMember(Name = "_3")]
        public string SystemMessageTitle { get; set; }
    }

}
