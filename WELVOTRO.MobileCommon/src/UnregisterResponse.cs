/*
 * Reply to unregistering; it adds nothing to Response.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UnregisterResponse : Response
    {

    }
}
