/*
 * Asks for time slots to move a booking to, starting from FromDate. BookingID, UnitID and
 * SourceAdapterID are optional and stay null when unset.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetRescheduleTimeSlotsRequest
    {
        /// <summary>
        /// Date packed as yyyyMMdd, see JSONHelper.DateToInt.
        /// </summary>
        [DataMember]
        public int FromDate { get; set; }

        [DataMember]
        public int? BookingID { get; set; }

        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public int? SourceAdapterID { get; set; }
    }
}
