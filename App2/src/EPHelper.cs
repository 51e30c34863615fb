using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;

namespace App2
{
    /// <summary>
    /// Lab orders (EP): the HTML parts of the order page and the test kit number.
    /// </summary>
    public static class EPHelper
    {
        /// <summary>
        /// The steps of a lab order as an HTML bar, currentStep (from 0) marked as current and the
        /// steps before it as done; all steps are marked undone when the order is undone. Material
        /// handling 2 means the resident handles a test kit; a kit registered when ordering needs
        /// no step of its own.
        /// </summary>
        public static string GetStatusBar(bool isImpersonalTestKit, bool? registerTestkitBeforeOrder, bool isUndone, int currentStep, int materialHandling, bool hasPreOrderDescription)
        {
            var steps = new List<string>();
            if (hasPreOrderDescription)
                steps.Add("Läs instruktionerna");
            steps.Add("Beställ");
            if (materialHandling == 2)
            {
                if (registerTestkitBeforeOrder != true)
                    steps.Add(isImpersonalTestKit ? "Registrera provtagningskit" : "Provtagningskit skickas till dig");
                steps.Add("Ta provet och skicka in det");
            }
            else
            {
                steps.Add("Lämna provet");
            }
            steps.Add("Provsvar");

            string html = "<div class='statusbar'>";
            for (int i = 0; i < steps.Count; i++)
            {
                string state = isUndone ? "undone" : i < currentStep ? "done" : i == currentStep ? "current" : "todo";
                html += "<div class='step " + state + "'>" + (i + 1) + ". " + Encode(steps[i]) + "</div>";
            }
            return html + "</div>";
        }

        /// <summary>
        /// header is plain text; messageHtml is HTML already (callers encode their text parts).
        /// </summary>
        public static string GetErrorHTML(string header, string messageHtml)
        {
            return "<div class='error'><h3>" + Encode(header) + "</h3><p>" + messageHtml + "</p></div>";
        }

        public static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        /// <summary>
        /// A test kit number is 16 letters or digits (the QR scan keeps the last 16 characters)
        /// and must be accepted by the backend. Returns an error text to show, or none when the
        /// error has already been shown.
        /// </summary>
        public static async Task<(bool valid, string errorText)> CheckTestkitNumberIsValid(string testkitNumber)
        {
            if (string.IsNullOrWhiteSpace(testkitNumber))
                return (false, "Ange provtagningskitets nummer.");
            if (!Regex.IsMatch(testkitNumber, "^[A-Za-z0-9]{16}$"))
                return (false, "Ogiltigt provtagningskitsnummer. Numret består av 16 bokstäver och siffror.");

            var request = new CheckTestkitNumberRequest
            {
                TestkitNumber = testkitNumber,
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber
            };
            var resp = await ServiceClient.Post<CheckTestkitNumberResponse, CheckTestkitNumberRequest>("CheckTestkitNumber", request);
            if (await ServiceClient.IsLoggedOut(resp))
                return (false, null);
            if (resp.Result.ResultCode == "LogicalError")
                return (false, resp.Result.ResultText);
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                return (false, null);
            }
            return (true, null);
        }

        /// <summary>
        /// Registers the kit on the ordered item; false when it failed, the error already shown.
        /// </summary>
        public static async Task<bool> RegisterTestkitNumber(IssueItemEP issueItemEP, string testkitNumber, DateTime sampleTakenDateTime)
        {
            var request = new RegisterTestkitNumberRequest
            {
                IssueItemID = issueItemEP.IssueItemID,
                TestkitNumber = testkitNumber,
                SampleDrawDateTime = sampleTakenDateTime,
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber
            };
            var resp = await ServiceClient.Post<RegisterTestkitNumberResponse, RegisterTestkitNumberRequest>("RegisterTestkitNumber", request);
            if (await ServiceClient.IsLoggedOut(resp))
                return false;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                return false;
            }
            return true;
        }
    }
}
