/*
 * Fills a list-row view for a unit, showing a favourite marker, image, name, address and optional
 * distance, with a fallback name when no unit is given, then exposes the row to accessibility as
 * one element.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitItem : ContentView
    {
        public UnitItem()
        {
            InitializeComponent();
        }
        public UnitItem(Unit unit, bool isFavourite, string dist)
        {
            InitializeComponent();

            labelFavouriteIcon.IsVisible = isFavourite;

            if (unit != null)
            {
                // A blank image path keeps the source set in XAML instead of clearing it.
                if (!String.IsNullOrWhiteSpace(unit.BackgroundImage))
                {
                    icon.Source = unit.BackgroundImage;
                }
                labelUnitName.Text = unit.UnitName;
                labelAddress.Text = AppHelper.Address(unit);
                if (!String.IsNullOrWhiteSpace(dist))
                {
                    labelDistance.Text = dist;
                }
            }
            else
            {
                labelUnitName.Text = "Okänd enhet";
            }

            AutomationProperties.SetIsInAccessibleTree(unitContainer, true);
            // Reads the label texts after the branches, so a missing unit is announced with its
            // fallback name.
            AutomationProperties.SetName(unitContainer, labelUnitName.Text + ", " + labelAddress.Text);
            AutomationProperties.SetHelpText(unitContainer, "Knapp");
        }
    }
}
