/*
 * A booked appointment as the server sends it, with start and end times and flags for a virtual
 * visit and for check-in to its source system.
 */
using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Booking
    {
        /// <summary>
        /// BookingID and UnitID are nullable, so a booking can arrive without them.
        /// </summary>
        [DataMember]
        public int? BookingID { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public bool IsVirtual { get; set; }

        [DataMember]
        public bool IsCheckedIntoSourceSystem { get; set; }

        [DataMember]
        public string SourceTimeTypeName { get; set; }

        [DataMember]
        public int? SourceAdapterID { get; set; }
    }
}
