using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemConversation2
    {
        /// <summary>
        /// A string ID like most item kinds; UnitID may be null.
        /// </summary>
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
