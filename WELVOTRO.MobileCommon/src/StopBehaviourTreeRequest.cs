/*
 * Request that stops an issue's behaviour tree, with an optional offer ID.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StopBehaviourTreeRequest
    {
        [DataMember]
        public int IssueID { get; set; }

        [DataMember]
        public int? offerID { get; set; }

    }
}
