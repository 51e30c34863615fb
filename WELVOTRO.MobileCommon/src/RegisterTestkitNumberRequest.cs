using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Registers the test kit of an ordered lab item and when its sample was taken.
    /// </summary>
    [DataContract]
    public class RegisterTestkitNumberRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public string TestkitNumber { get; set; }

        [DataMember]
        public DateTime SampleDrawDateTime { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
