/*
 * Calls backend functions over HTTP and reads their Result codes for the user. Get and Post build
 * the URL from App.Current.ServiceURL and use a new HttpClient per call. Neither ever throws: any
 * exception comes back as a response with ResultCode NetworkConnectionError. IsOk, IsLoggedOut and
 * HandleGeneralError then read a response's Result: IsLoggedOut shows an alert and logs out, and
 * HandleGeneralError maps the code to a Swedish alert. HandleIllegalCharsError reads one server
 * error format to name the offending input character.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using System.Net.Http;

namespace App2
{
    public static class ServiceClient
    {
        /// <summary>
        /// The message comes from the first matching branch. A null result or a blank ResultText
        /// gives the unknown-error text, even when the code is a known one. On a test server the
        /// raw ResultText is appended, except for codes whose text is meant for the user.
        /// </summary>
        public static async Task HandleGeneralError(_WELVOTRO.MobileCommon.Result result, string title = null)
        {
            if (title == null)
            {
                title = "Oj, Ett fel uppstod";
            }

            string mess = "";
            bool showExtended = App.Current.IsTestServer();

            if (string.IsNullOrWhiteSpace(result?.ResultText))
            {
                mess = "Ett okänt nätverksfel uppstod. Försök gärna igen. Om problemet kvarstår kontakta support.";
            }
            else if (result.ResultCode == "ServerInternalError")
            {
                mess = "Servern returnerade ett fel. Försök gärna igen. Om problemet kvarstår kontakta support.";
            }
            else if (result.ResultCode == "NetworkConnectionError")
            {
                mess = "Just nu verkar det svårt att nå servern. Kontrollera din internetanslutning och försök igen.";
            }
            else if (result.ResultCode == "LogicalError")
            {
                mess = result.ResultText;
                showExtended = false; // don't show technical error messages
            }
            else if (result.ResultCode == "GivenOfferNotPossible")
            {
                mess = "Det personligt tilldelade erbjudandet du valde är inte längre tillgängligt. Ärende kan inte skapas.";
                AppHelper.GivenOffersRefresh(); // eftersom att det finns med textinmatning etc. så reses bara flaggan. Görs denna direkt i appen kommer vyerna rensas ut innan personen hunnit reagera
                showExtended = false; // don't show technical error messages
            }
            else if (result.ResultCode == "ResultCodeBookingAlreadySaved")
            {
                mess = result.ResultText;
                App.Current.IssueManager.LoadIssues(); // let's load again so that current overview gets updated with the faulting issue changed to be a booking
                showExtended = false; // don't show technical error messages
            }
            else if (result.ResultCode == "ResultCodeEPOrderAlreadySaved")
            {
                mess = result.ResultText;
                showExtended = false; // don't show technical error messages
            }
            else if (result.ResultCode == "ResultCodeResidentNotInSPAR")
            {
                mess = result.ResultText;
                showExtended = false; // don't show technical error messages
            }
            else
            {
                mess = "Ett nätverksfel uppstod. Försök gärna igen. Om problemet kvarstår kontakta support.";
            }

            if (showExtended == true)
            {
                mess = mess + " - " + result?.ResultText;
            }

            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, mess, "OK");
        }

        /// <summary>
        /// Both OK and OKWithWarning count as success and a null response fails. A non-null
        /// response must carry a non-null Result.
        /// </summary>
        public static bool IsOk(Response resp)
        {
            if (resp == null)
            {
                return false;
            }

            return resp.Result.ResultCode == "OK" || resp.Result.ResultCode == "OKWithWarning";
        }

        /// <summary>
        /// Three codes end the session. BlockingMessage shows the server's own text, while
        /// NotLoggedIn and NotAuthenticated show fixed texts. App.Logout runs after the alert is
        /// dismissed and goes to reconnect only for BlockingMessage and NotAuthenticated. Any other
        /// code, or a null response, returns false and does nothing else.
        /// </summary>
        public static async Task<bool> IsLoggedOut(Response resp)
        {
            bool isLoggedOut = false;
            bool goToReconnect = false;
            string mess = "";

            if (resp == null)
            {
                return false;
            }
            if (resp.Result.ResultCode == "BlockingMessage")
            {
                isLoggedOut = true;
                goToReconnect = true;
                mess = resp.Result.ResultText; // Text från backend vid blockade resident
            }
            else if (resp.Result.ResultCode == "NotLoggedIn")
            {
                isLoggedOut = true;
                mess = "Du har blivit utloggad. Vänligen logga in på nytt.";
            }
            else if (resp.Result.ResultCode == "NotAuthenticated")
            {
                isLoggedOut = true;
                goToReconnect = true;
                mess = "Kunde inte verifiera behörighet för appen. Var god försök igen senare.";
            }

            if (isLoggedOut == true)
            {                
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Information", mess, "OK");
                App.Logout(goToReconnect);
            }

            return isLoggedOut;
        }

        /// <summary>
        /// Finds the server's invalid-character marker, reads the number up to the next ')' as a
        /// 1-based position and shows the character at that spot in inputString. For example,
        /// "position=4)" with input "abc#def" picks index 3, which is "#". Returns true once the
        /// alert has started; no marker, or any parse or range failure, returns false.
        /// </summary>
        public static bool HandleIllegalCharsError(string error, string inputString)
        {
            try
            {
                string illegalCharsStr = "(Parameter 2 error: Text contains invalid character near position=";

                int index = error.IndexOf(illegalCharsStr);
                if (index != -1)   // If found
                {
                    string indexStr = error.Substring(index + illegalCharsStr.Length);

                    indexStr = indexStr.Substring(0, indexStr.IndexOf(')'));

                    int charIndex = int.Parse(indexStr) - 1;
                    string theChar = inputString.Substring(charIndex, 1);
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Felaktiga tecken", "Specialtecken som \"" + theChar + "\" stödjs inte.", "OK");
                    return true;
                }
            }
            catch (Exception)
            {                
            }

            return false;
        }

        /// <summary>
        /// Each call gets its own client, which the using blocks in Get and Post dispose.
        /// </summary>
        private static HttpClient MakeClient()
        {
            var httpClientHandler = new HttpClientHandler();

            return new HttpClient(httpClientHandler);
        }

        /// <summary>
        /// Convenience call with generic response type
        /// </summary>
        /// <typeparam name="ResponseType"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public async static Task<ResponseType> Get<ResponseType>(string func) where ResponseType : Response, new()
        {
            // func is appended as is, so it must carry its own path separator and query string.
            string url = App.Current.ServiceURL + func;
            try
            {
                using (var httpClient = MakeClient())
                {
                    return await httpClient.GetAsync<ResponseType>(url);
                }
            }
            catch (Exception ex)
            {
                // Network failures, timeouts and JSON errors all end up here. This relies on a new
                // ResponseType having a non-null Result. The full exception text goes into
                // ResultText, which HandleGeneralError shows only on a test server.
                ResponseType response = new ResponseType();
                response.Result.ResultCode = "NetworkConnectionError";
                response.Result.ResultText = ex.ToString(); 
                return response;
            }
        }

        /// <summary>
        /// Convenience call with generic response type
        /// </summary>
        /// <typeparam name="ResponseType"></typeparam>
        /// <typeparam name="RequestType"></typeparam>
        /// <param name="func"></param>
        /// <param name="req"></param>
        /// <returns></returns>
        public async static Task<ResponseType> Post<ResponseType, RequestType>(string func, RequestType req) where ResponseType : Response, new()
        {
            string url = App.Current.ServiceURL + func;
            try
            {
                using (var httpClient = MakeClient())
                {
                    return await httpClient.PostAsync<ResponseType, RequestType>(url, req);
                }
            }
            catch (Exception ex)
            {
                // Converts any exception to NetworkConnectionError in the same way as Get.
                ResponseType response = new ResponseType();
                response.Result.ResultCode = "NetworkConnectionError";
                response.Result.ResultText = ex.ToString();
                return response;
            }
        }
    }
}
