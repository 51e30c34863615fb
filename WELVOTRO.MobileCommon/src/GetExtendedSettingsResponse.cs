/*
 * Returns three lists: given offers, offer groups and offers. The constructor sets only Result, so
 * each list stays null until it is assigned or deserialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetExtendedSettingsResponse : Response
    {
        [DataMember]
        public List<GivenOffer> GivenOfferList { get; set; }

        [DataMember]
        public List<OfferGroup> OfferGroupList { get; set; }

        [DataMember]
        public List<Offer> OfferList { get; set; }

        public GetExtendedSettingsResponse()
        {
            Result = new Result();
        }
    }
}
