using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class EPUnitOffer
    {
        [DataMember]
        public int UnitOfferID { get; set; }

        /// <summary>
        /// The owner unit's UnitIdentifier, not its UnitID.
        /// </summary>
        [DataMember]
        public string OwnerUnitID { get; set; }

        [DataMember]
        public string OwnerUnitName { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        [DataMember]
        public int OfferCanBeUsedNumberOfTimes { get; set; }

        [DataMember]
        public int UsedOffersCount { get; set; }

        /// <summary>
        /// 0 means it can be repeated at once.
        /// </summary>
        [DataMember]
        public int OfferRepeatableAfterNumberOfDays { get; set; }

        [DataMember]
        public DateTime? UsedOfferLatest { get; set; }

        [DataMember]
        public bool VisibleForPatient { get; set; }

        [DataMember]
        public string BalanceEmptyResidentText { get; set; }

        [DataMember]
        public int OfferMaterialHandling { get; set; }

        [DataMember]
        public bool OrderKeyRequired { get; set; }
    }
}
