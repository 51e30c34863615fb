/*
 * Asks for bookable time slots of one product, with an optional TakeFirstCount and an optional
 * list of UnitTimeSlotFilter entries choosing units.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetUnitTimeSlotsRequest
    {
        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public int? TakeFirstCount { get; set; }

        /// <summary>
        /// Null lets the server pick the units.
        /// </summary>
        [DataMember]
        public List<UnitTimeSlotFilter> UnitTimeSlotFilterList { get; set; }
    }
}
