using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// One node of the offer guide's question tree. A node that other nodes name as parent opens
    /// a further level; a leaf names the offer collection it leads to.
    /// </summary>
    [DataContract]
    public class OfferGuideItem
    {
        [DataMember]
        public int? OfferGuideID { get; set; }

        /// <summary>
        /// Null for the nodes of the first level.
        /// </summary>
        [DataMember]
        public int? ParentOfferGuideID { get; set; }

        [DataMember]
        public string OfferGuideText { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string BackgroundImage { get; set; }

        [DataMember]
        public int? OfferCollectionID { get; set; }
    }
}
