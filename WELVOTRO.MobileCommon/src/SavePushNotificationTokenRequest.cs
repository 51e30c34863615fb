/*
 * Request that pairs a user's personal number with a push notification token and the identifier of
 * a device.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SavePushNotificationTokenRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string PushNotificationToken { get; set; }

        [DataMember]
        public string DeviceIdentifier { get; set; }
    }
}
