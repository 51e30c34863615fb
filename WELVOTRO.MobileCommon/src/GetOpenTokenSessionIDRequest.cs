/*
 * Asks for the session ID string tied to one issue.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetOpenTokenSessionIDRequest
    {
        [DataMember]
        public int IssueID { get; set; }
    }
}
