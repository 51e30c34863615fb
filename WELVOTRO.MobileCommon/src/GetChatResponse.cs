/*
 * Carries one Chat back, and the constructor fills Result; DataContractSerializer skips
 * constructors when it deserializes.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetChatResponse : Response
    {
        [DataMember]
        public Chat Chat { get; set; }

        public GetChatResponse()
        {
            Result = new Result();
        }
    }
}
