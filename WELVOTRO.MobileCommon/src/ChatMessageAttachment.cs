/*
 * A file attached to a chat message, named by GUID and file name, with a sort order.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class ChatMessageAttachment
    {
        /// <summary>
        /// A file GUID of this kind is what PdfPage sends to get a temporary download name.
        /// </summary>
        [DataMember]
        public string FileGUID { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public int SortOrder { get; set; }

        /// <summary>
        /// One of the AttachmentType constants.
        /// </summary>
        [DataMember]
        public int? AttachmentType { get; set; }
    }
}
