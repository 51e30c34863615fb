/*
 * Returns a product's consent contract as a ProductContract, and the constructor creates Result
 * for responses built in code.
 */
using _WELVOTRO.MobileCommon.Contract;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetContractResponse : Response
    {
        [DataMember]
        public ProductContract ProductContract { get; set; }

        public GetContractResponse()
        {
            Result = new Result();
        }
    }
}
