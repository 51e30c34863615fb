/*
 * Returns a receipt file's raw bytes in FileAsByteArray. The constructor creates Result and leaves
 * the array null.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetPaymentReceiptAsPdfFileResponse : Response
    {
        [DataMember]
        public byte[] FileAsByteArray { get; set; }

        public GetPaymentReceiptAsPdfFileResponse()
        {
            Result = new Result();
        }
    }
}
