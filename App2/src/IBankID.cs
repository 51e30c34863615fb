namespace App2
{
    /// <summary>
    /// Opens the e-ID app on the phone for a login session; returns true once the app was asked to
    /// open.
    /// </summary>
    public interface IBankID
    {
        bool bankIDLogin(string url, int loginSessionType, string oldAndroidBankIDUrlFallback);
    }
}
