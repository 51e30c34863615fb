using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Members travel under their property names, so renaming a property breaks the other end;
    /// nullable members left out of the message arrive as null.
    /// </summary>
    [DataContract]
    public class IssueItemPregnancy
    {
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public bool IsFinished { get; set; }

        [DataMember]
        public int? AssignedPartusUnitID { get; set; }

        [DataMember]
        public DateTime? ReadAssignedPartusUnitTimestamp { get; set; }

        [DataMember]
        public DateTime? UnitChoiceSavedTimestamp { get; set; }
    }
}
