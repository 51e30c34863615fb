using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks for the unit offers under which the resident may order a lab product.
    /// </summary>
    [DataContract]
    public class GetEPUnitOffersRequest
    {
        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
