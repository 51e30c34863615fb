/*
 * Returns a single Issue with a Result the constructor creates, and Issue stays null until it is
 * set.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueResponse : Response
    {
        [DataMember]
        public Issue Issue { get; set; }

        public GetIssueResponse()
        {
            Result = new Result();
        }
    }
}
