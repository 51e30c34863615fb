/*
 * Shared static helpers and extension methods for the app's pages. They turn times, amounts,
 * names, personal numbers and URLs into Swedish display text, and map setting strings and numeric
 * type codes to icon glyphs and labels. They also split message text into tappable link spans and
 * run the platform permission prompts for camera, photos, notifications and video meetings. Many
 * methods read global state from App.Current (settings, unit list, issue manager) or
 * Application.Current.Resources, so the app must be running with that state loaded. The
 * issue-completion methods reload an issue, check the response through ServiceClient, and hand off
 * to one shared navigation routine.
 */
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using App2.Views;
using Newtonsoft.Json;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using System.Text.Json;

namespace App2
{
    public static class AppHelper
    {
        /// <summary>
        /// Reads a file bundled in the app package as text using Xamarin.Essentials. The stream and
        /// the reader are both disposed before returning. Errors from opening the file propagate to
        /// the caller.
        /// </summary>
        public static async Task<string> GetAppPackageFileAsStringAsync(string appPackageFileName)
        {
            var result = "";
            using (var fileStream = await FileSystem.OpenAppPackageFileAsync(appPackageFileName))
            {
                using (var reader = new StreamReader(fileStream))
                {
                    result = await reader.ReadToEndAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Makes the text white, or black when inverted. With useShadow set, it adds a blurred
        /// shadow in a contrasting translucent colour. Each call adds a new ShadowEffect without
        /// removing earlier ones.
        /// </summary>
        public static void SetFontColor(Label label, bool inverted, bool useShadow = true)
        {
            label.TextColor = inverted ? Color.Black : Color.White;
            if (useShadow)
                label.Effects.Add(
                    new ShadowEffect { DistanceX = 0, DistanceY = 0, Radius = 10, Color = inverted ? Color.FromHex("#77FFFFFF") : Color.FromHex("#99000000") }
                );
        }

        /// <summary>
        /// Returns the value of the first setting whose key matches exactly (case-sensitive). It
        /// returns defaultValue when the list is null, when no key matches, or when the matched
        /// value is null. If keys are duplicated, the earliest entry wins.
        /// </summary>
        public static string ValueForKey(this List<Setting> settingList, string key, string defaultValue = "")
        {
            if (settingList == null)
                return defaultValue;
            var returnValue = settingList.Where(m => m.Key == key).Select(m => m.Value).FirstOrDefault();
            return returnValue ?? defaultValue;
        }

        /// <summary>
        /// Refreshing is done by reloading the app's extended settings as a whole.
        /// </summary>
        public static void GivenOffersRefresh()
        {
            App.Current.LoadExtendedSettings();
        }

        /// <summary>
        /// Refreshes only when no issue is involved (issueID null or 0) and givenOfferID is
        /// positive. A null givenOfferID makes the comparison false, so nothing happens.
        /// </summary>
        public static void GivenOfferMaybeUsed(int? issueID, int? givenOfferID)
        {
            if (issueID.GetValueOrDefault() == 0 && givenOfferID > 0)
                GivenOffersRefresh();
        }

        /// <summary>
        /// Builds Swedish text such as "1 dag, 2 timmar, 5 minuter" for the distance between now
        /// and start, in either direction. One minute is added to the span, so a partial minute
        /// rounds up. Example: start 90 seconds ahead gives 150 seconds, which shows as "2
        /// minuter".
        /// </summary>
        public static string TimeTo(DateTime start, bool insertNewLines = false)
        {
            // Each non-empty component ends with this glue (comma plus space, or comma plus
            // newline). The last one is stripped further down.
            var glue = "," + (insertNewLines ? Environment.NewLine : " ");
            var compareNow = DateTime.Now;
            TimeSpan diff;
            if (compareNow < start)
            {
                diff = start - compareNow.AddMinutes(-1);
            }
            else
            {
                diff = compareNow.AddMinutes(1) - start;
            }
            // Uses the Days, Hours and Minutes fields, not the totals, so 26 hours shows as "1
            // dag, 2 timmar". Seconds are dropped. Singular forms are dag, timme, minut; plural
            // forms are dagar, timmar, minuter. Zero components are left out.
            var value = string.Format("{0}{1}{2}", diff.Duration().Days > 0 ? string.Format("{0:0} dag{1}{2}", diff.Days, diff.Days == 1 ? String.Empty : "ar", glue) : string.Empty, diff.Duration().Hours > 0 ? string.Format("{0:0} timm{1}{2}", diff.Hours, diff.Hours == 1 ? "e" : "ar", glue) : string.Empty, diff.Duration().Minutes > 0 ? string.Format("{0:0} minut{1}{2}", diff.Minutes, diff.Minutes == 1 ? String.Empty : "er", glue) : string.Empty);

            // Removes the trailing glue so the text does not end with a comma.
            if (value.EndsWith(glue))
                value = value.Substring(0, value.Length - glue.Length);

            if (string.IsNullOrEmpty(value))
                value = "0 minuter";
            return value;
        }

        /// <summary>
        /// Short relative text. On the same calendar day it gives "om X tim, Y min", rounded up by
        /// one minute as in TimeTo. Tomorrow gives "imorgon", and a date more than one calendar day
        /// away gives "om N dagar". Today's date with no parts gives "om 0 min". Yesterday returns
        /// an empty string.
        /// </summary>
        public static string TimeToShort(DateTime start)
        {
            var compareNow = DateTime.Now;
            if (start.Date == compareNow.Date)
            {
                TimeSpan diff;
                if (compareNow < start)
                {
                    diff = start - compareNow.AddMinutes(-1);
                }
                else
                {
                    diff = compareNow.AddMinutes(1) - start;
                }

                // Only non-zero hour and minute parts are listed. A same-day difference never has
                // a days part.
                var diffText = new List<string>();
                if (diff.Duration().Hours > 0)
                {
                    diffText.Add($"{diff.Hours} tim");
                }
                if (diff.Duration().Minutes > 0)
                {
                    diffText.Add($"{diff.Minutes} min");
                }

                string value;

                // Example: start 95 minutes ahead becomes 96 minutes, which gives "om 1 tim, 36
                // min".
                if (diffText.Count > 0)
                    value = string.Join(", ", diffText);
                else
                    value = "0 min";

                return "om " + value;
            }
            else
            {
                if (start.Date == compareNow.AddDays(1).Date)
                {
                    return "imorgon";
                }
                else
                {
                    // Only calendar dates are compared, so the time of day is ignored. A start two
                    // dates ahead gives "om 2 dagar".
                    var diff = start.Date - compareNow.Date;
                    if (diff.Duration().Days > 1)
                    {
                        return $"om {diff.Days} dagar";
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a product type code to a glyph in the app's icon font. Unknown codes give an empty
        /// string. The glyphs for 1, 2, 9 and 10 are the ones GetIconText returns for 7, 4, 10 and
        /// 11, so the two code schemes differ.
        /// </summary>
        public static string ProductTypeToIconText(int productType)
        {
            var value = "";
            switch (productType)
            {
                case 1:
                    value = "\uF073";
                    break;
                case 2:
                    value = "\uF15C";
                    break;
                case 9:
                    value = "\uF145";
                    break;
                case 10:
                    value = "\uF573";
                    break;
            }
            return value;
        }

        /// <summary>
        /// Default names returned by GetTimeTypeMap. These are writable static fields, so a change
        /// affects every later call.
        /// </summary>
        public static string BookingIsVirtual = "Videomöte";
        public static string BookingIsNotVirtual = "Mottagningsbesök";

        /// <summary>
        /// Virtual bookings always get the virtual icon and name. Otherwise the
        /// SOURCETIMETYPENAMING setting is read as '|'-separated rules of the form "match;name" or
        /// "match;name;hexIcon". The first rule whose match text occurs in the source name,
        /// ignoring case, supplies the name and an optional icon. If no rule matches, or the name
        /// or setting is blank, the in-person icon and name are returned.
        /// </summary>
        public static TimeTypeMap GetTimeTypeMap(bool isvirtual, string sourceTimeTypeName)
        {
            if (isvirtual)
                return new TimeTypeMap() { Icon = GetIconLabel(isvirtual), Name = BookingIsVirtual };
            var naming = ValueForKey(App.Current.Settings.SettingList, "SOURCETIMETYPENAMING", "");
            if (!string.IsNullOrWhiteSpace(sourceTimeTypeName) && !string.IsNullOrWhiteSpace(naming))
            {
                var items = naming.Split(new char[] { '|' });
                foreach (var item in items)
                {
                    var elements = item.Split(new char[] { ';' });
                    // Rules with fewer than two fields are skipped. Example: the rule
                    // "ABC;Lab;F0C3" and the source name "abc test" give the name "Lab" and the
                    // glyph for code point 0xF0C3.
                    if (elements.Length > 1 && (sourceTimeTypeName.ToUpper().Contains(elements.ElementAt(0).ToUpper())))
                    {
                        var icon = GetIconLabel(isvirtual);
                        // A third field that is not valid hex is ignored, and the default
                        // in-person icon is kept.
                        try
                        {
                            if (elements.Length > 2)
                                icon = ((char)System.Int32.Parse(elements.ElementAt(2), System.Globalization.NumberStyles.HexNumber)).ToString();
                        }
                        catch { }
                        return new TimeTypeMap() { Icon = icon, Name = elements.ElementAt(1) };
                    }
                }
            }
            return new TimeTypeMap() { Icon = GetIconLabel(isvirtual), Name = BookingIsNotVirtual };
        }

        /// <summary>
        /// Glyph for a virtual versus an in-person booking. GetTimeTypeMap also uses it as its
        /// fallback icon.
        /// </summary>
        public static string GetIconLabel(bool isVirtual)
        {
            if (isVirtual)
                return "\uF03D";
            return "\uF1AD";
        }

        /// <summary>
        /// The marker is drawn filled in Proceed mode only for the step that equals the next step.
        /// In FullInteraction mode it is filled when the view model marks the step active. In every
        /// other mode it is hollow.
        /// </summary>
        public static bool IsPathwayBallSolid(PathwayStep pathwayStep, PathwayStepViewModel pathwayStepViewModel, PathwayStep nextPathwayStep, PathwayControlMode pathwayControlMode)
        {
            return ((pathwayControlMode == PathwayControlMode.Proceed) && (pathwayStep == nextPathwayStep)) ||
                 ((pathwayControlMode == PathwayControlMode.FullInteraction) && pathwayStepViewModel.StepIsActive);
        }

        /// <summary>
        /// Builds the step's header span at medium size, plus an optional description on the next
        /// line at small size. Colours come from app resources: darker when the step can be opened
        /// and the mode is not NoFunctionality, lighter otherwise. Header must be non-null because
        /// Trim is called on it.
        /// </summary>
        public static FormattedString GetFormattedHeaderAndDescription(this PathwayStep pathwayStep, PathwayControlMode mode)
        {
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = pathwayStep.Header.Trim(), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = pathwayStep.CanBeOpened && (mode != PathwayControlMode.NoFunctionality) ? (Color)Application.Current.Resources["DarkTextColor"] : (Color)Application.Current.Resources["MediumTextColor"] });
            if (!string.IsNullOrWhiteSpace(pathwayStep.Description))
            {
                // The line break is its own small span, so the gap takes the description's font
                // size.
                formattedString.Spans.Add(new Span { Text = Environment.NewLine, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
                formattedString.Spans.Add(new Span { Text = pathwayStep.Description?.Trim() ?? "", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = pathwayStep.CanBeOpened && (mode != PathwayControlMode.NoFunctionality) ? (Color)Application.Current.Resources["MediumTextColor"] : (Color)Application.Current.Resources["LightTextColor"] });
            }
            return formattedString;
        }

        /// <summary>
        /// Tries Swedish culture first, then the current culture, then invariant. Only a decimal
        /// separator is allowed: no sign, thousands separator or exponent. So "3,5" parses under
        /// sv-SE, while "3.5" falls through to a later culture. Negative numbers and null return
        /// null, apart from the two exact strings below.
        /// </summary>
        public static double? StringToDouble(this string toDouble)
        {
            double? result = null;

            if (double.TryParse(toDouble, NumberStyles.AllowDecimalPoint, new CultureInfo("sv-SE"), out double resultSE))
            {
                result = resultSE;
            }
            else if (double.TryParse(toDouble, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out double resultCultureInfo))
            {
                result = resultCultureInfo;
            }
            else if (double.TryParse(toDouble, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double resultInvariantCulture))
            {
                result = resultInvariantCulture;
            }
            else if (toDouble == "-1,79769313486232E+308")
            {
                result = double.MinValue;
            }
            else if (toDouble == "1,79769313486232E+308")
            {
                result = double.MaxValue;
            }

            return result;
        }

        /// <summary>
        /// True when any of the parse attempts in StringToDouble succeeds.
        /// </summary>
        public static bool IsDouble(this string toDouble)
        {
            return toDouble.StringToDouble() != null;
        }

        //Display
        public static string StringToDoubleStringForDisplay(this string toDouble)
        {
            // For numeric input, replaces '.' with the current culture's decimal separator. Commas
            // are left as they are, and non-numeric input gives null.
            if (toDouble.IsDouble())
            {
                return toDouble.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            }
            return null;
        }

        //Storage
        public static string StringToDoubleStringForStorage(this string toDouble)
        {
            // Normalises a comma decimal to '.' for storage, e.g. "3,5" becomes "3.5". Non-numeric
            // input gives null.
            if (toDouble.IsDouble())
            {
                return toDouble.Replace(',', '.');
            }
            return null;
        }

        /// <summary>
        /// Replaces newline sequences with spaces, trims, and limits the result to 40 characters.
        /// Text longer than 37 characters keeps its first 37 plus "...", so a 50-character text
        /// becomes exactly 40. Null input throws.
        /// </summary>
        public static string ToSummary(this string val)
        {
            var addition = "...";
            var nrOfChars = 40;
            var maxChars = nrOfChars - addition.Length;
            var returnValue = val.Replace(Environment.NewLine, " ").Trim();
            if (returnValue.Length > maxChars)
            {
                returnValue = returnValue.Substring(0, maxChars) + addition;
            }
            return returnValue;
        }

        /// <summary>
        /// Formats "visit address, postal code city", or just "postal code city" when there is no
        /// visit address. The outer Trim removes the spaces left when parts are null.
        /// </summary>
        public static string Address(this Unit unit)
        {
            // visit address first
            if (string.IsNullOrWhiteSpace(unit.VisitAddress))
            {
                return (unit.PostalCode?.Trim() + " " + unit.PostalCity).Trim();
            }
            return (unit.VisitAddress + ", " + unit.PostalCode?.Trim() + " " + unit.PostalCity).Trim();
        }

        /// <summary>
        /// Lowercases the whole string, then uppercases the first character: "HELLO World" becomes
        /// "Hello world". Empty input is returned unchanged, and null throws on Length.
        /// </summary>
        public static string SentenceCase(string input)
        {
            if (input.Length < 1)
                return input;

            string lower = input.ToLower();
            return lower[0].ToString().ToUpper() + lower.Substring(1);
        }

        /// <summary>
        /// Trims only spaces, newlines, carriage returns and tabs from both ends. Other whitespace,
        /// such as non-breaking spaces, stays. Null passes through.
        /// </summary>
        public static string TrimCrap(this string s)
        {
            if (s == null)
                return s;
            var crap = new[] { ' ', '\n', '\r', '\t' };
            return s.Trim(crap);
        }

        /// <summary>
        /// Fourteen digits from year to second with no separators, so stored values of equal length
        /// sort as text in time order.
        /// </summary>
        public static string GetDateTimeStorageFormat()
        {
            return "yyyyMMddHHmmss";
        }

        /// <summary>
        /// Gives "Idag", "Igår" or "Imorgon" for today, yesterday or tomorrow, and "day/month" with
        /// no year otherwise, followed by HH:mm. The glue is a newline or a space. DateTime.Now is
        /// read anew for each comparison.
        /// </summary>
        public static string FormatDateTime(DateTime dateTime, bool insertNewLine)
        {
            var glue = insertNewLine ? System.Environment.NewLine : " ";
            var dateString =
                dateTime.ToString("HH:mm");
            var dayString =
                dateTime.Date == DateTime.Now.Date
                    ? "Idag"
                    : dateTime.Date == DateTime.Now.AddDays(-1).Date
                        ? "Igår"
                        : dateTime.Date == DateTime.Now.AddDays(1).Date
                            ? "Imorgon"
                            : dateTime.Date.Day + "/" + dateTime.Date.Month;
            return dayString + glue + dateString;
        }

        /// <summary>
        /// Today shows only the time, yesterday and tomorrow show a word, and any other date shows
        /// yyyy-MM-dd. The time is never appended here.
        /// </summary>
        public static string FormatDateTime_TimeOrDay(DateTime dateTime)
        {
            return
                dateTime.Date == DateTime.Now.Date
                    ? dateTime.ToString("HH:mm")
                    : dateTime.Date == DateTime.Now.AddDays(-1).Date
                        ? "Igår"
                        : dateTime.Date == DateTime.Now.AddDays(1).Date
                            ? "Imorgon"
                            // Length fixed without regarding culture info
                            : dateTime.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Uses the same day word or yyyy-MM-dd as FormatDateTime_TimeOrDay, but always appends
        /// HH:mm after a space.
        /// </summary>
        public static string FormatDateTimeBooking(DateTime dateTime)
        {
            var value = dateTime.ToString("HH:mm");
            var dayString =
                dateTime.Date == DateTime.Now.Date
                    ? "Idag"
                    : dateTime.Date == DateTime.Now.AddDays(-1).Date
                        ? "Igår"
                        : dateTime.Date == DateTime.Now.AddDays(1).Date
                            ? "Imorgon"
                            // Length fixed without regarding culture info
                            : dateTime.ToString("yyyy-MM-dd");
            return dayString + " " + value;
        }

        /// <summary>
        /// Lowercase words for today, yesterday and two days ago. Every other date, including
        /// tomorrow and later, uses the sv-SE long form with a weekday abbreviation. The time is
        /// appended only on request.
        /// </summary>
        public static string FormatDateTimeChat(DateTime dateTime, bool includeTime)
        {
            var dayString =
                dateTime.Date == DateTime.Now.Date
                    ? "idag"
                    : dateTime.Date == DateTime.Now.AddDays(-1).Date
                        ? "igår"
                        : dateTime.Date == DateTime.Now.AddDays(-2).Date
                            ? "i förrgår"
                        // Make sure the date format is not affected by the languague setting of the device
                        : dateTime.ToString("ddd d MMMM yyyy", CultureInfo.CreateSpecificCulture("sv-SE"));
            if (includeTime)
                dayString += " " + dateTime.ToString("HH:mm");
            return dayString;
        }

        /// <summary>
        /// Needs at least 12 characters and splits them 2 + 6 + 4: "123456789012" becomes "12
        /// 345678-9012". Characters past the twelfth are dropped, and shorter input throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string FormatPnr(string pnrRaw)
        {
            return pnrRaw.Substring(0, 2) + " " + pnrRaw.Substring(2, 6) + "-" + pnrRaw.Substring(8, 4);
        }

        /// <summary>
        /// In pnr mode it returns "first last" only when both names are present; otherwise it
        /// returns FormatPnr(pnr), which then needs a 12-character pnr. Without pnr mode it joins
        /// the non-blank names with one space, and the result may be empty.
        /// </summary>
        public static string FormatName(string firstName, string lastName, string pnr, bool usePnrIfNameNotComplete)
        {
            var returnValue = "";
            if (usePnrIfNameNotComplete)
            {
                if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName))
                {
                    returnValue = FormatPnr(pnr);
                }
                else
                {
                    returnValue = firstName + " " + lastName;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(firstName))
                {
                    returnValue += firstName;
                }
                if (!string.IsNullOrWhiteSpace(lastName))
                {
                    if (returnValue.Length > 0)
                    {
                        returnValue += " ";
                    }
                    returnValue += lastName;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Scales each 0–1 channel to 0–255 with truncation and writes #AARRGGBB, or #RRGGBB
        /// without alpha. Alpha comes first, as in the FromHex strings above. Example: opaque (1,
        /// 0.5, 0) gives 255, 127, 0, which becomes "#FFFF7F00".
        /// </summary>
        public static string XamarinColorToHex(Color color, bool includeAlphaChannel = true)
        {
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);
            int a = (int)(color.A * 255);
            string alpha = includeAlphaChannel ? $"{a:X2}" : "";
            string hex = $"#{alpha}{r:X2}{g:X2}{b:X2}";
            return hex;
        }

        /// <summary>
        /// Writes bit i to position 31 - i, so the most significant bit ends up leftmost. Example:
        /// 5 gives 29 zeros then "101". For negative numbers bit 31 is also tested, so -1 gives 32
        /// ones.
        /// </summary>
        public static string GetIntBinaryString(int n)
        {
            char[] b = new char[32];
            int pos = 31;
            int i = 0;

            while (i < 32)
            {
                if ((n & (1 << i)) != 0)
                {
                    b[pos] = '1';
                }
                else
                {
                    b[pos] = '0';
                }
                pos--;
                i++;
            }
            return new string(b);
        }

        /// <summary>
        /// Marks the progress view done, then reloads the issue. On success it pads the wait to at
        /// least delay milliseconds, shows an optional confirmation, and navigates. On a logged-out
        /// response it stops silently. On any other failure it hands off to the general error
        /// handler and removes the progress view from the page.
        /// </summary>
        public static async Task IssueItemDone(
            string progressMessage,
            int issueID,
            ContentPage contentPage,
            AbsoluteLayout fullPage,
            Progress progress,
            string confirmMessage = null,
                                  int delay = 2000)
        {
            progress.SetDone(progressMessage);
            // Only the issue fetch is timed; that time is later subtracted from the delay.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var resp = await App.Current.IssueManager.GetIssueResponse(issueID);
            stopWatch.Stop();
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result, null);
                fullPage.Children.Remove(progress);
                return;
            }
            //subtract the time it took to fetch the issue from the delay
            var timediff = int.Parse(stopWatch.ElapsedMilliseconds.ToString());
            if (delay > timediff)
            {
                delay = delay - timediff;
                await Task.Delay(delay);
            }
            if (!string.IsNullOrWhiteSpace(confirmMessage))
            {
                // The progress view is hidden before the alert is shown. Navigation waits until
                // the user dismisses the alert.
                progress.IsVisible = false;
                await App.Current.MainPage.DisplayAlert(null, confirmMessage, "OK");
            }

            await IssueItemDoneNavigate(contentPage, resp.Issue);
        }

        /// <summary>
        /// If the root of the navigation stack is an IssuePage, it is redrawn and the stack pops
        /// back to it. Otherwise a between-steps page is pushed when the issue's pathway has a next
        /// step, and the modal is closed when it has none. The stack must be non-empty. The issue
        /// and its Pathway must be non-null when the root is not an IssuePage.
        /// </summary>
        private static async Task IssueItemDoneNavigate(ContentPage contentPage, Issue issue)
        {
            if (contentPage.Navigation.NavigationStack[0] is IssuePage issuePage)
            {
                issuePage.Redraw();
                await contentPage.Navigation.PopToRootAsync();
                return;
            }
            var nextStep = issue.Pathway.GetNextStep();
            if (nextStep != null)
                await contentPage.Navigation.PushAsync(new IssueBetweenStepsPage(issue));
            else
                await contentPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Same completion flow without a progress view. With updateIssue it reloads the issue and
        /// calls the failure callback before the error handling, or the success callback before
        /// navigating. Without updateIssue it uses the cached issue from IssueList, which must
        /// exist unless the root page is an IssuePage.
        /// </summary>
        public static async Task IssueItemDoneElegant(
                             int issueID,
                             ContentPage contentPage,
                             Action actionWhenSuccess,
                             Action actionWhenFail,
                                                    bool updateIssue)
        {
            if (updateIssue)
            {
                var resp = await App.Current.IssueManager.GetIssueResponse(issueID);
                if (await ServiceClient.IsLoggedOut(resp))
                    return;
                if (!ServiceClient.IsOk(resp))
                {
                    actionWhenFail?.Invoke();
                    await ServiceClient.HandleGeneralError(resp.Result, null);
                    return;
                }
                actionWhenSuccess?.Invoke();
                await IssueItemDoneNavigate(contentPage, resp.Issue);
            }
            else
            {
                var issue = App.Current.IssueManager.IssueList.FirstOrDefault(x => x.IssueID == issueID);
                actionWhenSuccess?.Invoke();
                await IssueItemDoneNavigate(contentPage, issue);
            }
        }

        /// <summary>
        /// Returns the index of the first IssuePage in the navigation stack, counted from the root,
        /// or -1 when there is none.
        /// </summary>
        public static int NavigationStackIssuePageIndex(ContentPage contentPage)
        {
            var issuePageIndex = -1;
            for (int i = 0; i < contentPage.Navigation.NavigationStack.Count; i++)
            {
                var pge = contentPage.Navigation.NavigationStack[i];
                if (pge is IssuePage)
                {
                    issuePageIndex = i;
                    break;
                }
            }
            return issuePageIndex;
        }

        public static string FormatUrlForPresentation(string url)
        {
            url = url.ToLower().Trim();
            url = url.Replace("http://www.", "");
            url = url.Replace("https://www.", "");
            url = url.Replace("http://", "");
            url = url.Replace("https://", "");
            if (url.StartsWith("www."))
                url = url.Substring(4);
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            return url;
        }

        public static string FormatUrlForOpening(string url)
        {
            if (url.ToLower().StartsWith("www."))
                url = "http://" + url;
            return url;
        }

        /// <summary>
        /// Null returns null. Otherwise the spans built by FormatStringWithHyperLinksAsSpans are
        /// added to one FormattedString in order.
        /// </summary>
        public static FormattedString FormatStringWithHyperLinks(string msg, Color textColor, Color hyperLinkColor)
        {
            if (msg == null)
                return null;
            var returnValue = new FormattedString();
            var spans = FormatStringWithHyperLinksAsSpans(msg, textColor, hyperLinkColor);
            spans.ForEach(x => returnValue.Spans.Add(x));
            return returnValue;
        }

        /// <summary>
        /// Each part from SplitStringWithHyperLinks becomes one span. Link parts get the link
        /// colour, an underline and a tap command that opens that part's own text through
        /// OpenUriSafe. The loop variable is fresh on each pass, so each command keeps its own
        /// link.
        /// </summary>
        public static List<Span> FormatStringWithHyperLinksAsSpans(string msg, Color textColor, Color hyperLinkColor)
        {
            if (msg == null)
                return null;
            var returnValue = new List<Span>();
            var parts = SplitStringWithHyperLinks(msg);
            foreach (var item in parts)
            {
                var span = new Span();
                span.Text = item.Item1;
                if (item.Item2)
                {
                    span.TextColor = hyperLinkColor;
                    span.TextDecorations = TextDecorations.Underline;
                    span.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => OpenUriSafe(item.Item1))
                    });
                }
                else
                {
                    span.TextColor = textColor;
                }
                returnValue.Add(span);
            }

            return returnValue;
        }

        /// <summary>
        /// Only link parts become labels, and plain text is dropped. Null input gives an empty
        /// list, unlike the span methods, which return null. The "underlinedLinkData" style must
        /// exist in the app resources.
        /// </summary>
        public static List<Label> ExtractHyperLinksAsLabels(string msg)
        {
            var returnValue = new List<Label>();
            if (msg == null)
                return returnValue;

            var parts = SplitStringWithHyperLinks(msg);
            foreach (var item in parts)
            {
                if (item.Item2)
                {
                    var element = new Label();
                    element.Text = item.Item1;
                    element.Style = (Style)Application.Current.Resources["underlinedLinkData"];
                    element.LineBreakMode = LineBreakMode.TailTruncation;
                    element.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() => OpenUriSafe(item.Item1))
                    });
                    AutomationProperties.SetHelpText(element, "Klicka för att öppna");
                    returnValue.Add(element);
                }
            }

            return returnValue;
        }

        public static List<Tuple<string, bool>> SplitStringWithHyperLinks(string msg)
        {
            if (msg == null)
                return null;

            var returnValue = new List<Tuple<string, bool>>();
            var pattern = @"(\t)|(\n)|( )";
            var parts = Regex.Split(msg, pattern);
            var sb = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                var currentPart = parts[i];
                var cur_part_check = currentPart.ToLower();
                bool is_website =
                    cur_part_check.StartsWith("http://") ||
                    cur_part_check.StartsWith("https://") ||
                    cur_part_check.StartsWith("www.")
                    ;
                if (is_website)
                {
                    // Pending plain text is flushed before the link, so the entries keep the
                    // original order.
                    if (sb.Length > 0)
                    {
                        returnValue.Add(new Tuple<string, bool>(sb.ToString(), false));
                        sb.Clear();
                    }
                    returnValue.Add(new Tuple<string, bool>(currentPart, true));
                }
                else
                {
                    sb.Append(currentPart);
                    // Plain text is flushed only at the last part. A trailing link leaves the
                    // buffer empty, so no extra entry follows it.
                    if (i == parts.Length - 1)
                    {
                        returnValue.Add(new Tuple<string, bool>(sb.ToString(), false));
                        sb.Clear();
                    }
                }
            }
            return returnValue;
        }

