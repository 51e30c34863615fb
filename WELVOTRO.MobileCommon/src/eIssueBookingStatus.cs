/*
 * Booking statuses numbered from one, so a default of zero is not a named member. EnumMember makes
 * each value serialize by its name, so renaming a member changes the wire value.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public enum eIssueBookingStatus
    {
        [EnumMember]
        BookedByPatient = 1,

        [EnumMember]
        BookedByHealthCare = 2,

        [EnumMember]
        CancelledByResident = 3,

        [EnumMember]
        CancelledByHealthCare = 4,
    }
}
