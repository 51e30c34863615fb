/*
 * Reply returning the list of hidden latest unit IDs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateHiddenLatestUnitIDListResponse : Response
    {
        [DataMember]
        public List<int> HiddenLatestUnitIDList { get; set; }
    }
}
