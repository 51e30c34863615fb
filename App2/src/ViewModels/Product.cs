/*
 * Wraps a PathwayProduct as a bindable row. The constructor fixes the icon text and the separator.
 * For product types 1 and 9, when the SHOWPATHWAYHINTS setting is present, it shows the hint
 * indicator and starts LoadHint on a pool thread. LoadHint uses the booking query for type 1 and
 * the drop-in query otherwise, then hides the indicator and sets HintText on the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;
using App2.Views;

namespace App2.ViewModels
{
    /// <summary>
    /// One row of the product selection page. Bookings and drop-ins also show the next free time or
    /// the queue's waiting time, fetched as the pathway does when SHOWPATHWAYHINTS is set.
    /// </summary>
    public class Product : ObservableObject
    {
        private bool activityIndicatorIsOn;
        private FormattedString hintText;
        private bool hintIndicatorIsVisible;

        public Product(PathwayProduct pathwayProduct, int? cameFromUnitID)
        {
            PathwayProduct = pathwayProduct;
            IconText = AppHelper.ProductTypeToIconText(pathwayProduct.ProductType);
            Separator = string.IsNullOrWhiteSpace(pathwayProduct.ProductDescription) ? "" : Environment.NewLine;

            if ((pathwayProduct.ProductType == 1 || pathwayProduct.ProductType == 9) &&
                App.Current.Settings.SettingList.Any(m => m.Key == "SHOWPATHWAYHINTS"))
            {
                HintIndicatorIsVisible = true;
                // The task is not awaited, so the row is built at once and its hint arrives later.
                Task.Run(() => LoadHint(cameFromUnitID));
            }
        }

        public PathwayProduct PathwayProduct { get; }
        public string IconText { get; }
        public string Separator { get; }

        /// <summary>
        /// On while the product's step is being opened.
        /// </summary>
        public bool ActivityIndicatorIsOn
        {
            get => activityIndicatorIsOn;
            set => SetProperty(ref activityIndicatorIsOn, value);
        }

        public FormattedString HintText
        {
            get => hintText;
            // HintTextIsVisible is computed from HintText and has no setter, so its change notice
            // is raised here whenever HintText changes.
            set => SetProperty(ref hintText, value, onChanged: () => OnPropertyChanged(nameof(HintTextIsVisible)));
        }

        public bool HintTextIsVisible => HintText != null;

        public bool HintIndicatorIsVisible
        {
            get => hintIndicatorIsVisible;
            set => SetProperty(ref hintIndicatorIsVisible, value);
        }

        private async Task LoadHint(int? cameFromUnitID)
        {
            // Only types 1 and 9 start LoadHint, so type 9 is the case that reaches the drop-in
            // query.
            var hint = PathwayProduct.ProductType == 1
                ? await PathwayControl.GetStepHintForProductBooking(PathwayProduct, cameFromUnitID, true)
                : await PathwayControl.GetStepHintForProductDropIn(PathwayProduct, cameFromUnitID, true);
            // The hint was fetched off the main thread, so the bound properties are set on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                HintIndicatorIsVisible = false;
                HintText = hint;
            });
        }
    }
}
