/*
 * Shows the user's ongoing issues for an offer before another one is created, and lets them open
 * one of those issues or, when allowed, continue to the offer page. The constructor stores the
 * offer context in fields, builds a custom title bar with a close button when the page is shown
 * first, sets the headline texts and fills the issue list. Continue_Clicked later passes those
 * stored fields to OfferPage, while closing the page or choosing an issue dismisses this modal.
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
    public partial class OfferDuplicatePage : ContentPage
    {
        Offer _offer;
        int? _cameFromUnitID;

        bool _firstPage;
        string _header;
        string _title;
        GivenOffer _givenOffer;

        NavigationBar.TitleViewGrid titleViewGrid;

        public OfferDuplicatePage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Set on the first close so that repeated taps do not pop the modal stack twice.
        /// </summary>
        bool HasClosed = false;

        public OfferDuplicatePage(Offer offer, List<Issue> issueList, int? cameFromUnitID = null, bool firstPage = true, string header = null, string title = null, GivenOffer givenOffer = null)
        {
            _offer = offer;
            _cameFromUnitID = cameFromUnitID;
            _firstPage = false;
            _header = header;
            _title = title;
            _givenOffer = givenOffer;
            InitializeComponent();
            // Keeps the bottom spacer clear of the device's safe area with at least 10 extra
            // units, so a padding of 34 gives 74 and a padding of 0 gives 50.
            bottomPaddingBoxView.HeightRequest = 40d + Math.Max(App.Current.SafeBottomPadding, 10d);
            AutomationProperties.SetHelpText(createDuplicateLabel, "Knapp");

            Title = offer.OfferName;
            // Only a page opened as the first page gets the custom title bar with a close button,
            // and the appearance overrides forward their events only to that bar.
            if (firstPage)
            {
                var cb = new NavigationBar.TitleCloseButton();
                cb.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => Close_Tapped(this, null))
                });
                titleViewGrid = new NavigationBar.TitleViewGrid();
                titleViewGrid.Children.Add(cb);
                titleViewGrid.Children.Add(new NavigationBar.TitleLabel { Text = Title });
                NavigationPage.SetTitleView(this, titleViewGrid);
            }

            // Chooses singular or plural wording from the number of issues.
            issueAlreadyExistHeader.Text = issueList.Count() == 1 ? "Ärende pågår" : "Ärenden pågår";

            // A value of 2 also hides the button that leads on to creating a duplicate, and any
            // value other than 1 or 2 leaves the details text unchanged.
            if (offer.CreateDuplicateBehaviour == 1)
            {
                issueAlreadyExistDetails.Text = issueList.Count() == 1 ? "Du har redan ett pågående ärende för detta erbjudande. Vad vill du göra?" : "Du har redan pågående ärenden för detta erbjudande. Vad vill du göra?";
            }
            else if (offer.CreateDuplicateBehaviour == 2)
            {
                issueAlreadyExistDetails.Text = issueList.Count() == 1 ? "Du har redan ett pågående ärende för detta erbjudande och kan därför inte skapa fler." : "Du har redan pågående ärenden för detta erbjudande och kan därför inte skapa fler.";
                showCreateDuplicateButton.IsVisible = false;
            }
            var spacing = (double)Application.Current.Resources["HomePageSpacing"];
            foreach (var issue in issueList)
            {
                issueDrop.Children.Add(new IssueListItem(issue, async (issueclicked) =>
                {
                    // Dismisses this modal first and waits briefly, then opens the issue modally
                    // from the main page rather than from this page, which is already gone.
                    await Navigation.PopModalAsync();

                    await System.Threading.Tasks.Task.Delay(300);
                    var np = new NavigationPage(new IssuePage(issue));
                    await App.Current.MainPage.Navigation.PushModalAsync(np, true);
                })
                {
                    Padding = new Thickness(0, 0, 0, spacing)
                });
            }           
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleViewGrid?.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid?.OnDisappearing();
        }

        async void Close_Tapped(object sender, EventArgs e)
        {
            if (HasClosed)
                return;
            HasClosed = true;
            await Navigation.PopModalAsync();
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            // Shrinks and restores the tapped view as touch feedback before navigating on.
            var feedbackWidget = (Xamarin.Forms.View)sender;
            await feedbackWidget.ScaleTo(0.95, 50);
            await feedbackWidget.ScaleTo(1, 150);
            await Navigation.PushAsyncSingle(new OfferPage(_offer, _cameFromUnitID, _firstPage, _header, _title, _givenOffer));
        }
    }
}
