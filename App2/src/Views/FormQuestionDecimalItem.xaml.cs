/*
 * A reusable view for entering a decimal answer, with a unit label and a hint line. The
 * constructor shows the stored value converted for display, picks a keyboard per platform and
 * chooses the hint from which bounds are set. ValueAsString turns the typed text back into storage
 * form.
 */
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionDecimalItem : ContentView
    {
        /// <summary>
        /// Falls back to an empty string when the conversion returns null.
        /// </summary>
        public string ValueAsString => AppHelper.StringToDoubleStringForStorage(valueEntry.Text) ?? "";

        public Entry Entry => valueEntry;

        public FormQuestionDecimalItem(string value, string unit, double minValue, double maxValue)
        {
            InitializeComponent();

            // iOS gets a fixed container height of 45 and the Numeric keyboard. Other platforms
            // get the Telephone keyboard.
            if (Device.RuntimePlatform == Device.iOS)
            {
                container.HeightRequest = 45;
                valueEntry.VerticalOptions = LayoutOptions.Fill;
                valueEntry.Keyboard = Keyboard.Numeric;
            }
            else
            {
                valueEntry.Keyboard = Keyboard.Telephone;
            }

            valueEntry.Text = AppHelper.StringToDoubleStringForDisplay(value) ?? "";
            unitLabel.Text = unit;

            // double.MinValue and double.MaxValue mean "no bound". For example, min 0 with max
            // double.MaxValue gives the lower-bound-only hint. The bounds only shape the hint text
            // here.
            if (minValue == double.MinValue &&
                maxValue == double.MaxValue)
            {
                infoLabel.Text = $"Ange ett decimaltal";
            }
            else if (minValue == double.MinValue &&
                maxValue != double.MaxValue)
            {
                infoLabel.Text = $"Ange ett decimaltal mindre än {maxValue}.";
            }
            else if (minValue != double.MinValue &&
                maxValue == double.MaxValue)
            {
                infoLabel.Text = $"Ange ett decimaltal mer än {minValue}.";
            }
            else
            {
                infoLabel.Text = $"Ange ett decimaltal mellan {minValue} och {maxValue}.";
            }
        }
    }
}
