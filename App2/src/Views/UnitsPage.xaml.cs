/*
 * Shows the active units, sorted by name and filtered by the search text, with each row flagged as
 * favourite or as the resident's listed unit. OnAppearing calls Update, which loads the favourites
 * once and fills the list; later calls do nothing until IsInitialized is cleared. ReloadResident
 * clears the cached state so the next Update fetches again. Tapping a row opens a modal unit page,
 * and the map button opens an explore page for the same filtered units.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitsPage : CustomContentPage, IResidentDependent
    {
        /// <summary>
        /// Set before the first await, so repeated appearances do not fetch again; cleared on a
        /// failed response or by ReloadResident.
        /// </summary>
        private bool IsInitialized = false;
        /// <summary>
        /// Stops a second tap from pushing another modal while the first push is still awaited.
        /// </summary>
        private bool isOpening;
        private List<int> FavouriteUnitIDList { get; set; }

        public UnitsPage()
        {
            InitializeComponent();

            list.ItemSelected += OnSelection;
        }

        public async Task ReloadResident(int? fromInternalTabId)
        {
            // Clears every cached value so the next Update rebuilds the list for the new resident.
            isOpening = false;

            IsInitialized = false;
            FavouriteUnitIDList = null;
            list.ItemsSource = null;

            // Reloads at once only when coming from the pallet tab; otherwise the reload waits for
            // OnAppearing.
            if (fromInternalTabId == (int)MainPageEnum.PalletTab)
                await Update();
        }

        private async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection after navigation raises this event again with null, which is
            // ignored here.
            if (e.SelectedItem == null)
                return;

            if (isOpening)
                return;

            isOpening = true;

            var selectedItem = (UnitWithFavourite)e.SelectedItem;

            var unit = selectedItem.Unit;

            var uniPage = new UnitPage(unit, true, true);

            var nvPage = new NavigationPage(uniPage);

            await Navigation.PushModalAsyncSingle(nvPage);

            ((ListView)sender).SelectedItem = null;

            isOpening = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await Update();
        }

        private async Task Update()
        {
            if (IsInitialized)
                return;

            IsInitialized = true;

            list.IsRefreshing = true;

            var resp = await App.Current.IssueManager.GetIssueListResponse();

            var loggedOut = await ServiceClient.IsLoggedOut(resp.response);

            if (loggedOut)
                return;

            if (!ServiceClient.IsOk(resp.response))
            {
                // Clearing the flag lets the next appearance retry the fetch.
                IsInitialized = false;
                list.IsRefreshing = false;
                return;
            }

            FavouriteUnitIDList = App.Current.GetFavouriteUnits(resp);

            list.ItemsSource = GetSearchGroups(searchinput.Text);

            list.IsRefreshing = false;
        }

        private List<UnitWithFavourite> GetSearchGroups(string searchtext)
        {
            var items = App.Current.UnitList
                .Where(m => m.IsActiveInExternalSystem)
                .OrderBy(m => m.UnitName)
                .ToList();

            // Case-insensitive substring match, so "ab" matches "Lab 1".
            if(!string.IsNullOrWhiteSpace(searchtext))
                items = items.Where(i => i.UnitName.ToLower().Contains(searchtext.ToLower()))
                             .ToList();

            var listedAtUnitID = App.Current.ResidentProfile.ListedAtUnit?.UnitID;

            return items
                .Select(m => new UnitWithFavourite
                {
                    Unit = m,
                    IsFavourite = FavouriteUnitIDList != null && FavouriteUnitIDList.Contains(m.UnitID),
                    IsListed = (m.UnitID == listedAtUnitID)
                })
                .ToList();
        }

        private async void MapButton_Clicked(object sender, EventArgs e)
        {
            // Reuses the current search text, so the map covers exactly the units listed.
            var unitIDList = GetSearchGroups(searchinput.Text).Select(m => m.Unit.UnitID).ToList();
            await Navigation.PushModalAsyncSingle(new NavigationPage(await UnitsExplorePage.NewPageAsync(unitIDList, true, true)));
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text typed before the first load is ignored here, but Update applies the current
            // search text when it fills the list.
            if (!IsInitialized)
                return;

            var items = GetSearchGroups(e.NewTextValue);

            list.ItemsSource = items;
        }
    }
}
