using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UnitTimeSlotFilter
    {
        [DataMember]
        public int UnitID { get; set; }

        /// <summary>
        /// Date packed as yyyyMMdd, see JSONHelper.DateToInt.
        /// </summary>
        [DataMember]
        public int FromDate { get; set; }
    }
}
