using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class IssueItemForm
    {
        [DataMember]
        public string IssueItemID { get; set; }

        /// <summary>
        /// Null until the form is sent to a unit.
        /// </summary>
        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public bool CanBeEdited { get; set; }

        [DataMember]
        public DateTime SavedTimestamp { get; set; }

        /// <summary>
        /// Nullable, so it can arrive empty while SavedTimestamp always holds a value.
        /// </summary>
        [DataMember]
        public DateTime? HandledDateTime { get; set; }

        [DataMember]
        public Chat Chat { get; set; }
    }
}