        public static void OpenUriSafe(string uriStringIn)
        {
            try
            {
                var uriString = FormatUrlForOpening(uriStringIn);
                Uri uri = new Uri(uriString);
                Launcher.OpenAsync(uri);
            }
            catch
            {
                App.Current.MainPage.DisplayAlert("Kunde inte öppna hemsidan", null, "OK");
            }
        }

        /// <summary>
        /// Returns the units whose IDs are in the list, sorted by name. Unknown IDs are ignored,
        /// and a null or empty list gives an empty list.
        /// </summary>
        public static List<Unit> GetUnits(List<int> unitIDList)
        {
            if (unitIDList?.Count() > 0)
            {
                return App.Current.UnitList.Where(m => unitIDList.Contains(m.UnitID)).OrderBy(m => m.UnitName).ToList();
            }
            return new List<Unit>();
        }

        /// <summary>
        /// A null ID gives null. Otherwise it returns the first unit with that ID, or null if none
        /// matches.
        /// </summary>
        public static Unit GetUnit(int? unitID)
        {
            if (unitID == null)
                return null;
            return App.Current.UnitList.FirstOrDefault(x => x.UnitID == unitID);
        }

        /// <summary>
        /// Sorts in place.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            // Collections with zero or one item are left alone. Moving items one at a time raises
            // Move notifications instead of replacing the collection.
            if (collection == null || collection.Count <= 1)
                return;
            var sorted = new List<T>(collection);
            sorted.Sort(comparison);

