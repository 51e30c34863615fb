/*
 * Request listing the issue item IDs of bookings to mark read, under the key _1.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SetBookingReadRequest
    {
        [DataMember(Name = "_1")]
        public List<int> IssueItemIDList { get; set; }
    }
}
