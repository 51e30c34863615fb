/*
 * A unit's drop-in queue status: whether it is open, how many are queued and the expected wait in
 * whole minutes.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class DropInQueueInfo
    {
        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public bool IsOpen { get; set; }

        [DataMember]
        public int QueueLength { get; set; }

        [DataMember]
        public int ExpectedWaitingTimeInMinutes { get; set; }
    }
}
