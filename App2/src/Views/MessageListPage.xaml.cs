/*
 * Shows the message list in a web view that loads a bundled HTML page and talks to it through
 * named JavaScript callbacks. NewPageAsync starts a background message load, reads the HTML and
 * builds the page, whose constructor creates the web view. The page's script pulls data through
 * GetMessageList and GetUnitList, which each wait for a fresh message load, and reports taps
 * through onMessageClick and showTitle. displayedMessageList is shared state: GetMessageList
 * replaces it, while onMessageClick and DeleteAll_Tapped read it, so both act only on the messages
 * last sent to the script.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using _WELVOTRO.MobileCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListPage : ContentPage
    {
        private readonly string _html;
        private ExtendedWebView extendedWebView;
        private bool hasClosed;
        public static async Task<MessageListPage> NewPageAsync()
        {

            // The load is not awaited, so it runs while the HTML is read; each data callback loads
            // again before answering anyway.
            Task.Run(App.Current.MessageManager.LoadAllMessages);
            string html = await AppHelper.GetAppPackageFileAsStringAsync("React/app/messagelistpage.html");
            var page = new MessageListPage(html);
            return page;
        }

        /// <summary>
        /// Starts empty, so a click or Delete all before the script's first GetMessageList finds no
        /// messages.
        /// </summary>
        List<Message> displayedMessageList = new List<Message>();
        bool firstOnAppearing = true;

        private MessageListPage(string html)
        {
            InitializeComponent();
            BindingContext = this;

            this._html = html;
            SetWebView(_html, main);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The first appearance skips the refresh because the script fetches its own data on
            // load; later appearances, such as returning from MessagePage, ask it to reload.
            if (firstOnAppearing)
            {
                firstOnAppearing = false;
            }
            else
            {
                RunJavaScript("refreshMessageList();");
            }

            titleViewGrid.OnAppearing(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            titleViewGrid.OnDisappearing(null);

        }

        private void RunJavaScript(string script)
        {
            try
            {
                extendedWebView.EvaluateJavaScriptAsync(script);
            }
            catch (Exception)
            {

            }
        }

        private void SetWebView(string html, StackLayout parent)
        {
            // BaseUrl points into the packaged React folder so relative paths in the HTML resolve
            // there.
            extendedWebView = new ExtendedWebView(true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 640,
                HeightRequest = 400,
                DynamicSize = false,
                TabIndex = 1,
                Source = new HtmlWebViewSource
                {
                    BaseUrl = System.IO.Path.Combine(DependencyService.Get<IBaseUrl>().Get(), "React/"),
                    Html = html
                }
            };

            //GetMessageList
            extendedWebView.RegisterJavascriptFunctionCallback("GetMessageList", (string args) =>
            {
                // Both the settings and the message load are waited on synchronously because the
                // callback must return its JSON string directly.
                var settingsResponse = App.Current.GetExtendedSettingsResponse(true).Result;
                Task.Run(App.Current.MessageManager.LoadAllMessages).Wait();
                displayedMessageList = App.Current.MessageManager.GetMessageList();

                foreach (var message in displayedMessageList)
                {
                    // Example: a message with GivenOfferID 5 is available only if offer 5 is in
                    // GivenOfferList and its OfferCollectionID also appears in OfferList; messages
                    // without a GivenOfferID keep their current flag.
                    if (message.GivenOfferID.HasValue)
                    {
                        var givenOffer = settingsResponse.GivenOfferList.FirstOrDefault(m => m.GivenOfferID == message.GivenOfferID);
                        message.IsGivenOfferAvailable = givenOffer != null && settingsResponse.OfferList.Any(m => m.OfferCollectionID == givenOffer.OfferCollectionID);
                    }
                }
                // Dates go out in ISO format here, while GetUnitList uses the Microsoft date
                // format.
                return JsonConvert.SerializeObject(displayedMessageList, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat });
            });

            extendedWebView.RegisterJavaScriptActionCallback("onMessageClick", args =>
            {
                // Non-numeric arguments and IDs not in displayedMessageList are ignored.
                if (int.TryParse(args, out var messageID))
                {
                    var message = displayedMessageList.FirstOrDefault(m => m.MessageID == messageID);
                    if (message != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(await MessagePage.NewPageAsync(message, false)));
                    }
                }
            });

            extendedWebView.RegisterJavaScriptActionCallback("showTitle", args =>
            {
                if (bool.TryParse(args, out var show))
                {
                    // "true" shows the header and "false" hides it through opacity only, so it
                    // keeps its layout space.
                    Device.BeginInvokeOnMainThread(() => navbarHeader.Opacity = show ? 1 : 0);
                }
            });

            extendedWebView.RegisterJavascriptFunctionCallback("GetUnitList", (string args) =>
            {
                Task.Run(App.Current.MessageManager.LoadAllMessages).Wait();
                var messages = App.Current.MessageManager.GetMessageList();

                // Only units with at least one message are returned, matched by UnitID.
                var units = App.Current.UnitList.Where(m => messages.Any(n => n.UnitID == m.UnitID));
                var result = JsonConvert.SerializeObject(units, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });

                return result;
            });

            parent.Children.Add(extendedWebView);
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            // The flag is never reset, so repeated taps pop the modal at most once.
            if (hasClosed) return;
            hasClosed = true;
            await Navigation.PopModalAsync();
        }

        private async void DeleteAll_Tapped(object sender, EventArgs e)
        {
            if (!await App.Current.MainPage.DisplayAlert("Ta bort", "Vill du ta bort alla meddelanden?", "Ja, ta bort", "Nej"))
            {
                return;
            }

            RunJavaScript("showLoadingScreen(true);");
            Task.Run(async () =>
            {
                await Task.Delay(300);
                // IDs come from displayedMessageList, so only messages the script was last given
                // are sent for deletion.
                var messageIDs = displayedMessageList.Select(m => m.MessageID).ToList();
                var request = new DeleteAllMessagesRequest
                {
                    PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                    MessageIDList = messageIDs
                };

                var resp = await ServiceClient.Post<DeleteAllMessagesResponse, DeleteAllMessagesRequest>("DeleteAllMessages", request);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // When the response means logged out, the rest is skipped, including the list
                    // refresh.
                    if (await ServiceClient.IsLoggedOut(resp))
                    {
                        return;
                    }

                    if (!ServiceClient.IsOk(resp))
                    {
                        await ServiceClient.HandleGeneralError(resp.Result, null);
                    }
                    else
                    {
                        // The button is hidden only after a successful delete; on error it stays.
                        deleteAllButton.IsVisible = false;
                    }

                    // The cache is invalidated whether or not the delete succeeded, and the
                    // refresh makes the script call GetMessageList, which does its own waiting
                    // load.
                    App.Current.MessageManager.InvalidateMessageList();
                    Task.Run(App.Current.MessageManager.LoadAllMessages);

                    RunJavaScript($"refreshMessageList();");
                });
            });
        }
    }
}
