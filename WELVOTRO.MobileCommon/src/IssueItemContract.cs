/*
 * Holds one contract item of an issue: where it belongs, its text and event date, signing time and
 * session type, the creating agent, and its Chat.
 */
using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemContract
    {
        /// <summary>
        /// This is a string here, while IssueItemContractResponse carries IssueItemID as an int?,
        /// so matching the two needs a conversion.
        /// </summary>
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public int? ProductID { get; set; }

        [DataMember]
        public int BehaviourNodeID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime EventDate { get; set; }

        /// <summary>
        /// This is nullable, unlike EventDate, which holds DateTime.MinValue when unset.
        /// </summary>
        [DataMember]
        public DateTime? SignedByResidentTimestamp { get; set; }

        /// <summary>
        /// A LoginSessionType value.
        /// </summary>
        [DataMember]
        public int SigningSessionType { get; set; }

        [DataMember]
        public int? CreatedByAgentResidentProfileID { get; set; }

        [DataMember]
        public string CreatedByAgentResidentProfileName { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
