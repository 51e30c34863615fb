/*
 * Reply to saving a push token; it adds nothing to Response.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SavePushNotificationTokenResponse : Response
    {

    }

}
