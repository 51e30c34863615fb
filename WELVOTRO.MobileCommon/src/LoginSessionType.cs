namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// The session types as ContractPage and ContractViewModel name them; the numbers are those of
    /// LoginSessionTypes that LoginDialog uses.
    /// </summary>
    public static class LoginSessionType
    {
        public const int Freja = LoginSessionTypes.FrejaID;

        public const int BankIDSameDevice = LoginSessionTypes.MobileBankID2;

        /// <summary>
        /// BankID on file, used from another device.
        /// </summary>
        public const int BankIDAnotherDevice = LoginSessionTypes.BankIDOnFile;

        public const int BankID = LoginSessionTypes.BankIDOnFile;
    }
}
