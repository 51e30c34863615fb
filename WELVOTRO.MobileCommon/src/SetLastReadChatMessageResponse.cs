/*
 * Reply to setting the last read chat message; each new instance gets a new Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetLastReadChatMessageResponse : Response
    {
        public SetLastReadChatMessageResponse()
        {
            Result = new Result();
        }
    }
}
