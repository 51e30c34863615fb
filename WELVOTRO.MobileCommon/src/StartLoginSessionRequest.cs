/*
 * Request that starts a login, flagging whether it is for another device.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StartLoginSessionRequest
    {
        [DataMember]
        public bool IsOtherDevice { get; set; }
    }

}
