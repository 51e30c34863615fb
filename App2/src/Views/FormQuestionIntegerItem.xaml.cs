/*
 * Builds an integer question row with an entry preloaded with the answer, a unit label and a hint
 * built from the allowed range; ValueAsString reads and writes the entry text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FormQuestionIntegerItem : ContentView
	{
		#region Properties

		public string ValueAsString
		{
			get { return valueEntry.Text; }
			set
			{
				valueEntry.Text = value;
			}
		}

		public Entry Entry => valueEntry;

		#endregion

		public FormQuestionIntegerItem(string value, string unit, int minValue, int maxValue)
		{
			InitializeComponent();

			if (Device.RuntimePlatform == "iOS")
			{
				container.HeightRequest = 45;
				valueEntry.VerticalOptions = LayoutOptions.Fill;
			}

			// A null value shows as an empty entry.
			ValueAsString = value ?? "";
			unitLabel.Text = unit;

			// int.MinValue and int.MaxValue mean that side is unbounded: min 0 with max
			// int.MaxValue picks the "mer än 0" hint, and both extremes leave the hint empty.
			if (minValue == int.MinValue && maxValue == int.MaxValue)
			{
				infoLabel.Text = "";
			}
			else if (minValue == int.MinValue && maxValue != int.MaxValue)
			{
				infoLabel.Text = $"Ange ett heltal mindre än {maxValue}.";
			}
			else if (minValue != int.MinValue && maxValue == int.MaxValue)
			{
				infoLabel.Text = $"Ange ett heltal mer än {minValue}.";
			}
			else
			{
				infoLabel.Text = $"Ange ett heltal mellan {minValue} och {maxValue}.";
			}
		}
	}
}
