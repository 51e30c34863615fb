using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetOfferGuideListResponse : Response
    {
        /// <summary>
        /// Every node of the offer guide, all levels.
        /// </summary>
        [DataMember]
        public List<OfferGuideItem> OfferGuideList { get; set; }

        public GetOfferGuideListResponse()
        {
            Result = new Result();
        }
    }
}
