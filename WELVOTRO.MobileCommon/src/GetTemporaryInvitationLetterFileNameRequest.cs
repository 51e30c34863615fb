/*
 * Asks for a temporary file name for one invitation letter issue item.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetTemporaryInvitationLetterFileNameRequest
    {
        [DataMember]
        public int IssueItemInvitationLetterID { get; set; }
    }
}
