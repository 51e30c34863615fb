/*
 * Shows a message panel for a selected date with no free slots. SetData either shows an error with
 * a retry button, says no times are free, or points to the nearest later (else latest earlier)
 * available date with a show button. The target date is kept in GoToDate and handed out through
 * DateChange when the button is clicked, so SetData must run before a click.
 */
namespace App2.Views
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoTimeSlotToday : ContentView
    {
        private DateTime? GoToDate;
        private bool isError = false;
        public NoTimeSlotToday()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false only when availableDates holds no date other than the selected day. A
        /// non-null error takes precedence and never reads availableDates. Dates on the same
        /// calendar day as selectedDate count as neither ahead nor behind.
        /// </summary>
        public bool SetData(DateTime selectedDate, List<DateTime> availableDates, string error = null)
        {
            isError = !(error == null);
            var returnVar = true;
            if (isError)
            {
                GoToDate = selectedDate;
                labelHead.Text = error;
                button.IsVisible = true;
                button.Text = "Försök igen";
            }
            else
            {
                var inFrontOfCurrent = availableDates.Where(m => m.Date > selectedDate.Date);
                var behindCurrent = availableDates.Where(m => m.Date < selectedDate.Date);

                if (inFrontOfCurrent.Count() == 0 && behindCurrent.Count() == 0)
                {
                    GoToDate = null;
                    button.IsVisible = false;
                    labelHead.Text = "Det finns för närvarande inga lediga tider.";
                    returnVar = false;
                }
                else
                {
                    var innerText = "";
                    button.IsVisible = true;
                    button.Text = "Visa";
                    if (inFrontOfCurrent.Count() > 0)
                    {
                        GoToDate = inFrontOfCurrent.OrderBy(m => m).FirstOrDefault();
                        innerText = "Nästa lediga tid är " + GetNamedDate(GoToDate.GetValueOrDefault());
                    }
                    else
                    {
                        GoToDate = behindCurrent.OrderByDescending(m => m).FirstOrDefault();
                        innerText = "Den senast lediga tiden är " + GetNamedDate(GoToDate.GetValueOrDefault());
                    }

                    labelHead.Text = "Inga lediga tider hittades " + GetNamedDate(selectedDate) + "\n" + innerText;
                }
            }

            return returnVar;
        }

        string GetNamedDate(DateTime selectedDate)
        {
            var dt = selectedDate.Date;
            var today = DateTime.Now.Date;

            if (dt == today)			    return "idag";
            if (dt == today.AddDays(1))	    return "imorgon";
            // Past dates and dates within the coming week get only the Swedish weekday name; later
            // dates also get day/month.
            if (dt < today.AddDays(7))      return dt.ToString("'på' dddd", new CultureInfo("sv-SE"));
            
            return dt.ToString("'på' dddd 'den' d'/'M", new CultureInfo("sv-SE"));
        }

        public event EventHandler DateChange;

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The error path sends null as sender and the original selected date to retry;
            // otherwise this view sends the found date.
            if (isError) DateChange(null, new DateChangedEventArgs(DateTime.Now, GoToDate.GetValueOrDefault()));
            else DateChange(this, new DateChangedEventArgs(DateTime.Now, GoToDate.GetValueOrDefault()));
        }
    }
}
