using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks whether a test kit number can be used; an unusable number comes back as LogicalError
    /// with the reason in ResultText.
    /// </summary>
    [DataContract]
    public class CheckTestkitNumberRequest
    {
        [DataMember]
        public string TestkitNumber { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
