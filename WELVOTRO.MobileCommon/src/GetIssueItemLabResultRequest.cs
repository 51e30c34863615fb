using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks for the lab result of a single issue item.
    /// </summary>
    [DataContract]
    public class GetIssueItemLabResultRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }
    }
}
