using _WELVOTRO.MobileCommon;

namespace App2.Managers
{
    /// <summary>
    /// The session types the login methods use, numbered as LoginDialog and the identity-service
    /// keys of LoginMethod expect them.
    /// </summary>
    public static class AuthenticationServiceLoginSessionType
    {
        public const int FrejaId = LoginSessionTypes.FrejaID;

        public const int BankIdOnFile = LoginSessionTypes.BankIDOnFile;

        public const int MobileBankId = LoginSessionTypes.MobileBankID2;
    }
}
