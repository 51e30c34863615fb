/*
 * Shows a modal page that hosts a web view loading a packaged HTML QR scanner, passes the scanned
 * text to a caller-supplied callback, and then removes itself from the modal stack. Pages are only
 * created through NewPageAsync, which reads the HTML before calling the private constructor. The
 * qrcode and qrcode-error script callbacks, the close button and the back button all share
 * HasClosed. Whichever path fires first pops the page, and later ones return early.
 */
using Plugin.FirebasePushNotification.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrScannerPage : ContentPage
    {
        ExtendedWebView extendedWebView;
        /// <summary>
        /// Set by the first close path so that the modal is popped at most once.
        /// </summary>
        bool HasClosed = false;
        readonly Action<string> _scannedQrCode;

        public static async Task<QrScannerPage> NewPageAsync(Action<string> scannedQrCode)
        {
            // Checked up front because the callback is later invoked without a null check.
            if (scannedQrCode == null) throw new ArgumentNullException(nameof(scannedQrCode));

            var html = await AppHelper.GetAppPackageFileAsStringAsync("React/app/qrscanner.html");
            return new QrScannerPage(html, scannedQrCode);
        }

        private QrScannerPage(string html, Action<string> scannedQrCode)
        {
            InitializeComponent();

            _scannedQrCode = scannedQrCode;
            BindingContext = this;
            SetWebView(html, scanner);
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

        void SetWebView(string html, StackLayout parent)
        {

            extendedWebView = new ExtendedWebView(true)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 640,
                HeightRequest = 4 * 100,
                DynamicSize = false
            };

            // The work is posted to the main thread, so the HasClosed check and the navigation
            // both happen there.
            extendedWebView.RegisterJavaScriptActionCallback("qrcode", (args) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (HasClosed) //Can be called multiple times
                        return;

                    HasClosed = true;

                    // The caller receives the scanned text before the page is popped.
                    _scannedQrCode.Invoke(args);
                    await Navigation.PopModalAsync();
                });
            });

            extendedWebView.RegisterJavaScriptActionCallback("qrcode-error", (args) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (HasClosed) //Can be called multiple times
                        return;

                    HasClosed = true;

                    await App.Current.MainPage.DisplayAlert("Fel vid skanning av QR-kod", args, "Ok");
                    await Navigation.PopModalAsync();
                });
            });

            // Relative asset paths in the HTML resolve against the React folder under the base URL
            // that IBaseUrl supplies.
            var source = new HtmlWebViewSource()
            {
                BaseUrl = Path.Combine(DependencyService.Get<IBaseUrl>().Get(), "React/"),
                Html = html
            };


            extendedWebView.Source = source;
            parent.Children.Add(extendedWebView);
        }

        async Task ClosePage()
        {
            if (HasClosed)
                return;

            HasClosed = true;
            extendedWebView.LeavePage();

            // The pop waits 300 ms on a background task and then returns to the main thread to
            // call PopModalAsync.
            await Task.Run(async () =>
            {
                await Task.Delay(300);

                await Device.InvokeOnMainThreadAsync(async () => await Navigation.PopModalAsync());
            });
        }
        async void Close_Tapped(object sender, EventArgs e)
        {
            await ClosePage();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true suppresses the default back navigation, so the page closes through
            // ClosePage and keeps the HasClosed guard and the delayed pop.
            Device.BeginInvokeOnMainThread(async () => await ClosePage());
            return true;
        }
    }
}
