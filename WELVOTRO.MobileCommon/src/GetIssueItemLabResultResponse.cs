using _WELVOTRO.MobileCommon.EP;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueItemLabResultResponse : Response
    {
        [DataMember]
        public Report Report { get; set; }

        /// <summary>
        /// The ID of an insight result type (see EPInsightHelper in the app); null when the result
        /// has not been assessed.
        /// </summary>
        [DataMember]
        public int? InsightResultTypeID { get; set; }

        public GetIssueItemLabResultResponse()
        {
            Result = new Result();
        }
    }
}
