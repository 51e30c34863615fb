/*
 * Reply carrying the user's list of favourite unit IDs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateFavouriteUnitIDListResponse : Response
    {
        [DataMember]
        public List<int> FavouriteUnitIDList { get; set; }
    }
}
