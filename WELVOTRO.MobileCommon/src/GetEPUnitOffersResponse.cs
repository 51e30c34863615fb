using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// The unit offers of a lab product, how its sample material is handled, and the resident's
    /// delivery address as the backend knows it.
    /// </summary>
    [DataContract]
    public class GetEPUnitOffersResponse : Response
    {
        [DataMember]
        public List<EPUnitOffer> EPUnitOfferList { get; set; }

        [DataMember]
        public bool IsImpersonalTestKit { get; set; }

        /// <summary>
        /// Null when the product says nothing about registering a test kit.
        /// </summary>
        [DataMember]
        public bool? RegisterTestkitBeforeOrder { get; set; }

        [DataMember]
        public bool HasPreOrderDescription { get; set; }

        [DataMember]
        public bool MaterialPickedUpByResident { get; set; }

        /// <summary>
        /// Markdown.
        /// </summary>
        [DataMember]
        public string ProductDescription { get; set; }

        /// <summary>
        /// Same values as EPUnitOffer.OfferMaterialHandling; 2 means a test kit handled by the
        /// resident.
        /// </summary>
        [DataMember]
        public int MaterialHandling { get; set; }

        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string PostalCode { get; set; }

        [DataMember]
        public string City { get; set; }

        public GetEPUnitOffersResponse()
        {
            Result = new Result();
        }
    }
}
