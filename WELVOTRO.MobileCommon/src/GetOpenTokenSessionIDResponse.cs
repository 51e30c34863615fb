/*
 * Returns one session ID as a string, which stays null unless it is set, and Result is created up
 * front.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetOpenTokenSessionIDResponse : Response
    {
        [DataMember]
        public string OpenTokenSessionID { get; set; }

        public GetOpenTokenSessionIDResponse()
        {
            Result = new Result();
        }
    }
}
