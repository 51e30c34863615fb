using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemInformation
    {
        [DataMember]
        public string IssueItemID { get; set; }

        /// <summary>
        /// Non-nullable, so a missing date reads as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime EventDate { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
