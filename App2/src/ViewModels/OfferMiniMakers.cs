using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    public static class OfferMiniMakers
    {
        /// <summary>
        /// For an offer not yet started. The offer is known to the service by its collection, so
        /// that is the OfferID sent with the first step; givenOfferID is set when the offer was
        /// given to the resident personally.
        /// </summary>
        public static OfferMiniViewModel MakeOfferMiniViewModel(Offer offer, int? givenOfferID)
        {
            return new OfferMiniViewModel
            {
                OfferID = offer.OfferCollectionID,
                GivenOfferID = givenOfferID,
                OfferName = offer.OfferName,
                ShortDescription = offer.ShortDescription,
                BackgroundImage = offer.BackgroundImage
            };
        }

        /// <summary>
        /// For an issue already started: its header stands for the offer name, and no given offer
        /// is used again, since later steps add to the existing issue.
        /// </summary>
        public static OfferMiniViewModel MakeOfferMiniViewModel(Issue issue)
        {
            return new OfferMiniViewModel
            {
                OfferID = issue.OfferID,
                OfferName = issue.Header
            };
        }
    }
}
