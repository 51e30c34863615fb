using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks for the consent contract of a product.
    /// </summary>
    [DataContract]
    public class GetContractRequest
    {
        [DataMember]
        public int ProductID { get; set; }
    }
}
