/*
 * Reply to stopping a behaviour tree; it adds no members.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class StopBehaviourTreeResponse : Response
    {

    }

}
