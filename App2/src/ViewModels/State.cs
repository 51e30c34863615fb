namespace App2.ViewModels
{
    /// <summary>
    /// Where the signing of a consent is. NotSigning is None under the name the page uses when it
    /// goes back to the contract, so IsSigning turns false and any running poll stops.
    /// </summary>
    public enum State
    {
        None,
        NotSigning = None,
        SigningLaunchBankApp,
        SigningFetchSignature,
        SigningValidateSignature
    }
}
