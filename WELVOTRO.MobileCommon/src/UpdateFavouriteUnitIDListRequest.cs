/*
 * Request that adds or removes one unit ID in a user's favourite units, as chosen by IsAdd.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateFavouriteUnitIDListRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public bool IsAdd { get; set; }

    }
}
