using System.Collections.Generic;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// The home tab: the resident's offer groups as one list; a row opens the group, the offer guide
    /// or the units tab.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : CustomContentPage, IResidentDependent
    {
        GetExtendedSettingsResponse _shownResponse;

        public HomePage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Update();
        }

        public async Task ReloadResident(int? fromInternalTabId)
        {
            _shownResponse = null;
            dropper.Children.Clear();
            await Update();
        }

        /// <summary>
        /// Redraws only when the app holds other offers than those shown, e.g. after given offers
        /// were refreshed.
        /// </summary>
        private async Task Update()
        {
            var resp = await App.Current.GetExtendedSettingsResponse(true);

            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }

            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                return;
            }

            if (resp == _shownResponse)
            {
                return;
            }

            _shownResponse = resp;
            dropper.Children.Clear();
            var header = new OfferGroup { ShortDescription = "Sök vård", LongDescription = "Vad behöver du hjälp med?" };
            dropper.Children.Add(new ListBanner(header, resp.OfferGroupList ?? new List<OfferGroup>(), resp));
        }
    }
}
