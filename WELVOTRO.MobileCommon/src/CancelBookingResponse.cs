/*
 * Response to cancelling a booking; its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class CancelBookingResponse : Response
    {
        public CancelBookingResponse()
        {
            Result = new Result();
        }
    }
}
