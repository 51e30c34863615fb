/*
 * Integer deregistration reason codes running from 0 to 10; because they are plain constants, any
 * other int can still appear where these are expected.
 */
namespace _WELVOTRO.MobileCommon
{
    public static class DeregistrationReasonConstants
    {
        /// <summary>
        /// Zero means no reason, so an unset int field reads as None.
        /// </summary>
        public const int None = 0;
        public const int Deceased = 1;
        public const int Emigrated = 2;
        public const int OldNumber = 3;
        public const int OldCoordinationNumber = 4;
        public const int CancelledCoordinationNumber = 5;
        public const int Disappeared = 6;
        public const int TechnicalDeregistration = 7;
        public const int FalseIdentity = 8;
        public const int Other = 9;
        public const int Unknown = 10;
    }
}