            // After step i, positions 0 to i hold the first i + 1 sorted items, so each later Move
            // only touches the unsorted tail.
            for (int i = 0; i < sorted.Count; i++)
            {
                collection.Move(collection.IndexOf(sorted[i]), i);
            }
        }

        /// <summary>
        /// Assumes the list is already sorted by the same comparer. It scans linearly for the first
        /// element not less than item and inserts there, so the new item goes before equal ones:
        /// adding 3 to [1,3,5] gives the new 3 at index 1.
        /// </summary>
        public static void AddSorted<T>(this ObservableCollection<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;
            int i = 0;
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;
            list.Insert(i, item);
        }

        /// <summary>
        /// On iOS 14 and later it starts the request without awaiting it, polls the status once a
        /// second until it is no longer Unknown, and returns that status. The poll runs for as long
        /// as the status stays Unknown. Other platforms simply await the standard request.
        /// </summary>
        public static async Task<PermissionStatus> RequestAsync_Fixed<TPermission>() where TPermission : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
            {
                Xamarin.Essentials.Permissions.RequestAsync<TPermission>();
                while ((await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
                {
                    await Task.Delay(1000);
                }
                return (await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>());
            }
            else
            {
                return await Xamarin.Essentials.Permissions.RequestAsync<TPermission>();
            }
        }

        /// <summary>
        /// Uses the platform's INotificationPermission from DependencyService, which must be
        /// registered. It requests only when the check is not Granted and returns true only for
        /// Granted.
        /// </summary>
        public static async Task<bool> AskForNotificationPermission()
        {
            var iNotificationPermission = DependencyService.Get<INotificationPermission>();
            var status = await iNotificationPermission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
                status = await iNotificationPermission.RequestAsync();
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Needs camera, storage or media, and photos all granted. On Android API 33 and later,
        /// media access goes through the platform IMediaPermission; otherwise StorageRead is used.
        /// All three are checked first, then each missing one is requested in that order. Any
        /// denial shows one alert and returns false.
        /// </summary>
        public static async Task<bool> AskForCameraPermissions()
        {
            // A null AndroidApiLevel counts as below 33.
            var isApi33OrHigher = Device.RuntimePlatform == Device.Android && App.Current.AndroidApiLevel != null && App.Current.AndroidApiLevel >= 33;
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            IMediaPermission mediaPermissionAndroidApi33OrHigher = null;
            PermissionStatus storageStatus;
            if (isApi33OrHigher)
            {
                mediaPermissionAndroidApi33OrHigher = DependencyService.Get<IMediaPermission>();
                storageStatus = await mediaPermissionAndroidApi33OrHigher.CheckStatusAsync();
            }
            else
                storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            var photosStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                cameraStatus = await RequestAsync_Fixed<Permissions.Camera>();
            }
            if (storageStatus != PermissionStatus.Granted)
            {
                if (isApi33OrHigher)
                {
                    storageStatus = await mediaPermissionAndroidApi33OrHigher.RequestAsync();
                }
                else
                {
                    storageStatus = await RequestAsync_Fixed<Permissions.StorageRead>();
                }
            }
            if (photosStatus != PermissionStatus.Granted)
            {
                photosStatus = await RequestAsync_Fixed<Permissions.Photos>();
            }
            var gotPermission =
                cameraStatus == PermissionStatus.Granted
                &&
                storageStatus == PermissionStatus.Granted
                &&
                photosStatus == PermissionStatus.Granted;
            if (!gotPermission)
            {
                await Application.Current.MainPage.DisplayAlert("Ingen åtkomst",
                    "Appen har inte tillåtelse till kameran eller att välja bilder från foton. Ändra dessa inställningar om du vill aktivera funktionaliteten.", "OK");
            }
            return gotPermission;
        }

        /// <summary>
        /// A video meeting needs camera and microphone. Android API 31 and later also needs phone
        /// and the platform Bluetooth permission; elsewhere those two start as Granted and are
        /// never requested. When anything is missing, an explanation is shown first and then each
        /// missing permission is requested. The method returns true only when all are granted.
        /// </summary>
        public static async Task<bool> CheckVideoMeetingPermissions()
        {
            var isApi31OrHigher =
                Device.RuntimePlatform == Device.Android &&
                App.Current.AndroidApiLevel != null &&
                App.Current.AndroidApiLevel >= 31;
            string title, msg;
            if (isApi31OrHigher)
            {
                title = "Åtkomst kamera, mikrofon, bluetooth & telefon";
                msg = "För att starta video krävs åtkomst till kamera, mikrofon, bluetooth och ringa/hantera telefonsamtal";
            }
            else
            {
                title = "Åtkomst kamera & mikrofon";
                msg = "För att starta video krävs åtkomst till kamera och mikrofon";
            }
            try
            {
                var statuscamera = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Camera>();
                var statusmic = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Microphone>();
                var statusphone = PermissionStatus.Granted;
                var statusbluetooth = PermissionStatus.Granted;
                IBluetoothPermission bluetoothPermissionAndroidApi31OrHigher = null;
                if (isApi31OrHigher)
                {
                    statusphone = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.Phone>();
                    bluetoothPermissionAndroidApi31OrHigher = DependencyService.Get<IBluetoothPermission>();
                    statusbluetooth = await bluetoothPermissionAndroidApi31OrHigher.CheckStatusAsync();
                }
                if ((statuscamera != PermissionStatus.Granted) ||
                    (statusmic != PermissionStatus.Granted) ||
                    (statusmic != PermissionStatus.Granted) ||
                    (statusphone != PermissionStatus.Granted) ||
                    (statusbluetooth != PermissionStatus.Granted))
                {
                    await Application.Current.MainPage.DisplayAlert(title, msg, "OK");
                    if (statuscamera != PermissionStatus.Granted)
                    {
                        statuscamera = await RequestAsync_Fixed<Permissions.Camera>();
                    }
                    if (statusmic != PermissionStatus.Granted)
                    {
                        statusmic = await RequestAsync_Fixed<Permissions.Microphone>();
                    }
                    if (statusphone != PermissionStatus.Granted)
                    {
                        statusphone = await RequestAsync_Fixed<Permissions.Phone>();
                    }
                    if (statusbluetooth != PermissionStatus.Granted)
                    {
                        // The Bluetooth helper is set only on API 31 and later, which is the only
                        // case where this status can be other than Granted.
                        statusbluetooth = await bluetoothPermissionAndroidApi31OrHigher.RequestAsync();
                    }
                }
                // The settings hint is shown for the first denied permission whose status is not
                // Unknown. If every missing one is Unknown, the method returns false with no
                // further alert.
                var msgAddition = msg + ". Tillåt detta i inställningar för appen och försök igen.";
                if (statuscamera == PermissionStatus.Granted && statusmic == PermissionStatus.Granted && statusphone == PermissionStatus.Granted && statusbluetooth == PermissionStatus.Granted)
                {
                    return true;
                }
                else if (statuscamera != PermissionStatus.Unknown && statuscamera != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert(title, msgAddition, "OK");
                }
                else if (statusmic != PermissionStatus.Unknown && statusmic != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert(title, msgAddition, "OK");
                }
                else if (statusphone != PermissionStatus.Unknown && statusphone != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert(title, msgAddition, "OK");
                }
                else if (statusbluetooth != PermissionStatus.Unknown && statusbluetooth != PermissionStatus.Granted)
                {
                    await Application.Current.MainPage.DisplayAlert(title, msgAddition, "OK");
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(title, msg + ". Kan inte starta video, försök igen.", "OK");
            }
            return false;
        }

        /// <summary>
        /// The media plugin is initialised before its capability flag is read. Without
        /// photo-library support, an alert is shown and false returned.
        /// </summary>
        public static async Task<bool> IsPickPhotoSupported()
        {
            await CrossMedia.Current.Initialize();
            bool isSupported;
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                isSupported = true;
            }
            else
            {
                isSupported = false;
                await Application.Current.MainPage.DisplayAlert("Fel", "Kunde inte få åtkomst till bildbibliotek", "OK");
            }
            return isSupported;
        }

        /// <summary>
        /// Both a camera and photo-taking support are required; otherwise an alert is shown and
        /// false returned.
        /// </summary>
        public static async Task<bool> IsTakePhotoSupported()
        {
            await CrossMedia.Current.Initialize();
            bool isSupported;
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                isSupported = true;
            }
            else
            {
                isSupported = false;
                await Application.Current.MainPage.DisplayAlert("Fel", "Kunde inte få åtkomst till kamera", "OK");
            }
            return isSupported;
        }

