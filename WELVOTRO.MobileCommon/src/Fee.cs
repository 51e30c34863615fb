using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Fee
    {
        /// <summary>
        /// In hundredths of a krona.
        /// </summary>
        [DataMember]
        public int NetAmount { get; set; }
    }
}
