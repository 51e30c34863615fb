using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// An offer a unit has given the resident personally, with the rule for how often it may be
    /// used.
    /// </summary>
    [DataContract]
    public class GivenOffer
    {
        [DataMember]
        public int GivenOfferID { get; set; }

        [DataMember]
        public int OfferCollectionID { get; set; }

        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public DateTime CreatedTimestamp { get; set; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        [DataMember]
        public int CanBeUsedNumberOfTimes { get; set; }

        /// <summary>
        /// 0 means it can be used again at once.
        /// </summary>
        [DataMember]
        public int RepeatableAfterNumberOfDays { get; set; }

        [DataMember]
        public int UsedCount { get; set; }

        [DataMember]
        public DateTime? UsedLatest { get; set; }

        /// <summary>
        /// The rule as a sentence without subject, e.g. "Kan användas 2 gånger, med minst 30 dagars
        /// mellanrum".
        /// </summary>
        public string GetRuleAsString()
        {
            string rule = CanBeUsedNumberOfTimes == 0 ? "Kan användas obegränsat antal gånger"
                : CanBeUsedNumberOfTimes == 1 ? "Kan användas 1 gång"
                : $"Kan användas {CanBeUsedNumberOfTimes} gånger";
            if (RepeatableAfterNumberOfDays != 0)
            {
                rule += $", med minst {RepeatableAfterNumberOfDays} dagars mellanrum";
            }
            return rule;
        }

        /// <summary>
        /// Whether the rule lets the offer be used today; when not, a title and message for the
        /// resident.
        /// </summary>
        public (bool okToContinue, string title, string message) CanBeUsedNow()
        {
            if (CanBeUsedNumberOfTimes != 0 && UsedCount >= CanBeUsedNumberOfTimes)
            {
                return (false, "Erbjudandet är förbrukat", $"Du har redan använt erbjudandet {UsedCount} {(UsedCount == 1 ? "gång" : "gånger")}.");
            }
            if (RepeatableAfterNumberOfDays != 0 && UsedLatest.HasValue)
            {
                DateTime nextPossible = UsedLatest.Value.Date.AddDays(RepeatableAfterNumberOfDays);
                if (nextPossible > DateTime.Now.Date)
                {
                    return (false, "Erbjudandet kan inte användas än", $"Erbjudandet kan användas igen {nextPossible:yyyy-MM-dd}.");
                }
            }
            return (true, null, null);
        }
    }
}
