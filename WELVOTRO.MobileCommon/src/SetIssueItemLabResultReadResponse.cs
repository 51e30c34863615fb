/*
 * Lab-result read reply; its constructor sets Result, which deserialization that skips
 * constructors does not do.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetIssueItemLabResultReadResponse : Response
    {
        public SetIssueItemLabResultReadResponse()
        {
            Result = new Result();
        }

    }
}
