/*
 * Reply to marking bookings read; its constructor gives it a fresh Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetBookingReadResponse : Response
    {
        public SetBookingReadResponse()
        {
            Result = new Result();
        }

    }
}
