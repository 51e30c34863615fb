/*
 * Builds one offer row for a list by binding it to the offer, optionally showing a last-used date
 * and exposing the row to accessibility as one named element. The image comes from the offer, then
 * from a settings default, then a fixed file name.
 */
using System;
using System.Runtime.CompilerServices;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferListItem2 : ContentView
    {
        public OfferListItem2(Offer offer, DateTime? lastUsedDate = null, bool showSeparator = true, double padding = 10, bool showIsGiven = false)
        {
            InitializeComponent();
            BindingContext = offer;
            if (lastUsedDate.HasValue)
            {
                // The date shows day, short month and four-digit year. The suffix is added only
                // when showIsGiven is true. With no date, the label keeps its default visibility.
                lastUsed.Text = lastUsedDate.Value.ToString("d MMM yyyy") + (showIsGiven ? " (Tilldelat)" : "");
                lastUsed.IsVisible = true;
            }

            AutomationProperties.SetName(container, offer.OfferName + ", " + offer.ShortDescription);
            AutomationProperties.SetHelpText(container, "Knapp");

            AutomationProperties.SetIsInAccessibleTree(container, true);

            textColumn.Padding = new Thickness(padding, 0, 0, 0);

            var pic = offer?.BackgroundImage;
            // Whitespace-only counts as missing, so it also triggers the settings lookup.
            if (string.IsNullOrWhiteSpace(pic))
            {
                pic = AppHelper.ValueForKey(((App)Application.Current).Settings.SettingList,
                    "DEFAULTOFFERIMAGESOURCE", "");
            }

            if (string.IsNullOrWhiteSpace(pic)) pic = "undefined.jpg";

            offericon.Source = pic;
          
            if (!showSeparator)
            {
                separator.IsVisible = false;
            }
        }
    }
}
