/*
 * Returns time slots as a list of TimeSlotUnitSegmentResponse. The constructor creates Result and
 * leaves the list null until it is assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetUnitTimeSlotsResponse : Response
    {
        [DataMember]
        public List<TimeSlotUnitSegmentResponse> TimeSlotUnitSegmentResponseList { get; set; }

        public GetUnitTimeSlotsResponse()
        {
            Result = new Result();
        }
    }
}
