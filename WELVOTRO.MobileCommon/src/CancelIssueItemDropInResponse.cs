/*
 * Response to cancelling a drop-in visit; its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class CancelIssueItemDropInResponse : Response
    {
        public CancelIssueItemDropInResponse()
        {
            Result = new Result();
        }
    }
}
