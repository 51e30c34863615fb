/*
 * Reply to marking a message read; it adds no members.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetMessageReadResponse : Response
    {
    }

}
