using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class RescheduleBookingRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        /// <summary>
        /// UnitID and both times are not nullable and arrive as 0 and DateTime.MinValue when
        /// missing, while BookingID arrives null.
        /// </summary>
        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public string SourceTimeTypeID { get; set; }

        [DataMember]
        public string SourceTimeTypeName { get; set; }

        [DataMember]
        public string SourceResourceID { get; set; }

        [DataMember]
        public string SourceResourceName { get; set; }

        [DataMember]
        public int? SourceAdapterID { get; set; }

        [DataMember]
        public int? BookingID { get; set; }
    }
}
