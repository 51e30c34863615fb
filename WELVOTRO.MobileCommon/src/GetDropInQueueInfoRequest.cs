/*
 * Asks for drop-in queue information, with an optional UnitID and a UseCache flag.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetDropInQueueInfoRequest
    {
        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public bool UseCache { get; set; }
    }
}
