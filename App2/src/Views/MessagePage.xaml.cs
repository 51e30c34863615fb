/*
 * Shows one message inside a web view that loads a packaged HTML page. The web view's script calls
 * named callbacks to get the message JSON and its units, and to open an offer or unit page. The
 * first appearance marks the message as read in the background. Delete asks for confirmation,
 * posts a delete request, refreshes the message list and pops the page. isOpening blocks a second
 * navigation while one is running, and _isClosing blocks repeated modal closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _WELVOTRO.MobileCommon;

namespace App2.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MessagePage : global::Xamarin.Forms.ContentPage {
        
        private readonly string _html;
        
        private readonly global::_WELVOTRO.MobileCommon.Message _message;
        
        private bool isOpening;
        
        private global::App2.ExtendedWebView extendedWebView;
        
        private bool hasAppeared;
        
        private bool _isClosing;
        
        /// <summary>
        /// The constructor is private, so pages are built here: the HTML file is read first and
        /// then handed to the constructor.
        /// </summary>
        public static async global::System.Threading.Tasks.Task<global::App2.Views.MessagePage> NewPageAsync(global::_WELVOTRO.MobileCommon.Message message, bool showCloseButton = false) {

			string html = null;
            html = await AppHelper.GetAppPackageFileAsStringAsync("React/app/messagepage.html");


            return new MessagePage(html, message, showCloseButton);

        }
        
        private MessagePage (string html, global::_WELVOTRO.MobileCommon.Message message, bool showCloseButton = false) {


            this.InitializeComponent();
            this.BindingContext = this;

            _html = html;
            _message = message;

            // The back button is shown only when the caller asks for it, which suits a page opened
            // modally and closed through Close_Tapped.
            this.backButton.IsVisible = showCloseButton;


            this.SetWebView(_html, this.main);


        }
        
        protected override void OnAppearing() {
            base.OnAppearing();

            // hasAppeared makes the read marking run once per page, not every time the page
            // reappears after a pushed page is popped.
            if (!hasAppeared)
            {
                hasAppeared = true;

                if (!_message.ReadTimestamp.HasValue)
                {
                    // The save is started and not awaited, so appearing is not held up and any
                    // failure is not seen here.
                    global::System.Threading.Tasks.Task.Run(async () =>
                    {
                        await App.Current.MessageManager.SaveMessageAsRead(_message.MessageID);
                    });
                }
            }

            titleViewGrid.OnAppearing();
        }
        
        protected override void OnDisappearing() {
            base.OnDisappearing();

            titleViewGrid.OnDisappearing();
        }
        
        /// <summary>
        /// The returned task is not awaited, so the script runs without waiting. The catch only
        /// takes exceptions thrown synchronously by the call.
        /// </summary>
        void RunJavaScript(string script) {
            try
            {
                extendedWebView.EvaluateJavaScriptAsync(script);
            }
            catch (Exception)
            { }
        }
        
        void SetWebView(string html, global::Xamarin.Forms.StackLayout parent) {

            // The size requests are fixed with DynamicSize off. BaseUrl points relative paths in
            // the HTML at the React folder under the platform base URL.
            extendedWebView = new ExtendedWebView(true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions= LayoutOptions.FillAndExpand,



                WidthRequest = 640,
                HeightRequest = 400,
                DynamicSize = false,
                Source = new HtmlWebViewSource
                {
                    BaseUrl = Path.Combine(DependencyService.Get<IBaseUrl>().Get(), "React/"),
                    Html = html
                }
            };


            // Returns the message as JSON with ISO dates, or null when there is no message. If the
            // message names a given offer, IsGivenOfferAvailable is first set to true only when
            // that given offer exists and its collection appears in OfferList. The settings call
            // is blocked on with .Result.
            extendedWebView.RegisterJavascriptFunctionCallback("GetMessage", args => {

                if (_message != null)
                {

                    var settingsResponse = App.Current.GetExtendedSettingsResponse(true).Result;


                    if (_message.GivenOfferID.HasValue)
                    {
                        var givenOffer = settingsResponse.GivenOfferList.FirstOrDefault(m => m.GivenOfferID == _message.GivenOfferID);

                        _message.IsGivenOfferAvailable = givenOffer != null && settingsResponse.OfferList.Any(m => m.OfferCollectionID == givenOffer.OfferCollectionID);
                    }



                    return Newtonsoft.Json.JsonConvert.SerializeObject(_message, new Newtonsoft.Json.JsonSerializerSettings
                    {
                        DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat
                    });
                }

                return null;
            });

            // Serializes the units whose UnitID matches the message, normally zero or one, with
            // Microsoft-style dates rather than the ISO dates that GetMessage uses.
            extendedWebView.RegisterJavascriptFunctionCallback("GetUnitList", args =>
            {
                var units = App.Current.UnitList.Where(m => m.UnitID == _message.UnitID);

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(units, new Newtonsoft.Json.JsonSerializerSettings
                {
                    DateFormatHandling= Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat
                });

                return json;
            });

            // The argument is parsed as a given-offer ID on the main thread. isOpening stays set
            // until the push finishes, so repeated taps are ignored. It is reset when the ID
            // cannot be parsed and when no matching offer is found.
            extendedWebView.RegisterJavaScriptActionCallback("opengivenoffer", args =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (isOpening)
                    {
                        return;
                    }

                    isOpening = true;

                    if (int.TryParse(args, out int givenOfferID))
                    {

                        var settingsResponse = App.Current.GetExtendedSettingsResponse(true).Result;

                        var givenOffer = settingsResponse.GivenOfferList.FirstOrDefault(m => m.GivenOfferID == givenOfferID);

                        if (givenOffer != null)
                        {
                            var offer = settingsResponse.OfferList.FirstOrDefault(m => m.OfferCollectionID == givenOffer.OfferCollectionID);

                            if (offer != null)
                            {
                                var page = OfferPage.CreateOfferPage(offer, givenOffer: givenOffer);

                                await this.Navigation.PushAsyncSingle(page);

                            }
                        }


                    }
                    isOpening = false;
                });
            });
            extendedWebView.RegisterJavaScriptActionCallback("openunit", (sUnitID) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The parse is checked before isOpening is set, so a bad argument returns
                    // without touching the flag.
                    if (!int.TryParse(sUnitID, out int unitID))
                    {
                        return;
                    }

                    if (isOpening)
                    {
                        return;
                    }

                    isOpening = true;

                    var unit = App.Current.UnitList.FirstOrDefault(m => m.UnitID == unitID);

                    if (unit != null)
                    {
                        var page = new UnitPage(unit);

                        await this.Navigation.PushAsyncSingle(page);
                    }

                    isOpening = false;
                });
            });


            // The web view exists only after it is added to the main layout passed in by the
            // constructor.
            parent.Children.Add(extendedWebView); 
        }
        
        private async void Delete_Tapped(object sender, EventArgs e)
        {
            bool verify = await App.Current.MainPage.DisplayAlert("Ta bort", "Vill du ta bort meddelandet?", "Ja, ta bort", "Nej");

            if (verify)
            {
                // The loading screen is shown before any work starts and is never hidden here,
                // because the page is popped afterwards.
                this.RunJavaScript("showLoadingScreen(true);");

                Task.Run(async () =>
                {
                    await Task.Delay(300);

                    var req = new DeleteMessageRequest
                    {
                        MessageID = _message.MessageID,
                        PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                    };

                    var resp = await ServiceClient.Post<DeleteMessageResponse, DeleteMessageRequest>("DeleteMessage", req);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // When the response means the session has logged out, this returns without
                        // refreshing the list or popping the page.
                        var loggedOut = await ServiceClient.IsLoggedOut(resp);

                        if (loggedOut)
                        {
                            return;
                        }

                        // A failed response still falls through to invalidate, reload and pop,
                        // after the error has been handled.
                        if (!ServiceClient.IsOk(resp))
                        {
                            await ServiceClient.HandleGeneralError(resp.Result);
                        }


                        App.Current.MessageManager.InvalidateMessageList();

                        // The list reload runs in the background, so the pop does not wait for it.
                        Task.Run(App.Current.MessageManager.LoadAllMessages);

                        await this.Navigation.PopAsync();
                    });
                });
            }
        }
        
        private async void Close_Tapped(object sender, EventArgs e) {
            if (_isClosing)
            {
                return;
            }

            // _isClosing is never reset, so each page closes its modal at most once.
            _isClosing = true;

            await Navigation.PopModalAsync();
        }
    }
}
