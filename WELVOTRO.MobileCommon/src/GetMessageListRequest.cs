using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks for every message sent to the given person.
    /// </summary>
    [DataContract]
    public class GetMessageListRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
