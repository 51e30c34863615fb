using System.Collections.Generic;
using System.Linq;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// An offer to list in an offer group, with the resident's given offer for it when there is
    /// one.
    /// </summary>
    public class OfferAndGivenOffer
    {
        public Offer Offer { get; set; }

        public GivenOffer GivenOffer { get; set; }

        /// <summary>
        /// The offers of the group by the same setting keys as AppHelper.ShouldBeVisible:
        /// ISASSIGNEDOFFERS adds the offers given to the resident, ISASSIGNEDOFFERS_ONLYSELECTED keeps
        /// only given offers (with both keys, all given ones; with only the latter, those that are
        /// also in the group).
        /// </summary>
        public static List<OfferAndGivenOffer> GetForOfferGroup(OfferGroup offerGroup, List<Offer> offerList, List<GivenOffer> givenOfferList)
        {
            offerList = offerList ?? new List<Offer>();
            givenOfferList = givenOfferList ?? new List<GivenOffer>();
            var groupOfferCollectionIDList = offerGroup.OfferCollectionIDList ?? new List<int>();
            bool hasIsAssignedOffers = offerGroup.SettingList?.Any(n => n.Key == "ISASSIGNEDOFFERS") ?? false;
            bool hasIsAssignedOffersOnlyChosen = offerGroup.SettingList?.Any(n => n.Key == "ISASSIGNEDOFFERS_ONLYSELECTED") ?? false;

            var result = new List<OfferAndGivenOffer>();
            if (!(hasIsAssignedOffers && hasIsAssignedOffersOnlyChosen))
            {
                foreach (var offer in offerList.Where(m => groupOfferCollectionIDList.Contains(m.OfferCollectionID)))
                {
                    var givenOffer = givenOfferList.FirstOrDefault(m => m.OfferCollectionID == offer.OfferCollectionID);
                    if (hasIsAssignedOffersOnlyChosen && givenOffer == null)
                    {
                        continue;
                    }
                    result.Add(new OfferAndGivenOffer { Offer = offer, GivenOffer = givenOffer });
                }
            }
            if (hasIsAssignedOffers)
            {
                foreach (var givenOffer in givenOfferList.Where(m => !result.Any(n => n.GivenOffer == m)))
                {
                    var offer = offerList.FirstOrDefault(m => m.OfferCollectionID == givenOffer.OfferCollectionID);
                    if (offer != null)
                    {
                        result.Add(new OfferAndGivenOffer { Offer = offer, GivenOffer = givenOffer });
                    }
                }
            }
            return result;
        }
    }
}
