/*
 * Displays a PDF in a web view and shares a fresh copy of it on request. The constructor gives the
 * URL straight to the viewer and keeps the file GUID, name and optional group meeting ID for
 * sharing. A share tap swaps the share button for the spinner, asks the server for a temporary
 * file name, downloads that file into the temp folder under the stored name and opens the system
 * share sheet. The title bar takes taps only between OnAppearing and OnDisappearing.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.IO;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// Shows a stored PDF file from its temporary URL. Sharing asks the server for a new temporary
    /// file name, as a temporary name is only meant for one download.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfPage : ContentPage
    {
        private readonly string _fileGUID;
        private readonly string _fileName;
        /// <summary>
        /// Passed unchanged in the temporary-name request and may be null.
        /// </summary>
        private readonly int? _groupMeetingID;

        public PdfPage(string fileUrl, string fileGUID, string fileName, int? groupMeetingID)
        {
            InitializeComponent();
            _fileGUID = fileGUID;
            _fileName = fileName;
            _groupMeetingID = groupMeetingID;
            Title = fileName;
            titleLabel.Text = fileName;
            pdfWebView.Uri = fileUrl;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleViewGrid.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid.OnDisappearing();
        }

        async void Share_Clicked(object sender, EventArgs e)
        {
            SetSharingBusyStatus(true);
            var request = new GetTemporaryFileNameRequest { FileGuid = _fileGUID, GroupMeetingID = _groupMeetingID };
            // On a logged-out response the handler returns at once. Any other non-OK result
            // restores the share button before the general error is shown.
            var response = await ServiceClient.Post<GetTemporaryFileNameResponse, GetTemporaryFileNameRequest>("GetTemporaryFileName", request);
            if (await ServiceClient.IsLoggedOut(response))
            {
                return;
            }
            if (!ServiceClient.IsOk(response))
            {
                SetSharingBusyStatus(false);
                await ServiceClient.HandleGeneralError(response.Result);
                return;
            }
            try
            {
                var bytes = await new HttpClient().GetByteArrayAsync(App.Current.ServiceURL + "GetTemporaryFile?fileName=" + response.TempFileName);
                // The stored file name is used so that the shared file keeps its name.
                // WriteAllBytes overwrites an earlier temp file with the same name.
                string localFile = Path.Combine(Path.GetTempPath(), _fileName);
                File.WriteAllBytes(localFile, bytes);
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Dela dokument",
                    File = new ShareFile(localFile),
                });
            }
            catch (Exception)
            {
                // A failed download only gives the share button back, as for invitation letters.
            }
            // Reached after the try block succeeds or after any exception inside it, so on both
            // paths the share button comes back.
            SetSharingBusyStatus(false);
        }

        /// <summary>
        /// Exactly one of the share button and the spinner is visible. When not busy, the spinner
        /// is also stopped and disabled.
        /// </summary>
        private void SetSharingBusyStatus(bool isBusy)
        {
            shareButton.IsVisible = !isBusy;
            shareActivityIndicator.IsRunning = isBusy;
            shareActivityIndicator.IsEnabled = isBusy;
            shareActivityIndicator.IsVisible = isBusy;
        }
    }
}
