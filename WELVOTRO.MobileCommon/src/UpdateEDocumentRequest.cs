/*
 * Request that changes e-document delivery for a personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateEDocumentRequest
    {

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public bool SendEDocumentToElectronicMailbox { get; set; }

        /// <summary>
        /// Each bool has an IsChanged partner, because an omitted bool deserializes as false and
        /// cannot signal absence.
        /// </summary>
        [DataMember]
        public bool SendEDocumentToElectronicMailboxIsChanged { get; set; }
        [DataMember]
        public bool ReceiveEDocuments { get; set; }
        [DataMember]
        public bool ReceiveEDocumentsIsChanged { get; set; }
    }
}
