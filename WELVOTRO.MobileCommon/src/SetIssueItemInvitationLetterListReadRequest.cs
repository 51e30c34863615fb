/*
 * Request listing the invitation letter IDs to mark as read, sent under the single key _1.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetIssueItemInvitationLetterListReadRequest
    {
        [DataMember(Name = "_1")]
        public List<int> ItemInvitationInvitationLetterIDList { get; set; }
    }
}
