using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class RescheduleBookingResponse : Response
    {
        /// <summary>
        /// Runs only for responses built in code, not for deserialized ones.
        /// </summary>
        public RescheduleBookingResponse()
        {
            Result = new Result();
        }
    }
}
