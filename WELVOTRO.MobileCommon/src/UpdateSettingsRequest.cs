/*
 * Request that updates e-document settings for a personal number, with the same members as
 * UpdateEDocumentRequest.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateSettingsRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public bool SendEDocumentToElectronicMailbox { get; set; }

        /// <summary>
        /// When IsChanged is false, its paired bool cannot be told apart from a value that was
        /// never sent.
        /// </summary>
        [DataMember]
        public bool SendEDocumentToElectronicMailboxIsChanged { get; set; }
        [DataMember]
        public bool ReceiveEDocuments { get; set; }
        [DataMember]
        public bool ReceiveEDocumentsIsChanged { get; set; }

    }
}
