/*
 * Shows the units whose IDs are passed in, marks which are favourites and which one the resident
 * is listed at, and filters them by search text. The chosen unit's ID goes to the callback given
 * at construction, both when a row is selected and when the next button is pressed. On first
 * appearance the page loads the issue list to work out favourites, then builds the list. Later
 * appearances only update the next button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectUnitPage : ContentPage
    {
		/// <summary>
		/// True only while the next button's callback runs, so a repeat click in that time returns
		/// early.
		/// </summary>
		bool _isProceeding;
		/// <summary>
		/// Set when the first load starts and cleared only after a non-logged-out error, so later
		/// appearances skip reloading.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// The cell highlighted by the last tap, kept so its background can be cleared.
		/// </summary>
		private ViewCell _lastCell;
		/// <summary>
		/// Null until Update loads it; GetSearchGroups calls Contains on it.
		/// </summary>
		private List<int> FavouriteUnitIDList { get; set; }
		private List<int> _unitIDList;
		private readonly Action<int> _actionWhenSelected;

        public SelectUnitPage(List<int> unitIdList, Action<int> actionWhenSelected )
        {
            InitializeComponent();

            _unitIDList = unitIdList;
            _actionWhenSelected = actionWhenSelected;

            list.ItemSelected += OnItemSelected;

            nextButton.WidthRequest = App.Current.ButtonWidth;
            nextButton.Margin = new Thickness(0, 0, 0, Math.Max(App.Current.SafeBottomPadding, 10));
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this event with null.
            if (e.SelectedItem == null)
            {
                return;
            }

	        nextButton.IsEnabled = true;
                
            _actionWhenSelected.Invoke(((UnitWithFavourite) e.SelectedItem).Unit.UnitID);

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Update();
        }

        private async System.Threading.Tasks.Task Update()
        {
            if (_isInitialized)
            {
                // The selection can survive leaving the page, so the button follows it.
                nextButton.IsEnabled = list.SelectedItem != null;
                return;
            }

            _isInitialized = true;
            list.IsRefreshing = true;

            var resp = await App.Current.IssueManager.GetIssueListResponse(true);
            bool loggedOut = await ServiceClient.IsLoggedOut(resp.Item1);
            // On a logged-out response the list stays refreshing and the page stays initialized;
            // after an error the next appearance loads again.
            if (loggedOut) { return; }

            if (!ServiceClient.IsOk(resp.Item1))
            {
                await ServiceClient.HandleGeneralError(resp.Item1.Result);
                _isInitialized = false;
                list.IsRefreshing = false;
                return;
            }

            FavouriteUnitIDList = App.Current.GetFavouriteUnits(resp , 5);

            // Uses the search text already typed, since typing before the load finishes is
            // ignored.
            var units = GetSearchGroups(searchinput.Text);
            list.ItemsSource = units;
            // Hides the list when nothing matches.
            list.IsVisible = units.Count > 0;
            list.IsRefreshing = false;
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            if (list.SelectedItem == null)
            {
                return;
            }

            if (_isProceeding)
            {
                return;
            }

            _isProceeding = true;

            _actionWhenSelected.Invoke(((UnitWithFavourite)list.SelectedItem).Unit.UnitID);

            _isProceeding = false;
        }

        private List<UnitWithFavourite> GetSearchGroups(string searchtext)
	    {
	        var units = AppHelper.GetUnits(_unitIDList);


			if (!string.IsNullOrWhiteSpace(searchtext))
              {
                  // Lowercases both sides for a case-insensitive substring match, e.g. "ap"
                  // matches "Apt 4".
                  units = units.Where(i => i.UnitName.ToLower().Contains(searchtext.ToLower())).ToList();
              }
	        // Null when the resident has no listed unit, so no row is marked as listed.
	        var listedAtUnit = App.Current.ResidentProfile.ListedAtUnit?.UnitID;
	        var resultList = units.Select(m => new UnitWithFavourite{ IsFavourite = FavouriteUnitIDList.Contains(m.UnitID), IsListed = m.UnitID == listedAtUnit, Unit = m }).ToList();
	        


            return resultList;
	    }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores typing until favourites are loaded.
            if (FavouriteUnitIDList == null) return;
            list.ItemsSource = GetSearchGroups(e.NewTextValue);
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (_lastCell != null)
                _lastCell.View.BackgroundColor = Color.Transparent;

            var viewCell = (ViewCell)sender;

            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = (Color)Application.Current.Resources["MediumFrameColor"];
                _lastCell = viewCell;
            }

          
        }
    }
}
