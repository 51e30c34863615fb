/*
 * Returns messages as a List of Message. The constructor fills in only Result and leaves
 * MessageList null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetMessageListResponse : Response
    {
        [DataMember]
        public List<Message> MessageList { get; set; }

        public GetMessageListResponse()
        {
            Result = new Result();
        }
    }
}
