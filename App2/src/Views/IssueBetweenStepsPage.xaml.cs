/*
 * Shows an issue's pathway between steps, with an offer banner, a Next button that opens the next
 * step, and a background whose opacity follows scrolling. The Issue constructor sizes controls
 * from the app's safe-area padding and fills the pathway, and Redraw refills it later. On first
 * appearance the page trims the navigation stack down to the top page, and back or close pops the
 * modal once.
 */
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssueBetweenStepsPage : ContentPage, IRedrawablePage
    {
        public IssueBetweenStepsPage()
        {
            InitializeComponent();
        }

        bool isClosing = false;
        bool hasClearedNavigationStack = false;
        Issue issue;
        public IssueBetweenStepsPage(Issue issue)
        {
            InitializeComponent();

            this.issue = issue;

            nextButton.WidthRequest = App.Current.ButtonWidth;
            // At least 10 even with no safe bottom padding: padding 34 gives 34, padding 0 gives
            // 10.
            nextButton.Margin = new Thickness(0, 0, 0, Math.Max(App.Current.SafeBottomPadding, 10));
            bottomPaddingBoxView.HeightRequest = 40 + Math.Max(App.Current.SafeBottomPadding, 10);
            belowButton.HeightRequest = 40 + Math.Max(App.Current.SafeBottomPadding, 10);
            
            scrollView.Scrolled += Scroll_Scrolled;

            offerbanner.Init(OfferMiniMakers.MakeOfferMiniViewModel(issue), false, showOfferTexts: true, firstPage: false);
            
            pathwayControl.SetPathway(issue);

            nextButton.IsVisible = pathwayControl.IsThereANextStep;

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag limits stack clearing to the first appearance.
            if (!hasClearedNavigationStack)
            {
                hasClearedNavigationStack = true;
                ClearNavigationStack();
            }

        }
        public void Redraw()
        {
            pathwayControl.SetPathway(issue);

            nextButton.IsVisible = pathwayControl.IsThereANextStep;
        }
        private void ClearNavigationStack()
        {
            while(this.Navigation.NavigationStack.Count > 1)
            {
                // Each pass removes the page just below the top: a stack of 3 loses index 1, then
                // index 0.
                this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count-2]);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            Close_Tapped(null, null);
            // Returning true suppresses the default back handling, so closing always goes through
            // Close_Tapped.
            return true;
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            // Blocks a second pop from repeated taps; the flag is never reset.
            if (isClosing) return;
            isClosing = true;
            await Navigation.PopModalAsync();
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {

            if (scrollView.Height == -1)
                return; //layout not done.


            // Opaque while dropper's height, less the scroll offset, exceeds the viewport height
            // plus top safe padding plus 10.
            bool shouldFadeIn = dropper.Height - scrollView.ScrollY > scrollView.Height + App.Current.SafeTopPadding + 10;

            if (!shouldFadeIn) fadeBG.Opacity = 0;
            else fadeBG.Opacity = 1;
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            await pathwayControl.OpenNextStep();
        }
    }
}
