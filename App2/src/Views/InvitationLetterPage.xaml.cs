/*
 * Shows one invitation letter. The constructor fills in the header, the unit name and any links
 * found in the letter text. On the first appearance the page fetches a temporary file name from
 * the service, marks the letter read if it has no read time stamp, and loads the file URL into a
 * web view that fades in. Share_Clicked asks for a fresh file name, downloads the bytes, writes
 * them to a temp file and opens the platform share sheet. The page load and sharing each have
 * their own busy indicator and helper.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvitationLetterPage : ContentPage
    {
        /// <summary>
        /// The letter on display. Its read time stamp is set in place once the server accepts the
        /// read request.
        /// </summary>
        private IssueItemInvitationLetter _issueItemInvitationLetter;
        /// <summary>
        /// Optional. It receives the issue ID and item ID after a successful read request. When it
        /// is null, the issue is fetched again through IssueManager instead.
        /// </summary>
        private Action<int?, string> _markedAsReadCallback;
        /// <summary>
        /// Limits the download and the read marking to the first appearance, so returning to the
        /// page does not repeat them.
        /// </summary>
        private bool _isInitialized = false;

        public InvitationLetterPage(IssueItemInvitationLetter issueItemInvitationLetter, Action<int?, string> markedAsReadCallback = null)
        {
            InitializeComponent();

            _issueItemInvitationLetter = issueItemInvitationLetter;
            //Set title built-in
            Title = issueItemInvitationLetter.LetterName;
            //Set title for title bar
            titleLabel.Text = issueItemInvitationLetter.LetterName;
            // Looks up the unit by ID in the app's unit list. When no unit matches, a fixed
            // fallback text is shown instead.
            unitNameLabel.Text = App.Current.UnitList.FirstOrDefault(x => x.UnitID == _issueItemInvitationLetter.UnitID)?.UnitName ?? "Okänd enhet";
            
            //Extract any links
            List<Label> links = AppHelper.ExtractHyperLinksAsLabels(_issueItemInvitationLetter.LetterText);
            // The links stack stays hidden unless the letter text yields at least one link.
            if (links.Count > 0)
            {
                links.ForEach(x => linksStack.Children.Add(x));
                linksStack.IsVisible = true;
            }

            _markedAsReadCallback = markedAsReadCallback;
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!_isInitialized)
            {
                // Set before the first await, so an appearance while the requests are still
                // pending does not start them again.
                _isInitialized = true;

                //Get filename
                GetTemporaryInvitationLetterFileNameRequest req = new GetTemporaryInvitationLetterFileNameRequest
                {
                    IssueItemInvitationLetterID = int.Parse(_issueItemInvitationLetter.IssueItemID),
                };
                // The file name is fetched before the read marking, so a failure here leaves the
                // letter unread.
                GetTemporaryInvitationLetterFileNameResponse getTempFileNameResp = await ServiceClient.Post<GetTemporaryInvitationLetterFileNameResponse, GetTemporaryInvitationLetterFileNameRequest>("GetTemporaryInvitationLetterFileName", req);
                if (await ServiceClient.IsLoggedOut(getTempFileNameResp))
                {
                    return;
                }
                else if (!ServiceClient.IsOk(getTempFileNameResp))
                {
                    // Stops the loading indicator before the error is handled, since nothing more
                    // will load.
                    SetActivityIndicatorStatus(false);
                    await ServiceClient.HandleGeneralError(getTempFileNameResp.Result);
                    return;
                }

                //Set as read
                if (!_issueItemInvitationLetter.ReadByResidentTimeStamp.HasValue)
                {
                    // The request is only sent for a letter without a read time stamp, so
                    // reopening a read letter sends nothing.
                    SetIssueItemInvitationLetterListReadRequest readReq = new SetIssueItemInvitationLetterListReadRequest
                    {
                        ItemInvitationInvitationLetterIDList = new List<int> { int.Parse(_issueItemInvitationLetter.IssueItemID) }
                    };
                    SetIssueItemInvitationLetterListReadResponse setReadResp = await ServiceClient.Post<SetIssueItemInvitationLetterListReadResponse, SetIssueItemInvitationLetterListReadRequest>("SetIssueItemInvitationLetterListRead", readReq);
                    if (await ServiceClient.IsLoggedOut(setReadResp))
                    {
                        return;
                    }
                    else if (!ServiceClient.IsOk(setReadResp))
                    {
                        SetActivityIndicatorStatus(false);
                        await ServiceClient.HandleGeneralError(setReadResp.Result);
                        return;
                    }
                    // Set only after the server accepted the request, so a failed request leaves
                    // the time stamp empty.
                    _issueItemInvitationLetter.ReadByResidentTimeStamp = DateTime.Now;
                    //Update caller, if possible
                    if (_markedAsReadCallback != null)
                    {
                        // IssueItemID is passed on as its string value, while the requests parse
                        // it with int.Parse, which throws if it is not numeric.
                        _markedAsReadCallback(_issueItemInvitationLetter.IssueID, _issueItemInvitationLetter.IssueItemID);
                    }
                    else
                    {
                        //Inform IssueManager
                        GetIssueResponse issueResp = await App.Current.IssueManager.GetIssueResponse(_issueItemInvitationLetter.IssueID.Value);
                    }
                }

                //Download PDF
                //Retrieve temp file from server
                string tempFileURL = App.Current.ServiceURL + "GetTemporaryFile?fileName=" + getTempFileNameResp.TempFileName;

                // Source and Uri both get the service URL for the temporary file. The view starts
                // transparent so it can fade in.
                PdfWebView pdfWebView = new PdfWebView()
                {
                    Source = tempFileURL,
                    Uri = tempFileURL,
                    Opacity = 0
                };
                // Placed in column 0, row 2 of the page grid.
                grid.Children.Add(pdfWebView, 0, 2);
                //Small delay before displaying WebView, this somewhat stops empty view
                await Task.Delay(500);
                //Fade web view into view
                await pdfWebView.FadeTo(1, 250);

                // Hidden only after the delay and fade, so the indicator stays visible until the
                // view has appeared.
                SetActivityIndicatorStatus(false);
            }
            // Runs on every appearance, outside the first-time guard, mirroring the call in
            // OnDisappearing.
            titleViewGrid.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid.OnDisappearing();
        }

        /// <summary>
        /// Sets visibility, running and enabled together, so the indicator is either fully on or
        /// fully off.
        /// </summary>
        private void SetActivityIndicatorStatus(bool isOn)
        {
            activityIndicator.IsVisible = isOn;
            activityIndicator.IsRunning = isOn;
            activityIndicator.IsEnabled = isOn;
        }

        /// <summary>
        /// Requests a new temporary file name on each tap rather than reusing the one from
        /// OnAppearing, then downloads and shares that file.
        /// </summary>
        async void Share_Clicked(object sender, EventArgs e)
        {
            SetSharingBusyStatus(true);
            //Get filename
            GetTemporaryInvitationLetterFileNameRequest req = new GetTemporaryInvitationLetterFileNameRequest
            {
                IssueItemInvitationLetterID = int.Parse(_issueItemInvitationLetter.IssueItemID),
            };
            GetTemporaryInvitationLetterFileNameResponse resp = await ServiceClient.Post<GetTemporaryInvitationLetterFileNameResponse, GetTemporaryInvitationLetterFileNameRequest>("GetTemporaryInvitationLetterFileName", req);
            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }
            else if (!ServiceClient.IsOk(resp))
            {
                SetSharingBusyStatus(false);
                await ServiceClient.HandleGeneralError(resp.Result);
                return;
            }

            string tempFileURL = App.Current.ServiceURL + "GetTemporaryFile?fileName=" + resp.TempFileName;
            // The result arrives through DownloadDataCompleted. The handler is attached before
            // DownloadDataAsync starts the download below.
            WebClient client = new WebClient();
            // Handle response
            client.DownloadDataCompleted += async (s, eventArgs) =>
            {
                // An error or a cancellation only clears the busy state. No message is shown.
                if (eventArgs.Error != null || eventArgs.Cancelled)
                {
                    SetSharingBusyStatus(false);
                    return;
                }
                var bytes = eventArgs.Result;
                // Create local temp file
                string tempFilePath = Path.GetTempPath();
                // The file name is fixed, so each share overwrites the previous file in the temp
                // folder.
                string fileName = "AO_kallelse.pdf";
                string localFile = Path.Combine(tempFilePath, fileName);
                File.WriteAllBytes(localFile, bytes);

                ShareFileRequest shareRequest = new ShareFileRequest
                {
                    Title = "Dela dokument",
                    File = new ShareFile(localFile),
                };
                // The busy state is cleared once the share request returns.
                await Share.RequestAsync(shareRequest);
                SetSharingBusyStatus(false);
            };
            //Start download
            Uri tempFileUri = new Uri(tempFileURL);
            client.DownloadDataAsync(tempFileUri);
        }

        /// <summary>
        /// Shows either the share button or its indicator, never both.
        /// </summary>
        private void SetSharingBusyStatus(bool isBusy)
        {
            //Swap button visibility
            shareButton.IsVisible = isBusy == false;
            shareActivityIndicator.IsRunning = isBusy;
            shareActivityIndicator.IsEnabled = isBusy;
            shareActivityIndicator.IsVisible = isBusy;
        }
    }
}
