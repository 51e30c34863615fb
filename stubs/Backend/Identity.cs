// Stand-in for the e-ID identity service under /grandid (FederatedLogin, GetSession) for BankID
// and Freja login and signing. A session started with a personal number (another device) is
// pending on the first poll and complete on the next; one started without (this device) stays
// pending until the phone's e-ID app approves it through POST /grandid/Approve. A completed login
// session's ID is accepted by the backend as ResidentLoginSessionID.
using System.Security.Cryptography;
using System.Text;
using _WELVOTRO.MobileCommon.Login;

namespace Backend
{
    public class EidSession
    {
        public string SessionID, AutoStartToken, AuthRef, PersonalNumber, VisibleData, NonVisibleData, Signature;
        public bool Freja, Sign, Approved, Cancelled;
        public int Polls;
    }

    public partial class State
    {
        public readonly Dictionary<string, EidSession> EidSessions = new();
        public readonly Dictionary<string, string> LoginSessions = new();  // session ID -> personal number
        readonly Dictionary<string, string> signatures = new();  // signature -> personal number

        static string FromBase64(string value) => string.IsNullOrEmpty(value) ? null : Encoding.UTF8.GetString(Convert.FromBase64String(value));

        public void MapIdentity(WebApplication app)
        {
            app.MapPost("/grandid/FederatedLogin", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                lock (this)
                    return Server.Json(FederatedLogin(ctx.Request.Query, form));
            });
            app.MapGet("/grandid/GetSession", (HttpContext ctx) =>
            {
                lock (this)
                    return Server.Json(GetSession(ctx.Request.Query["sessionId"]));
            });
            app.MapPost("/grandid/Approve", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                lock (this)
                    return Approve(form);
            });
        }

        object FederatedLogin(IQueryCollection query, IFormCollection form)
        {
            var settings = Data.Settings;
            string key = query["authenticateServiceKey"];
            if (query["apiKey"] != settings.GrandIDAPIKey || !new[] { settings.GrandIDAuthenticateServiceKey2, settings.GrandIDBankIDOnFileAuthenticateServiceKey, settings.GrandIDFrejaAuthenticateServiceKey }.Contains(key))
                return new LoginResponseBankID { errorObject = new ErrorObject { code = "UNKNOWN_APIKEY", message = "Okänd nyckel." } };
            var s = new EidSession
            {
                SessionID = Guid.NewGuid().ToString("N"),
                AutoStartToken = Guid.NewGuid().ToString(),
                AuthRef = Guid.NewGuid().ToString(),
                Freja = key == settings.GrandIDFrejaAuthenticateServiceKey,
                PersonalNumber = string.IsNullOrEmpty(form["personalNumber"]) ? null : form["personalNumber"].ToString(),
                VisibleData = FromBase64(form["userVisibleData"]),
                NonVisibleData = FromBase64(form["userNonVisibleData"]),
            };
            s.Sign = s.VisibleData != null;
            EidSessions[s.SessionID] = s;
            if (s.Freja)
                return new LoginResponseFreja { status = "STARTED", sessionId = s.SessionID, authRef = s.AuthRef };
            return new LoginResponseBankID { sessionId = s.SessionID, autoStartToken = s.AutoStartToken };
        }

        object GetSession(string sessionID)
        {
            if (!EidSessions.TryGetValue(sessionID ?? "", out var s))
                return new GetSessionResponseBankID { errorObject = new ErrorObject { code = "NOTLOGGEDIN", message = "Sessionen finns inte." } };
            s.Polls++;
            bool done = !s.Cancelled && (s.Approved || (s.PersonalNumber != null && s.Polls > 1));
            if (s.Freja && !done)
                return new GetSessionResponseFreja { sessionId = s.SessionID, statusObject = new StatusObjectFreja { code = s.Cancelled ? "CANCELED" : "STARTED" } };
            if (!done)
            {
                var message = s.Cancelled ? new ErrorMessageBankID { status = "failed", hintCode = "userCancel" } : new ErrorMessageBankID { status = "pending", hintCode = "outstandingTransaction" };
                return new GetSessionResponseBankID { sessionId = s.SessionID, errorObject = new ErrorObject { code = "BANKID_MSG", message = Newtonsoft.Json.Linq.JObject.FromObject(message) } };
            }
            var pnr = s.PersonalNumber;
            var person = Resident(pnr).Profile;
            if (s.Sign)
                signatures[s.Signature ??= Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(s.SessionID + pnr + s.VisibleData + s.NonVisibleData)))] = pnr;
            else
                LoginSessions[s.SessionID] = pnr;
            if (s.Freja)
                return new GetSessionResponseFreja
                {
                    sessionId = s.SessionID,
                    username = pnr,
                    userAttributes = new GetSessionUserAttributesFreja
                    {
                        status = "APPROVED", userInfoType = "SSN", minRegistrationLevel = "PLUS", authRef = s.AuthRef, signRef = s.Sign ? s.AuthRef : null,
                        timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                        requestedAttributes = new RequestedUserAttributesFreja { basicUserInfo = new BasicUserInfoFreja { name = person.FirstName, surname = person.LastName }, ssn = new SsnFreja { ssn = pnr, country = "SE" } },
                        signatureData = s.Sign ? new SignatureDataFreja { userSignature = s.Signature, certificateStatus = "GOOD" } : null,
                    },
                };
            // When signing, ocspResponse is the fixed text "GOOD" in this stub. BankID gives a
            // base64-encoded OCSP response there instead.
            return new GetSessionResponseBankID
            {
                sessionId = s.SessionID,
                username = pnr,
                userAttributes = new GetSessionUserAttributesBankID
                {
                    personalNumber = pnr, name = person.FirstName + " " + person.LastName, givenname = person.FirstName, surname = person.LastName,
                    notBefore = DateTime.Today.ToString("yyyy-MM-dd"), notAfter = DateTime.Today.AddYears(2).ToString("yyyy-MM-dd"),
                    signature = s.Signature, ocspResponse = s.Sign ? "GOOD" : null,
                },
            };
        }

        /// <summary>
        /// The phone's e-ID app approves (or with cancel=true declines) the session it was started
        /// with: form fields autostarttoken (BankID) or transactionReference (Freja), personalNumber.
        /// </summary>
        IResult Approve(IFormCollection form)
        {
            string token = form["autostarttoken"], reference = form["transactionReference"], pnr = form["personalNumber"];
            var s = EidSessions.Values.FirstOrDefault(m => (!string.IsNullOrEmpty(token) && m.AutoStartToken == token) || (!string.IsNullOrEmpty(reference) && m.AuthRef == reference));
            if (s == null)
                return Results.NotFound();
            if (form["cancel"] == "true")
                s.Cancelled = true;
            else if (!ValidPnr(pnr) || (s.PersonalNumber != null && s.PersonalNumber != pnr))
                return Results.BadRequest("Fel personnummer.");
            else
            {
                s.PersonalNumber = pnr;
                s.Approved = true;
            }
            return Server.Json(new { s.SessionID, s.Approved, s.Cancelled });
        }
    }
}
