/*
 * Shows one level of an offer guide tree in a searchable list, built from a view model for the
 * given parent ID. Choosing an entry either pushes another page for that entry's children or opens
 * the offer that matches its collection ID. Only the first level gets a custom title bar with a
 * close button, and that close button dismisses the modal. Appearing and disappearing events are
 * passed on to that title bar when it exists.
 */
using _WELVOTRO.MobileCommon;
using App2.Helpers;
using App2.Views.NavigationBar;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static App2.ServiceClient;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferGuidePage : ContentPage
    {
        private App2.ViewModels.OfferGuideViewModel pm;
        private TitleViewGrid titleViewGrid;
        /// <summary>
        /// Set on the first close tap so that repeated taps do not pop the modal a second time.
        /// </summary>
        private bool HasClosed;

        public static NavigationPage NewNavigationPage(OfferGuidePage offerGuidePage)
        {
            var nav = new NavigationPage(offerGuidePage);
            nav.On<iOS>().SetHideNavigationBarSeparator(true);
            return nav;
        }

        public OfferGuidePage(int? parentOfferGuideID, string title = "", string subtext = "")
        {
            this.InitializeComponent();
            BindingContext = pm = new ViewModels.OfferGuideViewModel(parentOfferGuideID, title, subtext);
            listView.ItemSelected += OnItemSelected;
            this.listView.ItemsSource = pm.AllItems;
            // Adds the app's safe bottom padding so the last rows are not hidden under the bottom
            // inset.
            listView.Margin = new Thickness(0,0,0,App.Current.SafeBottomPadding);

            // Deeper pages leave titleViewGrid null, which is why the appearing and disappearing
            // handlers use null-conditional calls.
            if (pm.IsFirstPage)
            {
                var closeButton = new TitleCloseButton();
                closeButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Close_Tapped(this, null)) });

                titleViewGrid = new TitleViewGrid();
                titleViewGrid.Children.Add(closeButton);
                titleViewGrid.Children.Add(new TitleLabel { Text = pm.PageTitle });

                NavigationPage.SetTitleView(this, titleViewGrid);
            }
        }

        protected override void OnAppearing()
        {
            if (Parent is NavigationPage page)
            {
                // Hides the separator again, because opening an offer page shows it.
                page.On<iOS>().SetHideNavigationBarSeparator(true);
            }

            base.OnAppearing();
            // Clears the selection so the same row can be tapped again after returning, since
            // ItemSelected fires only when the selection changes.
            this.listView.SelectedItem = null;
            titleViewGrid?.OnAppearing(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid?.OnDisappearing(null);
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Lowercases both sides for a case-insensitive substring match. For example,
                // typing "SHO" keeps "Shoes". Empty or whitespace-only text restores the full
                // list.
                listView.ItemsSource = pm.AllItems.Where(i => i.OfferGuideText.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
            }
            else
            {
                listView.ItemsSource = pm.AllItems;
            }
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is OfferGuideItem item)
            {
                // An entry has children when any guide entry names it as its parent, so the page
                // drills down another level.
                if (pm.OfferGuideList.Any(m => m.ParentOfferGuideID == item.OfferGuideID))
                {
                    var offerGuidePage = new OfferGuidePage(item.OfferGuideID);
                    await Navigation.PushAsync(offerGuidePage);
                }
                else if (item.OfferCollectionID != null)
                {
                    Offer offer = null;
                    var resp = await App.Current.GetExtendedSettingsResponse(true);
                    if (IsOk(resp))
                    {
                        offer = resp.OfferList.FirstOrDefault(m => m.OfferCollectionID == item.OfferCollectionID);
                    }

                    // The selection is cleared and nothing opens when the response is not OK or no
                    // offer shares the collection ID.
                    if (offer == null)
                    {
                        listView.SelectedItem = null;
                        return;
                    }
                   
                    var offerPage = OfferPage.CreateOfferPage(offer, null, false, item.OfferGuideText, null, null);

                    if (Parent is NavigationPage page)
                    {
                        page.On<iOS>().SetHideNavigationBarSeparator(false);
                    }

                    await Navigation.PushAsyncSingle(offerPage);
                }
                else
                {
                    // The entry has no children and no collection, so the tap only clears the
                    // selection.
                    listView.SelectedItem = null;
                }
            }
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            if (HasClosed)
                return;

            HasClosed = true;
            await Navigation.PopModalAsync();
        }
    }
}
