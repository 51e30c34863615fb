using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class CancelBookingRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public int? BookingID { get; set; }

        /// <summary>
        /// Null when the resident gave no reason.
        /// </summary>
        [DataMember]
        public string CancelReason { get; set; }
    }
}
