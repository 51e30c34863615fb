/*
 * Request carrying a resident profile's ID, personal number, contact details, names, terms version
 * and electronic mailbox choice.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveResidentProfileRequest
    {
        [DataMember]
        public int ResidentProfileID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// This value is nullable, so an omitted version stays null rather than zero; the bool
        /// below becomes false when omitted.
        /// </summary>
        [DataMember]
        public int? ExternalSystemTermsConditionsVersion { get; set; }

        [DataMember]
        public bool SendEDocumentToElectronicMailbox { get; set; }
    }

}
