/*
 * Lets a resident enter or scan a test kit number and the sample date and time, then registers it
 * against an issue item. The constructor fills the form from the app's resident profile and sets
 * the date and time to now. The register handler checks the number, registers it, fetches the
 * issue again and moves on to a LabOrderPage built from that response. While this work runs, a
 * loading flag disables the inputs and blocks back navigation. A second flag stops the scan button
 * from opening more than one scanner.
 */
using System;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Linq;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterTestkitPage : ContentPage
    {
		private IssueItemEP _issueItemEP;
		/// <summary>
		/// Not used on this page except to be passed on unchanged to the LabOrderPage.
		/// </summary>
		private bool _afterOrderCreated;

		private Issue _issue;

        private bool _isScanningQrCode = false;

        private bool isLoading;

		#region Lifecycle

		public RegisterTestkitPage()
        {
            InitializeComponent();
		}

		public RegisterTestkitPage(IssueItemEP issueItemEP, Issue issue, bool afterOrderCreated = false)
        {
            InitializeComponent();

            _afterOrderCreated = afterOrderCreated;
			_issueItemEP = issueItemEP;
			_issue = issue;

			registerTestkitButton.WidthRequest = App.Current.ButtonWidth;
			// The bottom padding is 40 plus the safe-area padding, with a minimum of 10 for the
			// safe-area part. For example, 34 gives 74 and 0 gives 50.
			bottomPaddingBoxView.HeightRequest = 40 + Math.Max(App.Current.SafeBottomPadding, 10);

			editor_testdate.Date = DateTime.Now;
            // Stores the time of day as a TimeSpan from midnight, so 14:30 becomes 14:30:00.
            editor_testtime.Time = DateTime.Now - DateTime.Now.Date;

            residentPersonalNumberInfoLabel.Text = AppHelper.FormatPnr(App.Current.ResidentProfile.PersonalNumber);
            residentNameInfoLabel.Text = App.Current.ResidentProfile.FirstName + " " + App.Current.ResidentProfile.LastName;
        }
		#endregion
		#region Private Functions

        /// <summary>
        /// Keeps isLoading, the enabled state of the inputs and the back button's visibility in
        /// step, so the user can't edit or leave the page while requests run.
        /// </summary>
        private void setLoading(bool loading)
        {
            isLoading = loading;
            EnableControls(!loading);
            NavigationPage.SetHasBackButton(this, !isLoading);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true handles the hardware back press, so the page stays open while
            // loading.
            if (isLoading)
                return true;

            return base.OnBackButtonPressed();
        }
		#endregion
		#region Event Functions

		private async void RegisterTestkitButton_Clicked(object sender, EventArgs e)
        {
            // Ignores repeated taps while an earlier registration is still running.
            if (isLoading) return;
            setLoading(true);

            string testkitNumber = editor_testkitnumber.Text?.Trim();

            var (valid, errorText) = await EPHelper.CheckTestkitNumberIsValid(testkitNumber);
            // An invalid number with no error text only re-enables the form and shows no alert.
            if (!valid && errorText == null)
            {
                setLoading(false);
                return;
            } 
            else if (!valid && errorText != null)
            {
                await App.Current.MainPage.DisplayAlert("Info", errorText, "OK");
                setLoading(false);
                return;
            }

            DateTime sampleTakenDateTime = editor_testdate.Date;
            // The date picker's date is at midnight, so adding the picker's time gives, for
            // example, that day at 09:15.
            sampleTakenDateTime = sampleTakenDateTime.Add(editor_testtime.Time);
            bool registerTestkitNumberResult = await EPHelper.RegisterTestkitNumber(_issueItemEP, testkitNumber, sampleTakenDateTime);
            if (!registerTestkitNumberResult)
            {
                setLoading(false);
                return;
            }

            // Fetches the issue again after registering, so the next page is built from the
            // server's response rather than the objects held here.
            var resp = await App.Current.IssueManager.GetIssueResponse(_issueItemEP.IssueID.Value);

            var loggedOut = await ServiceClient.IsLoggedOut(resp);
            if (loggedOut)
                return;

            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                await Navigation.PopModalAsync();
                return;
            }

            // FirstOrDefault gives null if the issue item is missing from the new response.
            var issueItemEP = resp.Issue.IssueItemEPList.FirstOrDefault(m => m.IssueItemID == _issueItemEP.IssueItemID);
            var stackIndex = AppHelper.NavigationStackIssuePageIndex(this);
            // The third argument is true when the issue page is found at a non-zero index in the
            // navigation stack.
            var ep = new LabOrderPage(issueItemEP, resp.Issue, stackIndex != 0, _afterOrderCreated);

            LabOrderPage.PushAndClearStack(this, ep, stackIndex);
        }

        private void EnableControls(bool isEnabled)
        {
            registerTestkitButton.IsEnabled = isEnabled;
            editor_testkitnumber.IsEnabled = isEnabled;
            editor_testdate.IsEnabled = isEnabled;
            editor_testtime.IsEnabled = isEnabled;
        }

        private async void scanQrCode_Clicked(object sender, EventArgs e)
        {
            if (_isScanningQrCode)
                return;

            _isScanningQrCode = true;

            var qrScannerPage = await QrScannerPage.NewPageAsync(async (qrCode) => {

                if (string.IsNullOrEmpty(qrCode))
                    return;

                // Codes shorter than 16 characters are rejected. Longer ones keep only their last
                // 16, so a 20-character code loses its first 4.
                if (qrCode.Length < 16)
                {
                   await App.Current.MainPage.DisplayAlert(null, "Ogiltig provtagningskitsnummer, försök att skanna den igen.", "OK");
                    return;
                }

                string testkitNumber = qrCode.Substring(qrCode.Length - 16, 16);
                editor_testkitnumber.Text = testkitNumber;

            });

			await Navigation.PushModalAsync(new NavigationPage(qrScannerPage), true);

            // Cleared once the modal push has completed, so the scan button works again after the
            // scanner is shown.
            _isScanningQrCode = false;
        }

        #endregion
    }
}
