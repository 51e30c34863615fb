/*
 * Response to deleting several messages; its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class DeleteAllMessagesResponse : Response
    {
        public DeleteAllMessagesResponse()
        {
            Result = new Result();
        }
    }
}
