/*
 * Reply to starting phone verification; it adds nothing to Response.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StartPhoneNumberVerificationResponse : Response 
    {
    }
}
