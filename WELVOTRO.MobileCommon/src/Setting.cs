/*
 * One key and value string pair, serialized under the short names _1 and _2.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Setting
    {
        [DataMember(Name = "_1")]
        public string Key { get; set; }

        [DataMember(Name = "_2")]
        public string Value { get; set; }


    }
}
