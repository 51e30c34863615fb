/*
 * Sets up a lab sampling order from the manager's unit offers and submits it. The constructor
 * picks an offer, chooses which input containers to show, and renders a status bar, an error or
 * the product description into a web view that is revealed once its size changes. The next button
 * checks the selection and testkit number, builds a SaveLabOrder request from the editable fields,
 * posts it, then fetches the created issue and replaces this page with its lab order page.
 * selectedUnitOfferID links the constructor, the offer item clicks and the submit handler, and
 * isLoading blocks a second submission and back navigation while a request runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App2.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabOrderCreatePage : ContentPage
    {
        private LabOrderManager manager;
        /// <summary>
        /// Set in the constructor only when exactly one offer exists, otherwise by Ob_OnClicked;
        /// while null, the next button only shows an alert.
        /// </summary>
        private int? selectedUnitOfferID;
        private bool isLoading = false;
        /// <summary>
        /// Read by ExtendedWebView_SizeChanged; set to false when nothing can be ordered, so the
        /// input frames stay hidden after the web view appears.
        /// </summary>
        private bool _allFramesContainerShouldBecomeVisible = true;
        /// <summary>
        /// Stops a second tap from opening another scanner before the first is pushed.
        /// </summary>
        private bool _isScanningQrCode = false;

        /// <summary>
        /// Only loads the XAML; manager stays null, so the submit handler cannot run from a page
        /// made this way.
        /// </summary>
        public LabOrderCreatePage()
        {
            InitializeComponent();
        }

		public LabOrderCreatePage(LabOrderManager manager)
		{
			InitializeComponent();

			this.manager = manager;

            nextButton.WidthRequest = App.Current.ButtonWidth;

            // The padding is 20 plus the safe-area padding, with a floor of 10: a safe padding of
            // 34 gives 54, and 0 gives 30.
            bottomPaddingBoxView.HeightRequest = 20 + Math.Max(App.Current.SafeBottomPadding, 10);

            Title = "";
            titleLabel.Text = "Provtagning";
            itemHeaderLabel.Text = manager.PathwayStep.Header;
            if (Device.RuntimePlatform == Device.iOS)
            {
                AutomationProperties.SetHelpText(itemHeaderLabel, "Provtagningsbeställning");
            }

            EPUnitOffer eput = null;
            // The first offer visible to the patient is preferred; if there is none, the first
            // offer of any kind is used, and only to build the not-orderable message.
            bool visibleToPatient = manager.EPUnitOfferList.Any(m => m.VisibleForPatient);
            if (visibleToPatient)
            {
                eput = manager.EPUnitOfferList.FirstOrDefault(m => m.VisibleForPatient);
            }
            else
            {
                eput = manager.EPUnitOfferList.FirstOrDefault();
            }
            
            string html = "";

            string statusBar = EPHelper.GetStatusBar(manager.IsImpersonalTestKit, manager.RegisterTestkitBeforeOrder, false, 0, manager.MaterialHandling, manager.HasPreOrderDescription);
            html += statusBar;

            // eput is null only when the offer list is empty.
            if (eput == null)
            {
                _allFramesContainerShouldBecomeVisible = false;
                html += EPHelper.GetErrorHTML("Ej beställningsbar", "Du har inte möjlighet att beställa denna provtagning.");
            }
            else if (!visibleToPatient)
            {
                string message = "";
                // True when each offer has a non-zero repeat interval, has been used, and its last
                // use plus that interval falls on a later day; for example, used 10 days ago with
                // a 30-day interval gives a date 20 days ahead.
                bool allExpiredAndHasTimeToRepeat = manager.EPUnitOfferList.All(m => m.OfferRepeatableAfterNumberOfDays != 0 && m.UsedOfferLatest.HasValue && ((DateTime)m.UsedOfferLatest).AddDays(m.OfferRepeatableAfterNumberOfDays).Date > DateTime.Now);
                if (allExpiredAndHasTimeToRepeat)
                {
                    // The earliest last-use date across all offers is combined with the first
                    // offer's interval; the All check above ensures every UsedOfferLatest has a
                    // value here.
                    DateTime minDate = ((DateTime)manager.EPUnitOfferList.Min(m => m.UsedOfferLatest));
                    minDate = minDate.AddDays(eput.OfferRepeatableAfterNumberOfDays);
                    message += EPHelper.Encode("Nästa gång du kan beställa är ") + "<b>" + minDate.ToString("yyyy-MM-dd") + "</b>";
                }
                else if (!String.IsNullOrEmpty(eput.BalanceEmptyResidentText))
                {
                    message += EPHelper.Encode(eput.BalanceEmptyResidentText);
                }
                html += EPHelper.GetErrorHTML("Ej beställningsbar", message);
                _allFramesContainerShouldBecomeVisible = false;
            }
            else
            {
                // With one offer it is selected implicitly; with several, each becomes a toggle
                // item and the user must pick one before submitting.
                if (manager.EPUnitOfferList.Count() == 1)
                {
                    unitmanyContainer.IsVisible = false;
                    selectedUnitOfferID = eput.UnitOfferID;
                }
                else
                {
                    unitmanyContainer.IsVisible = true;
                    foreach (EPUnitOffer ob in manager.EPUnitOfferList)
                    {
                        var opi = new EPUnitOfferItem(ob);
                        opi.OnClicked += Ob_OnClicked;
                        unitofferdrop.Children.Add(opi);
                    }
                }

                // Testkit registration and address entry are considered only for this
                // material-handling value of the chosen offer.
                if (eput.OfferMaterialHandling == 2)
                {
                    if (manager.RegisterTestkitBeforeOrder != null && manager.RegisterTestkitBeforeOrder.Value)
                    {
                        // The sample date and time are prefilled with now; the time is the span
                        // since midnight.
                        editor_testdate.Date = DateTime.Now;
                        editor_testtime.Time = DateTime.Now - DateTime.Now.Date;
                        residentPersonalNumberInfoLabel.Text = AppHelper.FormatPnr(App.Current.ResidentProfile.PersonalNumber);
                        residentNameInfoLabel.Text = App.Current.ResidentProfile.FirstName + " " + App.Current.ResidentProfile.LastName;

                        registerTestkit_container.IsVisible = true;
                        registerTestkitInfo_container.IsVisible = true;
                        nextButton.Text = "Beställ och registrera prov";
                    }
                    else if (manager.RegisterTestkitBeforeOrder == null || (manager.RegisterTestkitBeforeOrder.Value || manager.HasPreOrderDescription || !manager.MaterialPickedUpByResident))
                    {
                        // RegisterTestkitBeforeOrder is null or false here, so the address shows
                        // when the flag is null, or when it is false and there is a pre-order
                        // description or the material is not picked up by the resident.
                        adressContainer.IsVisible = true;
                    }
                }

                label_name.Text = App.Current.ResidentProfile.FirstName + " " + App.Current.ResidentProfile.LastName;
                // The null-conditional leaves the address fields empty when there is no
                // LabOrderInfo.
                editor_address1.Text = manager.LabOrderInfo?.Address1;
                editor_address2.Text = manager.LabOrderInfo?.Address2;
                editor_postalcode.Text = manager.LabOrderInfo?.PostalCode;
                editor_city.Text = manager.LabOrderInfo?.City;

                orderKey_container.IsVisible = eput.OrderKeyRequired;
            }

            // The product description is treated as Markdown, appended after the status or error
            // HTML; null becomes empty.
            html += CommonMark.CommonMarkConverter.Convert(manager.ProductDescription ?? "");
            SetWebView(html, webdrop);
		}

        /// <summary>
        /// Wraps the body in a page that links two stylesheets by relative path, resolved against
        /// the base URL from the IBaseUrl service. The view starts transparent with height 8 and is
        /// shown by the size handler.
        /// </summary>
        private void SetWebView(string bodyhtml, StackLayout parent)
        {
            var html = @"
<html>
    <head>
        <meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>
        <link rel='stylesheet' href='default.css' >
        <link rel='stylesheet' href='labresult.css' >
    </head>
    <body style='margin:5px;'>
        " + bodyhtml + @"
    </body>
</html>";
            // Height 8 works as a marker: ExtendedWebView_SizeChanged ignores changes while
            // HeightRequest is still 8.
            ExtendedWebView webView = new ExtendedWebView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start, WidthRequest = 640, HeightRequest = 8 };
            webView.Source = new HtmlWebViewSource()
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = html
            };
            webView.Opacity = 0;
            webView.SizeChanged += ExtendedWebView_SizeChanged;
            parent.Children.Add(webView);
            parent.IsVisible = true;
        }

        /// <summary>
        /// Keeps one offer selected: it records the clicked item's ID and untoggles every other
        /// item.
        /// </summary>
        private void Ob_OnClicked(object sender, EventArgs e)
        {
            EPUnitOfferItem item = (EPUnitOfferItem)sender;

            this.selectedUnitOfferID = item.UnitOfferID;
            for (int i = 0; i < unitofferdrop.Children.Count(); i++)
            {
                EPUnitOfferItem eopi = unitofferdrop.Children.ElementAt(i) as EPUnitOfferItem;
                if (eopi != null && eopi != item)
                {
                    eopi.IsToggled = false;
                }
            }
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		/// <summary>
		/// Once HeightRequest differs from the initial 8, the web view becomes opaque, the spinner
		/// hides and the frames show as the constructor decided.
		/// </summary>
		void ExtendedWebView_SizeChanged(object sender, EventArgs e)
        {
            var webView = (ExtendedWebView)sender;
            var height = webView.HeightRequest;
            if (height == 8)
            {
                return;
            }
            webView.Opacity = 1;
            statusIndicator.IsVisible = false;
            allFramesContainer.IsVisible = _allFramesContainerShouldBecomeVisible;
        }

        /// <summary>
        /// Disables the next button and hides the navigation back button together, so neither can
        /// act during a request.
        /// </summary>
        private void setLoading(bool loading)
        {
            this.isLoading = loading;
            nextButton.IsEnabled = !this.isLoading;
            NavigationPage.SetHasBackButton(this, !this.isLoading);
        }

        protected override bool OnBackButtonPressed()
        {
	        // Consumes the hardware back button while loading.
	        return this.isLoading ? true : base.OnBackButtonPressed();
        }

        private async void NextButton_Clicked(object sender, EventArgs e)
        {
            // The selection check runs before the loading guard, so the alert can also appear
            // during a running request.
            if (this.selectedUnitOfferID == null)
            {
                await App.Current.MainPage.DisplayAlert("Information saknas", "Ange svarsmottagare", "OK");
                return;
            }

            if (this.isLoading)
            {
                return;
            }

            this.setLoading(true);

            Progress progress = new Progress { IsVisible = true, StatusText = "Beställer...", CancelMessage = "Vill du avbryta beställningen?" };
            this.fullpage.Children.Add(progress);
            
            string testkitNumber = null;
            // The validation tuple holds validity and a message: invalid with no message aborts
            // silently, invalid with a message shows it; both remove the overlay and end loading.
            if (manager.RegisterTestkitBeforeOrder != null && manager.RegisterTestkitBeforeOrder.Value)
            {
                testkitNumber = editor_testkitnumber.Text?.Trim();

                (bool, string) validateResult = await EPHelper.CheckTestkitNumberIsValid(testkitNumber);
                if (!validateResult.Item1 && validateResult.Item2 == null)
                {
                    progress.SetDone("Fel...");
                    this.fullpage.Children.Remove(progress);

                    this.setLoading(false);
                    return;
                }
                else if (!validateResult.Item1 && validateResult.Item2 != null)
                {
                    progress.SetDone("Fel...");
                    this.fullpage.Children.Remove(progress);

                    await App.Current.MainPage.DisplayAlert("Info", validateResult.Item2, "OK");

                    this.setLoading(false);
                    return;
                }                
            }

            // The sending unit is looked up from the first offer's owner unit, whichever offer the
            // user selected.
            EPUnitOffer unitoffer = manager.EPUnitOfferList.FirstOrDefault();

            int? senderunitid = App.Current.UnitList.Where(m => m.UnitIdentifier == unitoffer.OwnerUnitID).Select(m => m.UnitID).FirstOrDefault();
            // This early return removes the progress overlay and resets loading.
            if (senderunitid == null || senderunitid == 0)
            {
                progress.SetDone("Fel...");
                this.fullpage.Children.Remove(progress);

                await App.Current.MainPage.DisplayAlert("Fel", "Just nu går det inte göra beställning från enhet med id " + unitoffer.OwnerUnitID + ". Försök igen senare", "OK");
                this.setLoading(false);
                return;
            }

            // Address and order key come from the editable fields, so the user's changes replace
            // the prefilled LabOrderInfo values.
            var req = manager.GetSaveLabOrderRequest((int)senderunitid);
            req.PhoneNumber = App.Current.ResidentProfileLoggedIn.PhoneNumber;
            req.Address1 = editor_address1.Text;
            req.Address2 = editor_address2.Text;
            req.PostalCode = editor_postalcode.Text;
            req.City = editor_city.Text;
            req.OrderKey = editor_orderKey.Text;
            // selectedUnitOfferID is non-null here because of the first check in this handler.
            req.IssueItemEP.EPUnitOfferID = (int)this.selectedUnitOfferID;
            if (manager.RegisterTestkitBeforeOrder != null && manager.RegisterTestkitBeforeOrder.Value)
            {
                req.IssueItemEP.TestkitNumber = testkitNumber;

                // The date picker gives midnight of the chosen day; adding the time span gives,
                // say, 14:30 on that day.
                DateTime date = editor_testdate.Date;
                date = date.Add(editor_testtime.Time);

                req.TestkitSampleDrawDateTime = date;
            }

            var resp = await ServiceClient.Post<SaveLabOrderResponse, SaveLabOrderRequest>("SaveLabOrder", req);
            // A logged-out response ends the handler at once.
            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }
            if (!ServiceClient.IsOk(resp))
            {
                // For GivenOfferNotPossible the modal is closed after the error is shown; for
                // other errors the page stays and is re-enabled.
                if (resp.Result.ResultCode == "GivenOfferNotPossible")
                {
                    await ServiceClient.HandleGeneralError(resp.Result);
                    await Navigation.PopModalAsync();
                }
                else
                {
                    progress.SetDone("Fel...");

                    await ServiceClient.HandleGeneralError(resp.Result);
                    this.fullpage.Children.Remove(progress);
                    this.setLoading(false);
                }
                return;
            }

            progress.SetDone("Beställd");

            // On success loading stays true; the page is replaced by navigation in
            // ShowCreatedLabOrder.
            AppHelper.GivenOfferMaybeUsed(req.IssueItemEP.IssueID, req.GivenOfferID);

            await ShowCreatedLabOrder(resp.IssueID, resp.IssueItemID);
        }

        /// <summary>
        /// Loads the issue just created, keeps the progress visible for at least two seconds
        /// counted from the fetch, then finds the new item and pushes its page, or reports an error
        /// and closes the modal.
        /// </summary>
        private async Task ShowCreatedLabOrder(int issueID, int issueItemID)
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            GetIssueResponse resp = await App.Current.IssueManager.GetIssueResponse(issueID);

            stopWatch.Stop();

            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                await Navigation.PopModalAsync();
                return;
            }

            // A fetch of 500 ms adds a 1500 ms delay; a fetch of 2500 ms adds none.
            int minimumWaitTimeInMs = 2000;
            int requestTimeInMs = (int)stopWatch.ElapsedMilliseconds;
            if (minimumWaitTimeInMs > requestTimeInMs)
            {
                minimumWaitTimeInMs = minimumWaitTimeInMs - requestTimeInMs;
                await Task.Delay(minimumWaitTimeInMs);
            }

            Issue issue = resp.Issue;
            // The item is matched by the item ID returned from SaveLabOrder.
            IssueItemEP iiEP = issue.IssueItemEPList.FirstOrDefault(m => m.IssueItemID == issueItemID);
            if (iiEP == null)
            {
                await App.Current.MainPage.DisplayAlert("Fel", "Beställningen kunde inte skapas. Försök igen.", "OK");
                await Navigation.PopModalAsync();
            }
            else
            {
                // The index from the navigation stack is passed on to PushAndClearStack, and
                // whether it is non-zero sets a LabOrderPage constructor flag.
                int index = AppHelper.NavigationStackIssuePageIndex(this);
                var page = new LabOrderPage(iiEP, issue, index != 0, true);
                LabOrderPage.PushAndClearStack(this, page, index);
            }
        }

        /// <summary>
        /// Opens the QR scanner modally; its callback writes the last 16 characters of a scanned
        /// code into the testkit number field.
        /// </summary>
        private async void scanQrCode_Clicked(object sender, EventArgs e)
        {
            if (this._isScanningQrCode)
            {
                return;
            }

            this._isScanningQrCode = true;

            var page = await QrScannerPage.NewPageAsync(async(qrCode) => {
	            if (String.IsNullOrEmpty(qrCode))
	            {
                    return;
	            }
                // Codes shorter than 16 characters are rejected; a 20-character code keeps
                // characters 4 to 19.
                if (qrCode.Length < 16)
                {
                    await App.Current.MainPage.DisplayAlert(null, "Ogiltig provtagningskitsnummer, försök att skanna den igen.", "OK");

                    return;
                }

                var testkitNumber = qrCode.Substring(qrCode.Length - 16, 16);
                this.editor_testkitnumber.Text = testkitNumber;
            });

            await Navigation.PushModalAsync(new NavigationPage(page));

            // The flag resets once the modal push completes, not when scanning finishes.
            this._isScanningQrCode = false;
        }
    }
}
