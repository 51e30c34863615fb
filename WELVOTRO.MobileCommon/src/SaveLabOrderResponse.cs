/*
 * Reply to saving a lab order, adding issue and issue item IDs to the base Response.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveLabOrderResponse : Response
    {
        [DataMember]
        public int IssueID { get; set; }

        [DataMember]
        public int IssueItemID { get; set; }

    }

}