        /// <summary>
        /// True when start is no later than now plus the configured margin. With a 10-minute
        /// margin, a start 8 minutes ahead gives true and 12 minutes ahead gives false.
        /// </summary>
        public static bool NowIsGreaterThanMinTime(DateTime startTime)
        {
            var within = App.Current.Settings.VirtualMeetingAvailableWithinMinutesBeforeAndAfter;
            return (startTime <= DateTime.Now.AddMinutes(within));
        }

        /// <summary>
        /// True while the end time plus the margin has not yet passed.
        /// </summary>
        public static bool NowIsLessThanMaxTime(DateTime endTime)
        {
            var within = App.Current.Settings.VirtualMeetingAvailableWithinMinutesBeforeAndAfter;
            return endTime.AddMinutes(within) >= DateTime.Now;
        }

        /// <summary>
        /// A booking can be joined when it is not cancelled, is active, and now lies between start
        /// minus the margin and end plus the margin. Booking must be non-null. IsVirtual is not
        /// checked here, unlike the notification variant.
        /// </summary>
        public static bool IsVirtualMeetingPossibleToStart(IssueItemBooking issueItemBooking)
        {
            if (issueItemBooking == null)
                return false;

            return
                (!issueItemBooking.IsCancelled)
                &&
                issueItemBooking.IsActiveBooking
                &&
                NowIsGreaterThanMinTime(issueItemBooking.Booking.StartTime)
                &&
                NowIsLessThanMaxTime(issueItemBooking.Booking.EndTime);
        }

