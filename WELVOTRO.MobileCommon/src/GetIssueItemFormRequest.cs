using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks for a submitted form item: the form and the answers saved for it.
    /// </summary>
    [DataContract]
    public class GetIssueItemFormRequest
    {
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
