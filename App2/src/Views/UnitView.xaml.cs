/*
 * Shows one unit's image and name, found by ID in the app's shared unit list, and opens that
 * unit's page when tapped. Init must run after construction to fill the view; if no unit has the
 * ID, the view stays blank and ignores taps.
 */
using _WELVOTRO.MobileCommon;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitView : ContentView
    {
        public UnitView()
        {
            InitializeComponent();
        }

        public void Init(int unitID)
        {
            // FirstOrDefault yields null when no unit matches, which the check below handles.
            Unit unit = App.Current.UnitList.Where(m => m.UnitID == unitID).FirstOrDefault();

            if (unit != null)
            {
                iconUnit.Source = unit.BackgroundImage;
                labelUnitName.Text = unit.UnitName;

                stackLayout.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                        Command = new Command(async () =>
                        {
                            await Navigation.PushAsyncSingle(new UnitPage(unit, false, false),true);
                        })
                });
            }
        }
    }
}
