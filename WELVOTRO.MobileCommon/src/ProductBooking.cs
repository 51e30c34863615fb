using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class ProductBooking
    {
        [DataMember]
        public int ProductID { get; set; }

        /// <summary>
        /// False when the member is missing from the message.
        /// </summary>
        [DataMember]
        public bool IsVirtual { get; set; }
    }
}