        /// <summary>
        /// A drop-in meeting can be joined once the unit has started it, until it is handled or
        /// the resident left the queue, and for at most 24 hours after its start.
        /// </summary>
        public static bool IsVirtualMeetingPossibleToStart(IssueItemDropIn issueItemDropIn)
        {
            // Example: started 23 hours ago and not yet handled gives true; 25 hours ago gives
            // false.
            if (issueItemDropIn?.MeetingStartedDateTime == null)
                return false;

            return
                (!issueItemDropIn.DropInStatusIsMeetingHandled)
                &&
                (!issueItemDropIn.DropInStatusIsCancelledByResident)
                &&
                issueItemDropIn.MeetingStartedDateTime.Value.AddHours(24) >= DateTime.Now;
        }

        /// <summary>
        /// The notification variant also requires a virtual booking. It opens at start minus the
        /// margin but closes exactly at the end time, with no margin after.
        /// </summary>
        public static bool IsVirtualMeetingPossibleToStartNotification(IssueItemBooking issueItemBooking)
        {
            if (issueItemBooking == null)
                return false;
            return
                (!issueItemBooking.IsCancelled)
                &&
                (issueItemBooking.Booking.IsVirtual)
                &&
                issueItemBooking.IsActiveBooking
                &&
                NowIsGreaterThanMinTime(issueItemBooking.Booking.StartTime)
                &&
                (issueItemBooking.Booking.EndTime > DateTime.Now);
        }

