/*
 * A time slot at a unit for a product, with source, resource and time type IDs and names, start
 * and end times, and a source adapter ID.
 */
using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class TimeSlot
    {
        /// <summary>
        /// The keys run _1 to _11. Without Order, data members sort by name as strings, so _10 and
        /// _11 come before _2 in XML output.
        /// </summary>
        [DataMember(Name = "_1")]
        public string SourceID { get; set; } //id i capasitet, MVU eller Meeting

        [DataMember(Name = "_2")]
        public int UnitID { get; set; }

        [DataMember(Name = "_3")]
        public string SourceResourceID { get; set; }

        [DataMember(Name = "_4")]
        public string SourceResourceName { get; set; }

        [DataMember(Name = "_5")]
        public DateTime StartTime { get; set; }

        [DataMember(Name = "_6")]
        public DateTime EndTime { get; set; }

        [DataMember(Name = "_7")]
        public string SourceTimeTypeID { get; set; } 

        [DataMember(Name = "_8")]
        public string SourceTimeTypeName { get; set; }

        /// <summary>
        /// Obsolete only warns at compile time; the member is still serialized as _9.
        /// </summary>
        [DataMember(Name = "_9")]
        [Obsolete("alltid öppet v1.1")]
        public int? TimeTypeID { get; set; }

        [DataMember(Name = "_10")]
        public int ProductID { get; set; }

        [DataMember(Name = "_11")]
        public int SourceAdapterID { get; set; }

    }
}
