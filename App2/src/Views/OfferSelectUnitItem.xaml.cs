/*
 * Builds one list row for a unit: the constructor fills the name, address, distance,
 * favourite/listed glyphs and next-free-time labels, then builds an accessibility name from the
 * finished label texts. Search later shows or hides the row by matching a query against the name
 * and address labels the constructor set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferSelectUnitItem : ContentView
    {
        public OfferSelectUnitItem()
        {
            InitializeComponent();
        }

        public double MicroHalf
        {
            get
            {
                // Scales the next-time label's font size, so a FontSize of 20 gives 14.
                return labelNextTime.FontSize * 0.7;
            }
        }

        public OfferSelectUnitItem(_WELVOTRO.MobileCommon.Unit unit, string dist, DateTime? nextTimeN, bool isFavourite, bool isListed)
        {
            InitializeComponent();

            // Favorite&Listed icon
            string iconFont = "";
            if (isListed) iconFont += "\uf005";
            // A space is added only when both flags are set, so the glyphs are separated; with
            // neither flag the text stays empty and the label is hidden.
            if (isFavourite) iconFont += (iconFont.Length > 0 ? " " : "") + "\uf1da";
            labelFavouriteIcon.Text = iconFont;
            labelFavouriteIcon.IsVisible = iconFont.Length > 0;

            if (unit != null)
            {
                if (!string.IsNullOrWhiteSpace(unit.BackgroundImage))
                {
                    icon.Source = unit.BackgroundImage;
                }
                labelUnitName.Text = unit.UnitName;
                labelAddress.Text = AppHelper.Address(unit);
                // A blank dist leaves the distance label with whatever text the XAML gives it.
                if(!string.IsNullOrWhiteSpace(dist)) labelDistance.Text = dist;
            }
            else
            {
                labelUnitName.Text = "Okänd enhet";
            }
            if (!nextTimeN.HasValue)
            {
                labelNextTime.IsVisible = false;
                iconNextTime.IsVisible = false;
                labelNextTimeDesc.Text = "Inga\nlediga tider";
                labelNextTimeDesc.MinimumHeightRequest = 50;
            } else
            {
                DateTime nextTime = nextTimeN.GetValueOrDefault();
                // Compares calendar dates on the local clock: a time today at 14:05 shows "14:05",
                // any time tomorrow shows a word, and anything later shows the full date.
                if (nextTime.Date == DateTime.Now.Date) // Idag
                {
                    labelNextTime.Text = nextTime.ToString("HH:mm");
                }
                else if (nextTime.Date == DateTime.Now.AddDays(1).Date) // Imorgon
                {
                    labelNextTime.Text = "Imorgon";
                }
                else // Senare
                {
                    labelNextTime.Text = nextTime.ToString("yyyy-MM-dd");
                }
            }

            AutomationProperties.SetIsInAccessibleTree(unitContainer, true);
            // Runs after every label is set so the spoken name matches what is shown.
            AutomationProperties.SetName(unitContainer, labelUnitName.Text + ". " + labelNextTimeDesc.Text + " " + labelNextTime.Text);
            AutomationProperties.SetHelpText(unitContainer, "Knapp");
        }

        public void Search(string text)
        {
            // An empty query makes every row visible again.
            if (String.IsNullOrWhiteSpace(text))
            {
                IsVisible = true;
            } else if ((labelUnitName.Text ?? "").ToUpper().Contains(text.ToUpper()) ||
                (labelAddress.Text ?? "").ToUpper().Contains(text.ToUpper()))
            {
                IsVisible = true;
            } else
            {
                IsVisible = false;
            }
        }
    }
}
