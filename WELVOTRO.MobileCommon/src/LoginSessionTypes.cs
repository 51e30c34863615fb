/*
 * Integer login session codes declared out of numeric order, with FrejaID taking 2 and
 * BankIDOnFile 3.
 */
namespace _WELVOTRO.MobileCommon
{
    public static class LoginSessionTypes
    {
        public const int MobileBankID = 1;

        public const int BankIDOnFile = 3;

        public const int FrejaID = 2;

        public const int MobileBankID2 = 4;

        public const int MobileBankID3 = 5;
    }
}
