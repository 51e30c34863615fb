/*
 * Returns app-wide settings in one call: setting list, system message before login, units, product
 * bookings, GrandID strings and a few limits. With
 * VirtualMeetingAvailableWithinMinutesBeforeAndAfter at 15, a meeting from 10:00 to 10:30 can be
 * started from 9:45 until 10:45. The constructor sets only Result, so every list and string stays
 * null until it is assigned or deserialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetSettingsResponse : Response
    {
        [DataMember]
        public List<Setting> SettingList { get; set; }

        [DataMember]
        public SystemMessage SystemMessageBeforeLogin { get; set; }

        [DataMember]
        public List<Unit> UnitList { get; set; }

        [DataMember]
        public List<ProductBooking> ProductBookingList { get; set; }

        [DataMember]
        public string GrandIDHost { get; set; }

        [DataMember]
        public string GrandIDAPIKey { get; set; }

        [DataMember]
        public string GrandIDAuthenticateServiceKey2 { get; set; }

        [DataMember]
        public string GrandIDBankIDOnFileAuthenticateServiceKey { get; set; }

        [DataMember]
        public string GrandIDFrejaAuthenticateServiceKey { get; set; }

        [DataMember]
        public bool OnlyAllowCheckInWithoutPayment { get; set; }

        /// <summary>
        /// A virtual meeting can be started this many minutes before its start and until this many minutes after its end.
        /// </summary>
        [DataMember]
        public int VirtualMeetingAvailableWithinMinutesBeforeAndAfter { get; set; }

        [DataMember]
        public int LegalAge { get; set; }

        public GetSettingsResponse()
        {
            Result = new Result();
        }
    }
}
