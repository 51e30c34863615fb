/*
 * Shows a booking confirmation page. Optional markdown text from the app settings is rendered as
 * HTML in a web view, and the book button sends a MakeBooking request. When the setting is blank,
 * the web view is hidden and the next button is shown at once. Otherwise both start transparent
 * and fade in from the size-changed handler. On success the offer is marked as maybe used and the
 * issue is finished; on failure the page either closes the modal or reloads data and steps back
 * through the navigation stack.
 */
using _WELVOTRO.MobileCommon;
using App2.Managers;
using CommonMark;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BookingCreateConfirmPage : ContentPage
	{

		BookingManager bookingManager;
		ExtendedWebView extendedWebView;
		
		public BookingCreateConfirmPage()
		{
			InitializeComponent();
		}

		public BookingCreateConfirmPage(BookingManager  bookingManager)
		{
			InitializeComponent();
			this.bookingManager = bookingManager;

			offerSelectTop.Init(bookingManager, 3);
			// A missing CONFIRMBOOKINGMARKDOWN key yields the empty default, which takes the
			// hidden-web-view branch.
			string txt = AppHelper.ValueForKey(App.Current.Settings.SettingList, "CONFIRMBOOKINGMARKDOWN", "");
			if (string.IsNullOrWhiteSpace(txt))
			{
				webViewContainer.IsVisible = false;
				offerSelectTop.MakeBottomLarger();
				    
				// With no web view, the details editor is pulled up 25 units and the next button
				// is made visible now, because no size change will fade it in.
				bookingdetailsedit.Margin = new Thickness(0, -25, 0, 0);
				nextbutton.Opacity = 1;
			}
			else
			{
				SetWebView(txt);
			}
			    
		}

		void SetWebView(string txt)
		{
			string head = @"
<head>
<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>
<link rel='stylesheet' href='default.css' >
</head>";

			string html = CommonMark.CommonMarkConverter.Convert(txt);

			string body = @"
<body>" + html + "</body>";
			// The head and the converted body are joined into one HTML document; default.css
			// resolves against the BaseUrl set below.
			string rotateFix = "<html>" + head + body + "</html>";

			extendedWebView = new ExtendedWebView()
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 640,
				HeightRequest = 8, // Temporariy give it a height high enough to see text in multiple rows
				BackgroundColor = (Color)Application.Current.Resources["LightBackgroundColor"]
			};
			var htmlSource = new HtmlWebViewSource(); 
			htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
			htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
			htmlSource.Html = rotateFix;
			extendedWebView.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
			extendedWebView.Source = htmlSource;
			extendedWebView.BindingContextChanged += (sender, args) =>
			{
				htmlSource.BindingContext = htmlSource.BindingContext;
			};

			// Starts invisible; the size-changed handler fades it in together with the next
			// button.
			extendedWebView.Opacity = 0;
			extendedWebView.SizeChanged += ExtendedWebView_SizeChanged;
			webViewContainer.Children.Add(extendedWebView);
		}

		private void ExtendedWebView_SizeChanged(object sender, EventArgs e)
		{
			// Size changes are ignored while HeightRequest still holds the initial 8, so the
			// fade-in waits until the height has been changed from that value.
			if (extendedWebView.HeightRequest == 8)
				return;

			// Temporary fix for problem. for some reason the scrollbar under webview appears when showing the page. this fixes the problem but is not pretty.
			extendedWebView.FadeTo(1);
			nextbutton.FadeTo(1);
		}

		async void ClickedBook(object sender, System.EventArgs e)
		{
			Progress progress = new Progress { 
				IsVisible = true, 
				StatusText = "Bokar...",
				CancelMessage = "Vill du avbryta bokningen?"
			};
			fullpage.Children.Add(progress);


			var request = bookingManager.GetMakeBookingRequest();
			var resp = await ServiceClient.Post<MakeBookingResponse, MakeBookingRequest>("MakeBooking", request);

			// A logged-out response returns early with the progress overlay still added to the
			// page.
			var isLoggedOut = await ServiceClient.IsLoggedOut(resp);
			if (isLoggedOut)
				return;

			if (ServiceClient.IsOk(resp))
			{
				App.Current.ConsumeCameFromUnitID(request.UnitID); // Tell THE cameFromScreenInfo that the card has been created and therefore removed from favorites.
				AppHelper.GivenOfferMaybeUsed(request.IssueID, request.GivenOfferID);
				await AppHelper.IssueItemDone("Bokad", resp.IssueID, this, fullpage, progress);

			}
			else 
			{
				
				await ServiceClient.HandleGeneralError(resp.Result, "Bokning kunde inte utföras");
				if (resp.Result.ResultCode == "GivenOfferNotPossible")
				{
					await Navigation.PopModalAsync();
				}
				else if (resp.Result.ResultCode == "ResultCodeBookingAlreadySaved")
				{
					await Navigation.PopModalAsync();
				}
				else
				{
					App.Current.IssueManager.LoadIssues(); // Force reload of issues from server
					bookingManager.ReloadUnitCache(bookingManager.BookingInfo.UnitID);
					// The loop runs once (i = 1 only) and removes the page just below this one.
					// For example, stack A, B, C, this becomes A, B, this, and the pop then lands
					// on B.
					for (int i = 1; i < 2; i++)
						Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
					await Navigation.PopAsync();
				}
				return;
			}
		}



	}
}