        /// <summary>
        /// Maps an icon type code to a glyph in the icon font; unknown codes give an empty string.
        /// Codes 3 and 5 share a glyph. Codes 1 and 2 give the same glyphs as GetIconLabel for
        /// in-person and virtual.
        /// </summary>
        public static string GetIconText(int iconType)
        {
            switch (iconType)
            {
                case 7:
                    return "\uF073";
                case 1:
                    return "\uF1AD";
                case 2:
                    return "\uF03D";
                case 5:
                    return "\uF086";
                case 6:
                    return "\uF1C1";
                case 4:
                    return "\uF15C";
                case 3:
                    return "\uF086";
                case 0:
                    return "\uF128";
                case 9:
                    return "\uF129";
                case 8:
                    return "\uF0C3";
                case 10:
                    return "\uF145";
                case 11:
                    return "\uF573";
                case 12:
                    return "\uE31E";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds a debug line. Text over 2048 characters gets a length header, and only its first
        /// 2048 characters are kept, followed by a cut marker. Null text prints as nothing after
        /// "resp: ".
        /// </summary>
        public static string JsonFormatForDebug(string responseType,string jsonString)
        {
            var debugMessage = "";
            if (jsonString != null && jsonString.Length > 2048)
            {
                debugMessage = $"DATA RECEIVED CHARS:::    {jsonString.Length} :::\n";
                debugMessage = debugMessage + responseType+ " resp: " + jsonString.Substring(0, 2048) + "\n.............. debugger cut length...........";
            }
            else
            {
                debugMessage = responseType + " resp: " + jsonString;
            }
            return debugMessage;
        }

        /// <summary>
        /// Groups without a HIDEIFEMPTY setting are always shown. Otherwise both lists are first
        /// limited to available collections. With ISASSIGNEDOFFERS and
        /// ISASSIGNEDOFFERS_ONLYSELECTED, the group shows if any given offer exists. With
        /// ISASSIGNEDOFFERS alone, it shows if a given offer or a group collection exists. With
        /// ONLYSELECTED alone, it needs a given offer inside the group. With neither, it needs a
        /// group collection. SettingList must be non-null.
        /// </summary>
        public static bool ShouldBeVisible(this OfferGroup offerGroup, List<int> availableOfferCollectionIDList, List<GivenOffer> givenOfferList)
        {
            if (!offerGroup.SettingList.Any(n => (n.Key == "HIDEIFEMPTY")))
            {
                return true;
            }
            // A null group list or a null given-offer list is treated as empty.
            var currentOfferCollectionIDList = offerGroup.OfferCollectionIDList?.Where(n => availableOfferCollectionIDList.Contains(n))?.ToList() ?? new List<int>();
            var currentGivenOfferCollectionIDList = givenOfferList?.Where(n => availableOfferCollectionIDList.Contains(n.OfferCollectionID))?.Select(n => n.OfferCollectionID)?.ToList() ?? new List<int>();

            var hasIsAsignedOffers = offerGroup.SettingList.Any(n => (n.Key == "ISASSIGNEDOFFERS"));
            var hasIsAsignedOffersOnlyChoosen = offerGroup.SettingList.Any(n => (n.Key == "ISASSIGNEDOFFERS_ONLYSELECTED"));

            if (hasIsAsignedOffers)
            {
                if (hasIsAsignedOffersOnlyChoosen)
                {
                    return currentGivenOfferCollectionIDList.Count() > 0;
                }
                else
                {
                    return (
                        (currentGivenOfferCollectionIDList.Count() > 0) ||
                        currentOfferCollectionIDList.Count() > 0
                        );
                }
            }
            else
            {
                if (hasIsAsignedOffersOnlyChoosen)
                {
                    return currentGivenOfferCollectionIDList.Intersect(currentOfferCollectionIDList).Count() > 0;
                }
                else
                {
                    return currentOfferCollectionIDList.Count() > 0;
                }
            }
        }

        /// <summary>
        /// Posts the IDs to the "SetBookingRead" service method; the response is not inspected. A
        /// null list throws on Count.
        /// </summary>
        public static async Task SetBookingRead(List<int> issueItemIDList)
        {
            if (issueItemIDList.Count == 0) return; // Do not bother the service if there is nothing to do
            var request = new SetBookingReadRequest() { IssueItemIDList = issueItemIDList };
            var resp = await ServiceClient.Post<SetBookingReadResponse, SetBookingReadRequest>("SetBookingRead", request);
        }

        /// <summary>
        /// The amount is in hundredths of the displayed unit. Null or 0 gives "0 SEK". Whole
        /// amounts show no decimals and others show two with the culture's separator: 5000 gives
        /// "50 SEK" and 12345 gives "123,45 SEK" under sv-SE.
        /// </summary>
        public static string AmountFormat(int? amount)
        {
            string amountFormatted;

            var cultureCode = "sv-SE";
            CultureInfo ci;

            // sv-SE is looked up in the platform's culture list before it is built. If it is
            // missing, invariant culture is used and 12345 shows as "123.45".
            if (DoesCultureExist(cultureCode))
            {
                ci = new CultureInfo(cultureCode);
            }
            else
            {
                ci = CultureInfo.InvariantCulture;
            }

            if (amount == null || amount == 0)
            {
                amountFormatted = "0";
            }
            else
            {
                // A remainder of 0 means a whole unit, so "F0" drops the decimals. Any other value
                // keeps exactly two.
                var format = ((0 == amount % 100) ? "{0:F0}" : "{0:0.00}");
                amountFormatted = string.Format(ci, format, (double?)amount / 100);
            }

            return (amountFormatted + " SEK");
        }

        /// <summary>
        /// Searches every culture the platform reports, ignoring case. The list is enumerated again
        /// on each call.
        /// </summary>
        private static bool DoesCultureExist(string cultureName)
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                              .Any(culture => string.Equals(culture.Name, cultureName, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
