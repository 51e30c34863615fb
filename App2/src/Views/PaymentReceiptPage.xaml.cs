/*
 * Shows a payment receipt bound to its view model, and the share button fetches that receipt as a
 * PDF from the service, writes it to a temporary file and opens the system share sheet. The view
 * model's IsBusySharing flag blocks repeated taps while a share is in progress and is cleared
 * after sharing or on a service error. Appearing and disappearing are passed on to the title bar
 * grid.
 */
using System;
using System.IO;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using App2.Views.NavigationBar;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentReceiptPage : ContentPage
    {
        private PaymentReceiptViewModel _pm;

        public PaymentReceiptPage(PaymentReceiptViewModel pm)
        {
            // The view model is kept so the click handler can read the booking ID and busy flag.
            _pm = pm;
            InitializeComponent();
            BindingContext = pm;
        }

        private async void ShareReceipt_Clicked(object sender, EventArgs e)
        {
            // A tap that arrives while a share is still running is ignored.
            if (_pm.IsBusySharing)
            {
                return;
            }

            _pm.IsBusySharing = true;
            var resp = await ServiceClient.Get<GetPaymentReceiptAsPdfFileResponse>($"GetPaymentReceiptAsPdfFile?issueItemID={_pm.IssueItemBookingID}");

            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }

            if (!ServiceClient.IsOk(resp))
            {
                _pm.IsBusySharing = false;
                await ServiceClient.HandleGeneralError(resp.Result);
                return;
            }


            var cacheDir = Path.GetTempPath();
            // The second-resolution timestamp gives each share its own file name in the temp
            // folder.
            var path = Path.Combine(cacheDir, $"ElneNia_kvittens_{DateTime.Now:yyyyMMddHHmmss}.pdf");
            File.WriteAllBytes(path, resp.FileAsByteArray);
     
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Dela dokument",
                File = new ShareFile(path)
            });


            _pm.IsBusySharing = false;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The title bar grid gets the same lifecycle calls as the page.
            titleViewGrid.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid.OnDisappearing();
        }
    }
}
