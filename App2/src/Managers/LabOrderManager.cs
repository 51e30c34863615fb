/*
 * Fetches a lab product's unit offers for the resident and builds the lab order request from them.
 * GetEPUnitOffersResponse keeps only a successful response, and every read-only property below
 * reads that kept response. A success also copies the resident's address into LabOrderInfo, where
 * the page may change it before ordering. GetSaveLabOrderRequest then combines LabOrderInfo,
 * PathwayStep and the optional OfferMiniViewModel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;

namespace App2.Managers
{
    /// <summary>
    /// Fetches the unit offers of a lab product and builds the order from them.
    /// </summary>
    public class LabOrderManager
    {
        /// <summary>
        /// Null until the first successful fetch, so the properties that read it throw if used
        /// before then; a failed fetch keeps the earlier response.
        /// </summary>
        private GetEPUnitOffersResponse EPUnitOffers { get; set; }

        public OfferMiniViewModel OfferMiniViewModel { get; set; }

        public PathwayStep PathwayStep { get; set; }

        public LabOrderInfo LabOrderInfo { get; set; }

        /// <summary>
        /// A null list from the service reads as a new empty list on each access, so items added to
        /// it are not kept.
        /// </summary>
        public List<EPUnitOffer> EPUnitOfferList => EPUnitOffers.EPUnitOfferList ?? new List<EPUnitOffer>();

        public bool IsImpersonalTestKit => EPUnitOffers.IsImpersonalTestKit;

        public bool? RegisterTestkitBeforeOrder => EPUnitOffers.RegisterTestkitBeforeOrder;

        public bool HasPreOrderDescription => EPUnitOffers.HasPreOrderDescription;

        public bool MaterialPickedUpByResident => EPUnitOffers.MaterialPickedUpByResident;

        public string ProductDescription => EPUnitOffers.ProductDescription;

        public int MaterialHandling => EPUnitOffers.MaterialHandling;

        /// <summary>
        /// Fetches the offers; on success the resident's known address is proposed as delivery
        /// address.
        /// </summary>
        public async Task<GetEPUnitOffersResponse> GetEPUnitOffersResponse()
        {
            var request = new GetEPUnitOffersRequest
            {
                ProductID = LabOrderInfo.ProductID,
                PersonalNumber = LabOrderInfo.PersonalNumber
            };
            var resp = await ServiceClient.Post<GetEPUnitOffersResponse, GetEPUnitOffersRequest>("GetEPUnitOffers", request);
            if (ServiceClient.IsOk(resp))
            {
                EPUnitOffers = resp;
                LabOrderInfo.Address1 = resp.Address1;
                LabOrderInfo.Address2 = resp.Address2;
                LabOrderInfo.PostalCode = resp.PostalCode;
                LabOrderInfo.City = resp.City;
            }
            return resp;
        }

        /// <summary>
        /// The order as the manager knows it; the page adds the address, order key, chosen unit
        /// offer and test kit.
        /// </summary>
        public SaveLabOrderRequest GetSaveLabOrderRequest(int senderunitid)
        {
            // PathwayStep must be set, since its header and behaviour node are read directly,
            // while a missing OfferMiniViewModel only leaves the offer IDs null; SavedTimestamp is
            // the phone's local time when the request is built.
            return new SaveLabOrderRequest
            {
                IssueItemEP = new IssueItemEP
                {
                    IssueID = LabOrderInfo.IssueID,
                    UnitID = senderunitid,
                    Header = PathwayStep.Header,
                    SavedTimestamp = DateTime.Now
                },
                GivenOfferID = OfferMiniViewModel?.GivenOfferID,
                OfferID = OfferMiniViewModel?.OfferID,
                ProductID = LabOrderInfo.ProductID,
                BehaviourNodeID = PathwayStep.BehaviourNodeID,
                PersonalNumber = LabOrderInfo.PersonalNumber,
                IssueHeader = LabOrderInfo.Header ?? OfferMiniViewModel?.OfferName
            };
        }
    }
}
