using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// The temporary file name request takes an int IssueItemInvitationLetterID, which differs in
    /// type from this string IssueItemID.
    /// </summary>
    [DataContract]
    public class IssueItemInvitationLetter
    {
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public string LetterName { get; set; }

        [DataMember]
        public string LetterText { get; set; }

        [DataMember]
        public DateTime? ReadByResidentTimeStamp { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
