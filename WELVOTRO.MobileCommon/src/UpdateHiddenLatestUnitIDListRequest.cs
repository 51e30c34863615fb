/*
 * Request that adds or removes one unit ID in the user's hidden latest units list, as chosen by
 * IsAdd.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateHiddenLatestUnitIDListRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public bool IsAdd { get; set; }
    }
}
