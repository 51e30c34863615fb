using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Time slots of one unit between FromDate and ToDate; dates are packed as yyyyMMdd (see
    /// JSONHelper.DateToInt).
    /// </summary>
    [DataContract]
    public class TimeSlotUnitSegmentResponse : Response
    {
        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public int FromDate { get; set; }

        [DataMember]
        public int ToDate { get; set; }

        /// <summary>
        /// Dates with free slots, also outside FromDate..ToDate.
        /// </summary>
        [DataMember]
        public List<int> AvailableDates { get; set; }

        [DataMember]
        public List<TimeSlot> TimeSlotList { get; set; }

        /// <summary>
        /// Dates whose slots the device has already fetched; not sent.
        /// </summary>
        [IgnoreDataMember]
        public List<int> DownloadedDates { get; set; }

        public TimeSlotUnitSegmentResponse()
        {
            Result = new Result();
        }
    }
}
