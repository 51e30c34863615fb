/*
 * Builds the offer detail screen and keeps its bottom fade overlay in step with scrolling.
 * CreateOfferPage first decides whether to show a duplicate page instead, based on active issues
 * in the same offer collection. The constructor sizes controls for the device's safe areas and
 * sets up the banner and the optional pathway. It then composes Markdown text and renders it as
 * HTML in a web view that stays transparent until it has been resized. Scroll_Scrolled shows or
 * hides the fade, and it runs on scroll, on appearing and after the web view resizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using CommonMark;
using FFImageLoading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferPage : ContentPage
    {

        /// <summary>
        /// Only CreateDuplicateBehaviour values 1 and 2 trigger the lookup. If the app holds at
        /// least one active issue with the same OfferCollectionID, the duplicate page is returned
        /// instead; any other value always yields a plain OfferPage.
        /// </summary>
        public static ContentPage CreateOfferPage(Offer offer, int? cameFromUnitID = null, bool firstPage = true,
            string header = null, string title = null, GivenOffer givenOffer = null)
        {
            if (offer.CreateDuplicateBehaviour == 1 || offer.CreateDuplicateBehaviour == 2)
            {
                var existingList = App.Current.IssueManager.IssueList
                    .Where(m => m.IsActive && m.OfferCollectionID == offer.OfferCollectionID)
                    .ToList();

                if (existingList.Any())
                    return new OfferDuplicatePage(offer, existingList, cameFromUnitID, firstPage, header, title, givenOffer);
            }

            return new OfferPage(offer, cameFromUnitID, firstPage, header, title, givenOffer);
        }

        /// <summary>
        /// Slack added to the visible height in the end-of-content test. It starts at 10 and, on a
        /// first page, becomes the safe top padding plus 10, because that page's grid is shifted up
        /// by the same padding.
        /// </summary>
        private double moreScrollIndicatorDiff = 10;
        
        public OfferPage()
        {
	        InitializeComponent();

		}

        public OfferPage(Offer offer, int? cameFromUnitID = null, bool firstPage = true, string header = null, string title = null, 
            GivenOffer givenOffer = null)  
        {
	        InitializeComponent();
            
	        nextButton.WidthRequest = App.Current.ButtonWidth;
	        // Math.Max keeps at least 10 below the button, so a safe padding of 34 gives 34 and 0
	        // gives 10. Both spacer views add 40 to that value so the last content can scroll
	        // clear of the button.
	        nextButton.Margin = new Thickness(0,0,0,Math.Max(App.Current.SafeBottomPadding,10));
	        bottomPaddingBoxView.HeightRequest = 40 + Math.Max(App.Current.SafeBottomPadding,10);
	        belowButton.HeightRequest = 40 + Math.Max(App.Current.SafeBottomPadding,10);

			scrollView.Scrolled += Scroll_Scrolled;

			if (firstPage)
			{
				theGrid.Margin = new Thickness(0, -App.Current.SafeTopPadding, 0, 0);
				moreScrollIndicatorDiff = App.Current.SafeTopPadding + 10;
			}
			else
			{
				topFadeBar.IsVisible = false;
				closebutton.IsVisible = false;
				NavigationPage.SetHasNavigationBar(this,true);
			}

			// The header serves as the title only when no title is given, and a blank title leaves
			// Title untouched.
			if (!String.IsNullOrWhiteSpace(header) && String.IsNullOrWhiteSpace(title)) title = header;
			if(!String.IsNullOrWhiteSpace(title)) {
				Title = title;
			}

            offerbanner.Init(OfferMiniMakers.MakeOfferMiniViewModel(offer, givenOffer?.GivenOfferID),false, true, firstPage);
			// This flag controls the pathway, the next button and the fade overlay. OnAppearing
			// and the heading appended to the text also read it.
			showPathway = offer.Pathway.PathwayStepList.Count > 0;
			pathway.IsVisible = showPathway;
			nextButton.IsVisible = showPathway;
			fadeBG.IsVisible = showPathway;
			
			// Stored app-wide, so each newly constructed page overwrites the previous value.
			App.Current.CameFromUnitID = cameFromUnitID;
			if (showPathway)
			{
				pathway.SetPathway(offer,header, givenOffer?.GivenOfferID);
			}

			// The text is Markdown: the long description, then for a given offer a section with
			// unit name, date, rule and usage, then a heading for the pathway steps.
			string txt = offer.LongDescription;

			if (givenOffer != null)
			{
				txt += Environment.NewLine+"### Personligt erbjudande ###";
				string newl = Environment.NewLine + Environment.NewLine;
				string unitName = App.Current.UnitList.FirstOrDefault(m => m.UnitID == givenOffer.UnitID)?.UnitName ??
				                  "Okänd enhet";
				string date = givenOffer.CreatedTimestamp.ToString("d MMMM yyyy");
				string ruleString = givenOffer.GetRuleAsString().ToLower();
				txt += $"{newl}Du har fått detta erbjudande av {unitName} den {date}.";
                txt += $"{newl}Erbjudandet {ruleString}.";
                if (givenOffer.UsedCount != 0)
                {
                    // When UsedLatest is null, GetValueOrDefault yields DateTime.MinValue. The
                    // count word is singular only for exactly 1.
                    string latestUsed = givenOffer.UsedLatest.GetValueOrDefault().ToString("yyyy-MM-dd");
                    string count = givenOffer.UsedCount == 1 ? "gång" : "gånger";
                    txt += $"{newl}Du har använt erbjudandet {givenOffer.UsedCount} {count} (senast {latestUsed}).";
                }
			}

			if (showPathway)
			{
				txt += Environment.NewLine +"### Ingående moment ###";
			}

			SetWebView(txt);

		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (showPathway)
            {
                pathway.InitializeBeforeNavigateToNextStep();
            }

            // Appearing raises no scroll event, so the fade state is evaluated directly.
            Scroll_Scrolled(this, new ScrolledEventArgs(scrollView.ScrollX, scrollView.ScrollY));
        }

        private bool showPathway;

		private void SetWebView(string txt)
		{
			// The HTML gets a fixed viewport and default.css, which resolves against the platform
			// base URL from the IBaseUrl service.
			string toCopy = "\r\n<head>\r\n<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>\r\n<link rel='stylesheet' href='default.css' >\r\n</head>";
			string toCopy2 = "\r\n<body>" + CommonMarkConverter.Convert(txt) + "</body>";
			var html = "<html>" + toCopy + toCopy2 + "</html>";

			// Height 8 is the not-yet-sized marker checked in ExtendedWebView_SizeChanged.
			extendedWebView = new ExtendedWebView()
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 640,
				HeightRequest = 8
			};

			var htmlSource = new HtmlWebViewSource();
			htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
			htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
			htmlSource.Html = html;

			extendedWebView.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
			extendedWebView.Source = htmlSource;
			extendedWebView.BindingContextChanged += (sender, args) =>
			{
				htmlSource.BindingContext = htmlSource.BindingContext;
			};
			extendedWebView.Opacity = 0;
			extendedWebView.SizeChanged += ExtendedWebView_SizeChanged;
			topbanner.Children.Add(extendedWebView);
		}

		private void ExtendedWebView_SizeChanged(object sender, EventArgs e)
		{
		 	// Return if not sized yet
			if (extendedWebView.HeightRequest == 8)
			{
				return;
			}
			// Once sized, the text and the pathway fade in together, and the fade overlay is
			// rechecked because the content height changed.
			extendedWebView.FadeTo(1, 250);
			pathway.FadeTo(1, 250);

			Scroll_Scrolled(this, new ScrolledEventArgs(scrollView.ScrollX, scrollView.ScrollY));
		} 

		
		
		private async void Close_Tapped(object sender, EventArgs e)
		{
			// Repeated taps while the pop is running return early, so PopModalAsync is not
			// requested twice.
			if (HasClosed)
				return;

			HasClosed = true;
			await Navigation.PopModalAsync();
		}
		
		private bool HasClosed;

		private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
		{
			// Xamarin.Forms reports a Height of -1 before layout.
			if (scrollView.Height == -1)
			{
				return;
			}

			// Example: dropper height 1000, ScrollY 300, viewport 690 and slack 10 give 700 <=
			// 700, so the fade hides. At ScrollY 299 the result is 701, so it shows.
			if (dropper.Height - scrollView.ScrollY <= scrollView.Height+moreScrollIndicatorDiff)
			{
				fadeBG.Opacity = 0;
			}
			else
			{
				fadeBG.Opacity = 1;
			}
		}

		private async void NextButton_Clicked(object sender, EventArgs e)
		{
			// Advancing through the steps is handled entirely by the pathway control.
			await pathway.OpenNextStep();
		}

	    private ExtendedWebView extendedWebView;

    }
}
