/*
 * Response to deleting one message; its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class DeleteMessageResponse : Response
    {
        public DeleteMessageResponse()
        {
            Result = new Result();
        }
    }
}
