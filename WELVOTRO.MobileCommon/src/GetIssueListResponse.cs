/*
 * Returns a list of Issue objects. The constructor sets only Result, so IssueList starts null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueListResponse : Response
    {
        [DataMember]
        public List<Issue> IssueList { get; set; }

        public GetIssueListResponse()
        {
            Result = new Result();
        }
    }
}
