/*
 * Hosts a hosted payment checkout inside a modal page and closes that page once the payment is
 * verified or aborted. On the first appearance, the page builds an HTML shell that loads a
 * checkout script from a server-supplied URL. It places the shell in an ExtendedWebView whose
 * JavaScript callbacks and URL actions route back into this page. A completion URL triggers a
 * CompletePayment call that updates the booking view model. The close button and hardware back
 * both go through AbortPaymentAndClose. The shared _isBusy flag keeps these paths from overlapping
 * with each other or with setup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using App2.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace  App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwedbankPayPage : ContentPage
    {
        string _javaScriptSourceUrl;
        string _javaScriptContentType;
        ExtendedWebView _extendedWebView;
        /// <summary>
        /// Set on the first OnAppearing so that later appearances of the page do not add a second
        /// web view or register the callbacks again.
        /// </summary>
        bool _isInitialized = false;
        /// <summary>
        /// True during setup, while a completion is being verified, and once an abort has started;
        /// AbortPaymentAndClose does nothing while it is set.
        /// </summary>
        bool _isBusy = false;
        string _paymentOrderExternalID;
        /// <summary>
        /// Kept after the placeholders are filled so PaymentMenuReload can reload exactly the same
        /// page.
        /// </summary>
        string _html;
        string _paymentUrlReload;
        string _paymentUrlComplete;
        List<string> _externalLaunchUrlPrefixList;
        BookingViewModel _bookingViewModel;

        public SwedbankPayPage(_WELVOTRO.MobileCommon.InitializePaymentResponse initializePaymentResponse, 
                               BookingViewModel bookingViewModel)
        {
            InitializeComponent();

            _javaScriptSourceUrl = initializePaymentResponse.JavaScriptSourceUrl;
            _javaScriptContentType = initializePaymentResponse.JavaScriptContentType;
            _paymentOrderExternalID = initializePaymentResponse.PaymentOrderExternalID;
            _bookingViewModel = bookingViewModel;
            _paymentUrlReload = initializePaymentResponse.PaymentUrlReload;
            _paymentUrlComplete = initializePaymentResponse.PaymentUrlComplete;
            _externalLaunchUrlPrefixList = initializePaymentResponse.ExternalLaunchUrlPrefixList;

            // Offsets the close button by the app's safe top padding plus 15, so it is placed
            // below that padded area.
            closeGrid.Margin = new Thickness(15, App.Current.SafeTopPadding + 15, 0, 0);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs again whenever the modal page reappears; without this guard,
            // stackLayout would gain another web view each time.
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            _isBusy = true;

            // The checkout is opened only from the script tag's onload, so it runs after the
            // external script has loaded. Each event notification and terms request is sent to the
            // app as JSON through invoke4USAppAction under a callback name registered below.
            _html = 
            @"
            <html>
              <head>
                <meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>
              </head>
              <body>
                <div id='checkout-container' />
                <script>
                  function loadSwedbankPayScript() {
                    payex.hostedView.checkout({
                      container:
                      {
                        checkout: 'checkout-container'
                      },
                      culture: 'sv-SE',
                      onEventNotification: function onEvent(e)
                      {
                        invoke4USAppAction('oneventnotification',JSON.stringify(e));
                      },
                      onTermsOfServiceRequested: function onTerms(e)
                      {
                         invoke4USAppAction('ontermsofservicerequested', JSON.stringify(e));
                      },
                    }).open();
                  }
                </script>
                <script type='javascriptContentType4US' src='javascriptSource4US' onload='loadSwedbankPayScript();'></script>
              </body>
            </html>";
            
            // Replace changes every occurrence. The two placeholders do not overlap, so their
            // order does not matter.
            _html = _html.Replace("javascriptContentType4US", _javaScriptContentType);
            _html = _html.Replace("javascriptSource4US", _javaScriptSourceUrl);

            // When the web view reaches one of these URLs, it runs the paired action. The reload
            // URL rebuilds the checkout, and the completion URL verifies the payment with the
            // server.
            List<UrlAction> urlActionList = new List<UrlAction>();
            urlActionList.Add(new UrlAction() { Url = _paymentUrlReload, Action = () => { PaymentMenuReload(); } }); 
            urlActionList.Add(new UrlAction() { Url = _paymentUrlComplete, Action = async () => { await ActionOnPaidOrError(_paymentOrderExternalID); } }); 

            // The view starts hidden, fully transparent and 8 units tall. The checkout-loaded
            // callback makes it visible, and ExtendedWebView_SizeChanged fades it in.
            _extendedWebView = new ExtendedWebView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 640,
                HeightRequest = 8,
                ExternalLaunchUrlPrefixList = _externalLaunchUrlPrefixList,
                UrlActionList = urlActionList,
                UseJavaScriptCallbacks = true,
                IsVisible = false,
            };

            _extendedWebView.RegisterJavaScriptActionCallback("oneventnotification",
                (action) =>
                {
                    // Callbacks may arrive off the UI thread, so parsing and every view change are
                    // marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        OnEventNotification onEventNotification = JsonConvert.DeserializeObject<OnEventNotification>(action);
                        string sourceEvent = onEventNotification.sourceEvent;

                        // Every other sourceEvent is parsed and ignored. When the checkout reports
                        // it has loaded, the spinner gives way to the web view after a 500 ms
                        // wait.
                        if (sourceEvent == "OnCheckoutLoaded")
                        {
                            await Task.Delay(500);
                            loadingStackLayout.IsVisible = false;
                            _extendedWebView.IsVisible = true;

                            // The handler is looked up by name so it is subscribed at most once,
                            // even if the checkout reports loading again after a reload.
                            if (!App.Current.IsOnResumeMethodAdded("CameBackFromOtherAppEvent"))
                            {
                                App.onResumeEvent += CameBackFromOtherAppEvent;
                            }
                        }
                    });
                });

            _extendedWebView.RegisterJavaScriptActionCallback("ontermsofservicerequested",
                (action) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnTermsOfServiceRequested onTermsOfServiceRequested = JsonConvert.DeserializeObject<OnTermsOfServiceRequested>(action);
                        // Opens the terms URL from the checkout's JSON payload through the app's
                        // helper, outside the web view.
                        AppHelper.OpenUriSafe(onTermsOfServiceRequested.termsOfServiceUrl);
                    });
                });

            // Reloading assigns a fresh source built from the same _html, so the checkout script
            // runs again from the start.
            _extendedWebView.Source = GetHtmlWebViewSource(_html);

            _extendedWebView.Opacity = 0;
            _extendedWebView.SizeChanged += ExtendedWebView_SizeChanged;

            stackLayout.Children.Add(_extendedWebView);

            _isBusy = false;
        }

        void PaymentMenuReload()
        {
            _extendedWebView.Source = GetHtmlWebViewSource(_html);
        }

        HtmlWebViewSource GetHtmlWebViewSource(string html)
        {
            HtmlWebViewSource urlWebViewSource = new HtmlWebViewSource();
            // The base URL comes from the platform-specific IBaseUrl service, so the inline HTML
            // has the base each platform supplies.
            urlWebViewSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            urlWebViewSource.Html = html;
            return urlWebViewSource;
        }

        /// <summary>
        /// Runs when the web view reaches the completion URL. _isBusy stays set from here on, so
        /// closing is ignored during and after verification. The resume handler is removed first so
        /// a return from another app cannot reload the checkout mid-check.
        /// </summary>
        async Task ActionOnPaidOrError(string paymentOrderExternalID)
        {
            _isBusy = true;

            if (App.Current.IsOnResumeMethodAdded("CameBackFromOtherAppEvent"))
            {
                App.onResumeEvent -= CameBackFromOtherAppEvent;
            }

            Progress progress = new Progress()
            {
                IsVisible = true,
                StatusText = "Verifierar betalning...",
                CancelMessage = "",
            };
            absoluteLayout.Children.Add(progress);

            _WELVOTRO.MobileCommon.CompletePaymentRequest request = new _WELVOTRO.MobileCommon.CompletePaymentRequest()
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                PaymentOrderExternalID = paymentOrderExternalID,
            };

            _WELVOTRO.MobileCommon.CompletePaymentResponse response = await ServiceClient.Post<_WELVOTRO.MobileCommon.CompletePaymentResponse, _WELVOTRO.MobileCommon.CompletePaymentRequest>("CompletePayment", request);
            // On a logged-out response the method returns here. The progress overlay stays up and
            // the page is not popped.
            bool isLoggedOut = await ServiceClient.IsLoggedOut(response);
            if (isLoggedOut)
            {
                return;
            }

            // Branches are tried in order: a transport or service error first, then a successful
            // payment or check-in, then failed, then canceled or aborted. Any other status is
            // reported as a failure.
            if (!ServiceClient.IsOk(response))
            {
                progress.SetDone("Fel...");
                await ServiceClient.HandleGeneralError(response.Result, null);
            }
            else if (response.IsPaidAndOrCheckedIn)
            {
                _bookingViewModel.PaymentViewModel.UpdateFromReceipt(response.Payment, response.ReceiptAmountText, response.VisitRegistration, _bookingViewModel.IssueItemBooking, 
                                                                     response.ReceiptWarningText,
                                                                     true, null);

                // A null VisitRegistration counts as not checked in.
                _bookingViewModel.IssueItemBooking.Booking.IsCheckedIntoSourceSystem = response.VisitRegistration?.IsRegisteredInSourceSystem() ?? false;
                
                progress.SetDone("Klart");
            }
            else if (response.Payment?.PaymentStatus == (int)_WELVOTRO.MobileCommon.PaymentStatus4US.Failed)
            {
                progress.SetDone("Fel...");
                await DisplayAlert("Betalningen misslyckades", null, "OK");
            }
            else if (response.Payment?.PaymentStatus == (int)_WELVOTRO.MobileCommon.PaymentStatus4US.Canceled ||
                     response.Payment?.PaymentStatus == (int)_WELVOTRO.MobileCommon.PaymentStatus4US.Aborted)
            {
                progress.SetDone("Fel...");

                await DisplayAlert("Betalningen avbröts", null, "OK");
            }
            else
            {
                progress.SetDone("Fel...");
                await DisplayAlert("Betalningen misslyckades", null, "OK");
            }

            // Every branch except logout ends by closing the modal, after its alert has been
            // dismissed.
            await Navigation.PopModalAsync();
        }

        private async void ExtendedWebView_SizeChanged(object sender, EventArgs ev)
        {
            // While the height is still its initial 8, the content has not resized the view, so
            // the fade-in waits for a later size change.
            if (_extendedWebView.HeightRequest == 8)
            {
                return;
            }

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await _extendedWebView.FadeTo(1, 250);
            });
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            await AbortPaymentAndClose();
        }

        /// <summary>
        /// Returning true consumes the back press so the platform does not pop the page.
        /// AbortPaymentAndClose does the pop after the server call.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => { await AbortPaymentAndClose(); });
            return true;
        }

        async Task AbortPaymentAndClose()
        {
            // Guards against double taps, back presses during setup, and closing while a
            // completion is being verified.
            if (_isBusy)
            {
                return;
            }
            _isBusy = true;

            closeLabel.IsVisible = false;
            closeActivityIndicator.IsVisible = true;
            closeActivityIndicator.IsRunning = true;

            _WELVOTRO.MobileCommon.AbortPaymentRequest request = new _WELVOTRO.MobileCommon.AbortPaymentRequest()
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                PaymentOrderExternalID = _paymentOrderExternalID,
            };

            // The response is not inspected; the page closes whatever the abort call returns.
            _WELVOTRO.MobileCommon.AbortPaymentResponse response = await ServiceClient.Post<_WELVOTRO.MobileCommon.AbortPaymentResponse, _WELVOTRO.MobileCommon.AbortPaymentRequest>("AbortPayment", request);

            _extendedWebView.LeavePage();

            if (App.Current.IsOnResumeMethodAdded("CameBackFromOtherAppEvent"))
            {
                App.onResumeEvent -= CameBackFromOtherAppEvent;
            }

            // Waits 300 ms off the UI thread, then pops the modal on the main thread.
            await Task.Run(async () =>
            {
                await Task.Delay(300);

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Navigation.PopModalAsync();
                });
            });
        }

        /// <summary>
        /// Runs when the app resumes after checkout loaded, for example after a payment app
        /// launched from the checkout returns. It unsubscribes itself, so each subscription
        /// triggers at most one reload of the checkout.
        /// </summary>
        internal void CameBackFromOtherAppEvent(object sender, EventArgs e)
        {
            App.onResumeEvent -= CameBackFromOtherAppEvent;
 
            PaymentMenuReload();
        }

    }
}
