/*
 * Reply shapes for starting a login or a signing with either e-ID variant, plus the shared
 * ErrorObject and a set of BankID error shapes. The Freja replies carry a status, a session ID, an
 * auth reference and QR data. The BankID replies carry a session ID, an auto-start token and a QR
 * code. Each start reply also carries an ErrorObject.
 */
using Newtonsoft.Json.Linq;

namespace _WELVOTRO.MobileCommon.Login
{
    [Preserve (AllMembers = true)]
    public class LoginResponseFreja
    {
        public LoginResponseFreja() { }
        public string status { get; set; }
        public string sessionId { get; set; }
        public string authRef { get; set; }
        public string qr { get; set; }
        public ErrorObject errorObject { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class LoginResponseBankID
    {
        public LoginResponseBankID() { }
        public string sessionId { get; set; }
        public string autoStartToken { get; set; }
        public string QRCode { get; set; }
        public ErrorObject errorObject { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class SignResponseFreja
    {
        public SignResponseFreja() { }
        public string status { get; set; }
        public string sessionId { get; set; }
        public string authRef { get; set; }
        public string qr { get; set; }
        public ErrorObject errorObject { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class SignResponseBankID
    {
        public SignResponseBankID() { }
        public string sessionId { get; set; }
        public string autoStartToken { get; set; }
        public string QRCode { get; set; }
        public ErrorObject errorObject { get; set; }
    }

    /// <summary>
    /// This type is shared by every reply type here and by the get-session models; errorObject is
    /// null when a reply has no such member.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ErrorObject
    {
        public ErrorObject() { }
        public string code { get; set; }
        /// <summary>
        /// Being a JToken, this value can be a string or an array, so check its Type before
        /// converting it; casting an array token to string throws.
        /// </summary>
        public JToken message { get; set; }  //denna kan variera mellan olika error och kan som ett exmpel var string, [{agreementId = "0000000",message = "InactiveAgreementException"}] 
    }

    /// <summary>
    /// Uses the same status and hint code pair as GetSessionMessage.
    /// </summary>
    public class ErrorMessageBankID
    {
        public string status { get; set; }
        public string hintCode { get; set; }
    }

        /// <summary>
        /// Nests an ErrorBankIDResponse that has its own error code and details.
        /// </summary>
        public class ErrorBankID
    {
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
        public ErrorBankIDResponse response { get; set; } // { string errorCode, string details}
    }

    public class ErrorBankIDResponse
    {
        public string errorCode { get; set; }
        public string details { get; set; }
    }

}
