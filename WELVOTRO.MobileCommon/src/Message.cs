using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Message
    {
        [DataMember]
        public int MessageID { get; set; }

        [DataMember]
        public int UnitID { get; set; }

        [DataMember]
        public int? GivenOfferID { get; set; }

        /// <summary>
        /// Worked out on the device before the message goes to the message page.
        /// </summary>
        [DataMember]
        public bool IsGivenOfferAvailable { get; set; }

        [DataMember]
        public DateTime? ReadTimestamp { get; set; }
    }
}
