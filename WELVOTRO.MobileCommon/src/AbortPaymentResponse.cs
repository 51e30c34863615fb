/*
 * Response to an abort payment request; its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AbortPaymentResponse : Response
    {
        public AbortPaymentResponse()
        {
            Result = new Result();
        }
    }
}
