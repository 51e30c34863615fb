/*
 * Returns one TimeSlotUnitSegmentResponse, whereas GetUnitTimeSlotsResponse returns a list of
 * them, and Result is created in the constructor.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetRescheduleTimeSlotsResponse : Response
    {
        [DataMember]
        public TimeSlotUnitSegmentResponse TimeSlotUnitSegmentResponse { get; set; }

        public GetRescheduleTimeSlotsResponse()
        {
            Result = new Result();
        }
    }
}
