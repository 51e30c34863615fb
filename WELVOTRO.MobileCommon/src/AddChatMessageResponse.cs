/*
 * Response to adding a chat message; its constructor starts each instance with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AddChatMessageResponse : Response
    {
        public AddChatMessageResponse()
        {
            Result = new Result();
        }
    }
}
