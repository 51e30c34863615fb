/*
 * Reply for the read-timestamp request; its constructor creates a new Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetReadAssignedPartusUnitTimestampResponse : Response
    {
        public SetReadAssignedPartusUnitTimestampResponse()
        {
            Result = new Result();
        }

    }
}
