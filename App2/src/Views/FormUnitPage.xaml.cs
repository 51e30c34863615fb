/*
 * Lets the user pick a unit as the last step of a form and then opens the confirm page for it. The
 * constructor sets up the progress display and layout. Each OnAppearing runs Update, which on the
 * first pass fetches the issue list to work out favourite units and then fills the list through
 * GetSearchGroups, filtered by the search text. Selecting a row or pressing Next pushes
 * FormConfirmPage with the same manager and index list. IsInitialized, set by Update, keeps the
 * search bar from filtering before the first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;
using App2.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormUnitPage
    {
        /// <summary>
        /// Null until Update succeeds, so until then no row is marked as a favourite.
        /// </summary>
        private List<int> FavouriteUnitIDList { get; set; }

        private FormManager formManager;
        /// <summary>
        /// Set before the first await in Update, so a second OnAppearing (returning from the
        /// confirm page) only refreshes the Next button instead of reloading; cleared again when
        /// the load fails, so the next appearance loads anew.
        /// </summary>
        private bool IsInitialized = false;
        
        /// <summary>
        /// Not read here; it is handed on unchanged to FormConfirmPage.
        /// </summary>
        private List<int> formItemIndexList;

        public FormUnitPage(FormManager formManager, List<int> formItemIndexList)
        {
            this.InitializeComponent();

            this.formManager = formManager;
            this.formItemIndexList = formItemIndexList;

            this.list.ItemSelected += this.OnSelection;
            this.nextButton.IsEnabled = false;

            // Used only to hide the list when the form allows no units; the list's rows come from
            // GetSearchGroups.
            var filteredUnits = AppHelper.GetUnits(this.formManager.FormInfo.UnitIDList.ToList());

            this.list.IsVisible = filteredUnits.Count() > 0;

            this.Title = "Mottagare";

            // This page counts as one step after the form items when a unit is required, and
            // questionNumber equals count, so it is shown as the last step: with 3 items and a
            // required unit the label reads "4 av 4" and progress is (4-1)/4 = 0.75.
            var count = formManager.Form.FormItemList.Count() + (this.formManager.FormInfo.UnitMustBeSelected == true ? 1 : 0);
            var questionNumber = count;
            var showProgress = count > 1;
            this.progressBar.IsVisible = showProgress;
            this.formItemQuestionNumber.IsVisible = showProgress;

            if (showProgress)
            {
                this.formItemQuestionNumber.Text = $"{questionNumber} av {count}";
                AutomationProperties.SetHelpText(formItemQuestionNumber, "Förlopp");
                this.progressBar.Progress = (double)(questionNumber - 1) / count;
            }

            this.nextButton.WidthRequest = App.Current.ButtonWidth;
            // The bottom margin never drops below 10, and the list sits 40 above the same value.
            this.nextButton.Margin = new Thickness(0, 0, 0, Math.Max(App.Current.SafeBottomPadding, 10));
            this.list.Margin = new Thickness(5, 0, 10, 40 + Math.Max(App.Current.SafeBottomPadding, 10));
        }

        private async void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // ItemSelected also fires with null when the selection is cleared, which must not
            // navigate.
            if (e.SelectedItem == null)
            {
                return;
            }

            // Selecting a row navigates at once; enabling Next lets the user go forward again with
            // the same unit after coming back.
            this.nextButton.IsEnabled = true;
            var unit = (e.SelectedItem as UnitWithFavourite).Unit;
            await this.Navigation.PushAsync(new FormConfirmPage(this.formManager, formItemIndexList, unit));
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await this.Update();
        }

        private async System.Threading.Tasks.Task Update()
        {
            if (this.IsInitialized)
            {
                // On a return visit the list keeps its rows, and Next simply follows whether a row
                // is still selected.
                this.nextButton.IsEnabled = (this.list.SelectedItem != null);
                return;
            }

            this.IsInitialized = true;
            this.list.IsRefreshing = true;

            var resp = await App.Current.IssueManager.GetIssueListResponse(true);
            // When the session is logged out, nothing more is done and the list stays empty.
            var loggedOut = await ServiceClient.IsLoggedOut(resp.response);
            if (loggedOut)
            {
                return;
            }

            if (!ServiceClient.IsOk(resp.response))
            {
                this.IsInitialized = false;
                this.list.IsRefreshing = false;
                return;
            }

            this.FavouriteUnitIDList = App.Current.GetFavouriteUnits(resp, 5);

            // The current search text is applied, because text typed before the load finished was
            // ignored by SearchBar_OnTextChanged.
            this.list.ItemsSource = this.GetSearchGroups(this.searchinput.Text);

            this.list.IsRefreshing = false;
        }

        private async void NextButton_Clicked(object sender, System.EventArgs e)
        {
            if (this.list.SelectedItem == null)
            {
                return;
            }

            this.nextButton.IsEnabled = true;
            var unit = (this.list.SelectedItem as UnitWithFavourite).Unit;
            await this.Navigation.PushAsync(new FormConfirmPage(this.formManager, formItemIndexList, unit));

        }

        private async void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            var cancelConfirmed = await App.Current.MainPage.DisplayAlert("Avbryt", "Alla dina svar kommer att gå förlorade om du avbryter. Vill du avbryta?", "Ja, avbryt", "Nej");
            if (cancelConfirmed)
            {
                // A first page of type IssuePage means this page was pushed onto that stack, so
                // everything is popped back to it; otherwise the modal page is closed.
                if (this.Navigation.NavigationStack[0] is IssuePage)
                {
                    await this.Navigation.PopToRootAsync();
                }
                else
                {
                    await this.Navigation.PopModalAsync();
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows from the form's unit IDs on every call, so deleting search text brings
        /// back every unit.
        /// </summary>
        List<UnitWithFavourite> GetSearchGroups(string searchtext)
        {
            var unitList = AppHelper.GetUnits(this.formManager.FormInfo.UnitIDList.ToList());
            if (!string.IsNullOrWhiteSpace(searchtext))
            {
                // The match is a case-insensitive substring: "ab" matches "Lab".
                unitList = unitList.Where(i => i.UnitName.ToLower().Contains(searchtext.ToLower())).ToList();
            }

            // When the resident has no listed unit this is null, so no row is flagged as listed.
            var listedAtUnitId = App.Current.ResidentProfile.ListedAtUnit?.UnitID;
            return unitList.Select(m => new UnitWithFavourite
            {
                IsFavourite = this.FavouriteUnitIDList?.Contains(m.UnitID) == true,
                IsListed = m.UnitID == listedAtUnitId,
                Unit = m
            }).ToList();
        }

        void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // Each keystroke replaces ItemsSource with a new list.
            this.list.ItemsSource = this.GetSearchGroups(e.NewTextValue);
        }

        /// <summary>
        /// Holds the highlighted cell so that its background can be reset when another cell is
        /// tapped.
        /// </summary>
        ViewCell lastCell;
        void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (lastCell != null)
            {
                lastCell.View.BackgroundColor = Color.Transparent;
            }

            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = (Color)Application.Current.Resources["MediumFrameColor"];
                lastCell = viewCell;
            }
        }
    }
}
