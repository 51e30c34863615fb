/*
 * Request naming one issue item whose lab result is marked read.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetIssueItemLabResultReadRequest
    {
        [DataMember(Name = "_1")]
        public int IssueItemID { get; set; }
    }
}
