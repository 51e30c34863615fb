/*
 * A form question control that lets the user pick a date, and a time when the format asks for one,
 * within bounds set by a restriction type, and hands the choice back as a string in the app's
 * storage format. The constructor sets the bounds from the restriction and widens them to cover
 * any saved timestamp or parsed initial value before seeding the pickers. When time is shown,
 * choosing a date runs AdjustTimeIfNeeded, which moves the time to the current clock time if it
 * lies past the bound on the boundary day. ValidateTimeInput applies the same two checks without
 * changing anything and returns a pass flag plus a message.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionDateTimeItem : ContentView
    {
        public DatePicker DatePicker { get { return this.datePicker;} }
        /// <summary>
        /// Builds the value from the date picker's day and the time picker's clock. When time is
        /// hidden, the hours, minutes and seconds stay zero, so the result is midnight of the
        /// picked day.
        /// </summary>
        public string ValueAsString { 
            get { 
                var year = this.datePicker.Date.Year;
                var month = this.datePicker.Date.Month;
                var day = this.datePicker.Date.Day;
                int hours = 0;
                int minutes = 0;
                int seconds = 0;
                if (isTimeVisible)
                {
                    hours = this.timePicker.Time.Hours;
                    minutes = this.timePicker.Time.Minutes;
                    seconds = this.timePicker.Time.Seconds;
                }

                DateTime dateTime = new DateTime(year, month, day, hours, minutes, seconds);
                return dateTime.ToString(AppHelper.GetDateTimeStorageFormat()); 
            } 
        }

        string dateFormatType;
        string dateRestrictionType;
        bool isTimeVisible;
        DateTime minDateTime;
        DateTime maxDateTime;
        
        public FormQuestionDateTimeItem(string valueAsString, string dateFormatType, string dateRestrictionType, DateTime? savedTimestamp)
        {
            InitializeComponent();

            // On iOS only, fixed height and widths are set for the container and both pickers.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.container.HeightRequest = 45;
                this.datePicker.VerticalOptions = LayoutOptions.Fill;
                this.timePicker.VerticalOptions = LayoutOptions.Fill;
                this.datePicker.WidthRequest = 151;
                this.timePicker.WidthRequest = 81;
            }

            this.dateFormatType = dateFormatType;
            this.dateRestrictionType = dateRestrictionType;
            // Only the exact value "DateAndTime" shows the time picker; any other value, null
            // included, hides it.
            isTimeVisible = dateFormatType == "DateAndTime";
            timePicker.IsVisible = isTimeVisible;

            var defaultValue = DateTime.Now;
            // "NowOrFuture" bounds the minimum at the current moment and "NowOrHistory" bounds the
            // maximum; any other restriction keeps the full DateTime range.
            if (dateRestrictionType == "NowOrFuture")
            {
                minDateTime = DateTime.Now;
            } else
            {
                minDateTime = DateTime.MinValue;
            }
            if (dateRestrictionType == "NowOrHistory")
            {
                maxDateTime = DateTime.Now;
            } else
            {
                maxDateTime = DateTime.MaxValue;
            }

            // Widening keeps an earlier stored answer selectable. For example, a saved timestamp
            // from yesterday with a minimum of now moves the minimum back to yesterday.
            if (savedTimestamp != null)
            {
                this.minDateTime = new DateTime(Math.Min(savedTimestamp.Value.Ticks, this.minDateTime.Ticks));
                this.maxDateTime = new DateTime(Math.Max(savedTimestamp.Value.Ticks, this.maxDateTime.Ticks));
            }

            DateTime currentDateTime;
            // If the string is empty or fails to parse, the default stays at now and the bounds
            // are not widened.
            if (!string.IsNullOrEmpty(valueAsString) && DateTime.TryParseExact(valueAsString, AppHelper.GetDateTimeStorageFormat(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out currentDateTime))
            {
                this.minDateTime = new DateTime(Math.Min(currentDateTime.Ticks, this.minDateTime.Ticks));
                this.maxDateTime = new DateTime(Math.Max(currentDateTime.Ticks, this.maxDateTime.Ticks));
                defaultValue = currentDateTime;
            }

            // Both bounds are assigned before Date, so the default date is set against the final
            // range.
            this.datePicker.MinimumDate = minDateTime;
            this.datePicker.MaximumDate = maxDateTime;
            this.datePicker.Date = defaultValue;
            if (isTimeVisible)
            {
                this.timePicker.Time = new TimeSpan(defaultValue.Hour, defaultValue.Minute, defaultValue.Second);
            }

            // The handler is attached after the initial Date is set, so seeding the pickers does
            // not trigger a time adjustment.
            datePicker.DateSelected += DatePicker_DateSelected;
        }

        public Tuple<bool, string> ValidateTimeInput()
        {
            if (isTimeVisible)
            {
                // These checks apply only on the boundary day. There, the picked time is compared
                // with the time of day stored in the bound.
                if (datePicker.Date == datePicker.MinimumDate && dateRestrictionType == "NowOrFuture" && timePicker.Time.Ticks < minDateTime.TimeOfDay.Ticks)
                {
                    return new Tuple<bool, string>(false, "Välj en tidpunkt framåt i tiden och försök igen");
                } else if (datePicker.Date == datePicker.MaximumDate && dateRestrictionType == "NowOrHistory" && timePicker.Time.Ticks > maxDateTime.TimeOfDay.Ticks)
                {
                    return new Tuple<bool, string>(false, "Välj en tidpunkt bakåt i tiden och försök igen");
                }
            }

            return new Tuple<bool, string>(true, null);
        }

        void AdjustTimeIfNeeded()
        {
            // Uses the same conditions as ValidateTimeInput, but resets the time instead of
            // reporting an error.
            if (datePicker.Date == datePicker.MinimumDate && dateRestrictionType == "NowOrFuture" && timePicker.Time.Ticks < minDateTime.TimeOfDay.Ticks)
            {
                var now = DateTime.Now;
                timePicker.Time = new TimeSpan(now.Hour, now.Minute, now.Second);
            }
            else if (datePicker.Date == datePicker.MaximumDate && dateRestrictionType == "NowOrHistory" && timePicker.Time.Ticks > maxDateTime.TimeOfDay.Ticks)
            {
                var now = DateTime.Now;
                timePicker.Time = new TimeSpan(now.Hour, now.Minute, now.Second);
            }
        }

        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (!isTimeVisible)
            {
                return;
            }

            AdjustTimeIfNeeded();
        }
    }
}
