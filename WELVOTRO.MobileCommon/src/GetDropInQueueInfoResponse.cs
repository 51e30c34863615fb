/*
 * Returns a list of DropInQueueInfo entries. The constructor only creates Result, so the list
 * stays null until it is assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetDropInQueueInfoResponse : Response
    {
        [DataMember]
        public List<DropInQueueInfo> DropInQueueInfoList { get; set; }

        public GetDropInQueueInfoResponse()
        {
            Result = new Result();
        }
    }
}
