/*
 * Checks 12-digit Swedish identity numbers. GetPatientIdType classifies a number as personnummer,
 * samordningsnummer or unknown from its century prefix, Luhn check digit and date part.
 * IsPatientIdOK accepts only the personnummer kind and gives back a Swedish error text otherwise.
 */
using System;
using System.Globalization;

namespace App2
{
    public static class ValidationHelper
    {
        public const string PERSONNUMMER = "SWEPNR";
        public const string SAMMORDNINGSNUMMER = "SWESNR";
        public const string UNKNOWN = "U";

        public static bool IsPatientIdOK(string patientId, out string msg)
        {
            string normalFormattingMsg = "Fel format på personnummer. Ange giltigt personnummer med 12 siffror.";

            // Dashes and surrounding spaces are removed first, so a dashed form is accepted.
            if (patientId != null)
            {
                patientId = patientId.Replace("-", "").Trim();                
            }

            try
            {
                // A null or non-numeric id throws here and is reported as a format error; the
                // parsed value is not kept.
                Int64.Parse(patientId);
            }
            catch (Exception)
            {
                msg = normalFormattingMsg;
                return false;
            }

            // Samordningsnummer and unknown ids both fail with the same message.
            if (GetPatientIdType(patientId) != ValidationHelper.PERSONNUMMER)
            {
                msg = normalFormattingMsg;
                return false;
            }

            msg = "";
            return true;
        }

        /// <summary>
        /// Never throws: any exception, such as one from a null id, yields UNKNOWN.
        /// </summary>
        private static string GetPatientIdType(string patientId)
        {
            try
            {
                patientId = patientId.Replace("-", "");

                string tempPatID;
                tempPatID = patientId;

                //Kolla för rena siffror
                Int64 Temp;
                if (!Int64.TryParse(tempPatID, out Temp))
                {
                    return UNKNOWN;
                }

                // Korrekt längd
                if (tempPatID.Length != 12)
                {
                    return UNKNOWN;
                }

                // Kolla århundratalet
                if (tempPatID.Substring(0, 2) != "18" &&
                    tempPatID.Substring(0, 2) != "19" &&
                    tempPatID.Substring(0, 2) != "20")
                {
                    return UNKNOWN;
                }

				// Ta bort de två första siffrorna och kontrollsiffran, sen kolla mot kontrollsiffran
				tempPatID = tempPatID.Substring(2, 9);

                // See explanation at http://sv.wikipedia.org/wiki/Luhns_algoritm

                //Lagra värden i denna sting
                string tempNr = "";
                //Lagra sista siffran i detta värde
                int retnar;
                //Int veriabel för att lagra summan av talen
                int summa = 0;

                //Loopa igenom talen och multiplicera med 2 för varje udda position och addera dessa sedan
                for (int i = tempPatID.Length; i > 0; i--)
                {
                    // The nine digits are counted 1 to 9 from the left. Odd positions are doubled,
                    // and a two-digit product is replaced by its digit sum, e.g. 7 becomes 14 and
                    // then 5.
                    retnar = 0;
                    switch (i)
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 9:
                            retnar = Convert.ToInt32(tempPatID.Substring(i - 1, 1));
                            retnar = retnar * 2;
                            tempNr = retnar.ToString();
                            if (retnar > 9)
                            {
                                retnar = Convert.ToInt32(tempNr.Substring(0, 1)) + Convert.ToInt32(tempNr.Substring(1, 1));
                            }
                            break;
                        default:
                            retnar = Convert.ToInt32(tempPatID.Substring(i - 1, 1));
                            break;
                    }
                    summa = summa + retnar;
                }

                //Räkna ut kontrollsiffran
                string kontroll1 = summa.ToString();
                // The check digit is 10 minus the last digit of the sum, or 0 when that digit is
                // 0: a sum of 21 needs 9, and a sum of 30 needs 0.
                string kontroll2 = kontroll1.Substring(kontroll1.Length - 1);
                int kontroll3;
                if (kontroll2 == "0") { kontroll3 = 0; } else { kontroll3 = Convert.ToInt32("10") - Convert.ToInt32(kontroll2); }

                //Jämför värden
                if (kontroll3.ToString() != patientId.Substring(11, 1))
                {
                    return UNKNOWN;
                }

                // Check dates
                string format = "yyMMdd";
                // The first six of the nine digits are read as yyMMdd, so the century prefix plays
                // no part in the date check.
                string checkStr = tempPatID.Substring(0, 6);
                DateTime parsedDate;
                if (DateTime.TryParseExact(checkStr, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsedDate))
                {
                    return PERSONNUMMER;
                }                                     

                // Ett samordningsnummer lägger till 60 på dagen. 10 mars blir till 70 mars
                checkStr = (int.Parse(checkStr) - 60).ToString("000000");
                // Subtracting 60 lowers only the day, e.g. 900161 becomes 900101, which parses as
                // a date. Padding to six digits keeps a leading zero, so 051270 gives "051210".
                if (DateTime.TryParseExact(checkStr, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsedDate))
                {
                    return SAMMORDNINGSNUMMER;
                }                                     

                return UNKNOWN;
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }
    }
}
