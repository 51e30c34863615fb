/*
 * Reply for invitation letters marked read; new instances get a fresh Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetIssueItemInvitationLetterListReadResponse : Response
    {
        public SetIssueItemInvitationLetterListReadResponse()
        {
            Result = new Result();
        }   
    }
}
