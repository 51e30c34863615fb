using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Undoes a lab order identified by its issue item.
    /// </summary>
    [DataContract]
    public class UndoLabOrderRequest
    {
        [DataMember]
        public int IssueItemID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }

}
