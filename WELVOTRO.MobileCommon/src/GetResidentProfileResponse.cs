/*
 * Returns a resident's profile: identity, contact details, notification choices, postal address,
 * unit listing, deregistration reason, protection flags and relations. Address() builds a one-line
 * address from the four address members on each call and stores nothing. Because it is a method,
 * it is never part of the serialized data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetResidentProfileResponse : Response
    {
        [DataMember]
        public int ResidentProfileID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public bool SendEDocumentToElectronicMailbox { get; set; }

        [DataMember]
        public bool ReceiveEDocuments { get; set; }

        [DataMember]
        public bool? SMSNotification { get; set; }

        [DataMember]
        public bool? PushNotification { get; set; }

        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string PostalCode { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public ListedAtUnit ListedAtUnit { get; set; }

        [DataMember]
        public DeregistrationReason DeregistrationReason { get; set; }

        [DataMember]
        public bool ProtectedPopulationRecord { get; set; }

        [DataMember]
        public bool ProtectedPersonIndicator { get; set; }

        [DataMember]
        public List<ResidentProfileRelation> ResidentProfileRelationList { get; set; }

        /// <summary>
        /// The address on one line, e.g. "Storgatan 1, 123 45 Staden".
        /// </summary>
        public string Address()
        {
            // Blank or whitespace lines are dropped before joining. Address1 "A" with Address2 "
            // " gives "A", and when both lines are blank the street part is empty.
            string street = string.Join(", ", new[] { Address1, Address2 }.Where(m => !string.IsNullOrWhiteSpace(m)));
            // PostalCode is trimmed and a null one drops out, so " P " with City "C" gives "P C".
            // With only City "C" the result is "C", and with both missing it is empty.
            string postal = (PostalCode?.Trim() + " " + City).Trim();
            // With no street, the postal part alone is returned, so the earlier example yields "A,
            // P C" and a profile with only City "C" yields "C".
            return string.IsNullOrWhiteSpace(street) ? postal : (street + ", " + postal).Trim();
        }

        public GetResidentProfileResponse()
        {
            Result = new Result();
        }
    }
}
