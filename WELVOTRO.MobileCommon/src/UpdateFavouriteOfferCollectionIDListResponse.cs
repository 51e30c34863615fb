/*
 * Reply carrying a list of favourite offer collection IDs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateFavouriteOfferCollectionIDListResponse : Response
    {
        [DataMember]
        public List<int> FavouriteOfferCollectionIDList { get; set; }
    }
}
