using System;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Check-in of a booked visit in the unit's own system.
    /// </summary>
    [DataContract]
    public class VisitRegistration
    {
        [DataMember]
        public int? RegisteredByResidentProfileID { get; set; }

        [DataMember]
        public string RegisteredByResidentName { get; set; }

        [DataMember]
        public string SourceCounterID { get; set; }

        [DataMember]
        public string SourceReceiptID { get; set; }

        /// <summary>
        /// The source system's document for the check-in; null until the visit is registered there.
        /// </summary>
        [DataMember]
        public string SourceRegistrationDocumentID { get; set; }

        [DataMember]
        public DateTime? UpdatedTimestamp { get; set; }

        public bool IsRegisteredInSourceSystem()
        {
            return SourceRegistrationDocumentID != null;
        }
    }
}
