/*
 * Request that adds or removes one offer collection in a user's favourites, with IsAdd choosing
 * which.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateFavouriteOfferCollectionIDListRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int OfferCollectionID { get; set; }

        [DataMember]
        public bool IsAdd { get; set; }

    }
}
