/*
 * Holds the answers to a form, tied to one issue item and optionally to a behaviour node and an
 * issue process, under the keys _1 to _4.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Forms
{
    [DataContract]
    public class FormAnswer
    {
        [DataMember(Name = "_1")]
        public List<FormItemAnswer> FormItemAnswerList { get; set; }

        /// <summary>
        /// This ID is nullable, unlike IssueItemID.
        /// </summary>
        [DataMember(Name = "_2")]
        public int? BehaviourNodeID { get; set; }

        [DataMember(Name = "_3")]
        public int IssueItemID { get; set; }

        [DataMember(Name = "_4")]
        public int? IssueProcessID { get; set; }
    }
}
