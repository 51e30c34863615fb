/*
 * Returns the issue and issue item IDs as nullable ints, unlike the string
 * IssueItemContract.IssueItemID.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemContractResponse : Response
    {
        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? IssueItemID { get; set; }

        public IssueItemContractResponse()
        {
            Result = new Result();
        }
    }
}
