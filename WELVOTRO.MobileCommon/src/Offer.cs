using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Lists such as PerformingUnitIDList arrive null, not empty, when the sender leaves them out,
    /// and OfferCollectionID arrives as 0.
    /// </summary>
    [DataContract]
    public class Offer
    {
        [DataMember]
        public int OfferCollectionID { get; set; }

        [DataMember]
        public string OfferName { get; set; }

        [DataMember]
        public string ShortDescription { get; set; }

        [DataMember]
        public string LongDescription { get; set; }

        [DataMember]
        public string BackgroundImage { get; set; }

        /// <summary>
        /// Units that carry out the offer.
        /// </summary>
        [DataMember]
        public List<int> PerformingUnitIDList { get; set; }

        [DataMember]
        public Pathway Pathway { get; set; }

        [DataMember]
        public int CreateDuplicateBehaviour { get; set; }
    }
}
