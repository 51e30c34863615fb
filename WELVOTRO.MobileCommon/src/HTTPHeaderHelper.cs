/*
 * Header name constants whose values equal their field names, giving senders and readers one
 * shared spelling for each header.
 */
namespace _WELVOTRO.MobileCommon
{
    public static class HTTPHeaderHelper
    {
        public const string AuthenticationKey = "AuthenticationKey";

        public const string ResidentLoginSessionID = "ResidentLoginSessionID";

        public const string ResidentLoginSessionType = "ResidentLoginSessionType";

        public const string AppVersion = "AppVersion";

        public const string ResidentPersonalNumber = "ResidentPersonalNumber";

        public const string DeviceInfo = "DeviceInfo";

        public const string DeviceDisplay = "DeviceDisplay";

        public const string DeviceIdentifier = "DeviceIdentifier";

        public const string GroupMeetingID = "GroupMeetingID";

        /// <summary>
        /// Shares its name with the AgentType enum; inside this class the simple name resolves to
        /// this constant, so the enum must be qualified here.
        /// </summary>
        public const string AgentType = "AgentType";
    }
}
