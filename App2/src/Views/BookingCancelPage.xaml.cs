/*
 * Lets the user cancel a booking with an optional reason of up to 140 characters. The constructor
 * wires the reason editor's counter and binds a view model built from the booking. The cancel
 * handler posts a CancelBooking request, reloads the issue list, shows a done state and then
 * navigates away. The view model's IsBusy flag is shared by the cancel handler and back
 * navigation, so neither can run while a cancellation is in progress.
 */
using App2.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingCancelPage : ContentPage
    {
        BookingCancelViewModel _viewModel;

        public BookingCancelPage(_WELVOTRO.MobileCommon.IssueItemBooking issueItemBooking)
        {
            InitializeComponent();

            reasonEditor.TextChanged += Reason_TextChanged;
            // Calling the handler once with empty texts sets the counter to (0/140) and shows the
            // placeholder before the user types anything.
            Reason_TextChanged(reasonEditor, new TextChangedEventArgs("", ""));

            _viewModel = new BookingCancelViewModel(issueItemBooking);
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Does nothing while IsBusy is set, so the page cannot be left in the middle of a request.
        /// </summary>
        async Task NavigateBack()
        {
            if (_viewModel.IsBusy)
            {
                return;
            }

            await Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            NavigateBack();
            // Returning true marks the back press as handled, so the default pop is skipped and
            // NavigateBack decides.
            return true;
        }

        async void CancelBookingClicked(object sender, System.EventArgs e)
        {
            if (_viewModel.IsBusy)
            {
                return;
            }
            // Set before the first await, so a second tap during the request returns at the guard
            // above.
            _viewModel.IsBusy = true;

            // An empty or whitespace-only reason becomes null, so no blank reason is sent.
            string cancelReason = reasonEditor.Text?.Trim();
            if (string.IsNullOrWhiteSpace(cancelReason))
            {
                cancelReason = null;
            }

            Progress progress = new Progress() { IsVisible = true, StatusText = "Avbokar...", CancelMessage = "Vill du avbryta avbokningen?" };
            fullpage.Children.Add(progress);

            _WELVOTRO.MobileCommon.CancelBookingRequest req = _viewModel.MakeCancelBookingRequest(cancelReason);
            var respCancel = await ServiceClient.Post<_WELVOTRO.MobileCommon.CancelBookingResponse, _WELVOTRO.MobileCommon.CancelBookingRequest>("CancelBooking", req);
            if (await ServiceClient.IsLoggedOut(respCancel))
            {
                return;
            }

            if (!ServiceClient.IsOk(respCancel))
            {
                fullpage.Children.Remove(progress);

                // If the result is not handled as an illegal-characters error for the reason, a
                // general error dialog is shown instead.
                if (!ServiceClient.HandleIllegalCharsError(respCancel?.Result?.ResultText, cancelReason))
                {
                    // Visa generellt felmeddelande
                    await ServiceClient.HandleGeneralError(respCancel?.Result);
                }

                _viewModel.IsBusy = false;
                return;
            }

            (_WELVOTRO.MobileCommon.Response resp, System.Collections.Generic.List<_WELVOTRO.MobileCommon.Issue> issueList) = await App.Current.IssueManager.GetIssueListResponse(false);
            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }

            if (!ServiceClient.IsOk(resp))
            {
                fullpage.Children.Remove(progress);
                // When the issue-list response is null, no error dialog is shown, but IsBusy is
                // still cleared so the button and back navigation work again.
                if (resp != null)
                {
                    await ServiceClient.HandleGeneralError(resp?.Result);
                }
                _viewModel.IsBusy = false;
                return;
            }

            progress.SetDone("Avbokad");

            // Keeps the done state visible for 2000 ms before navigating.
            await Task.Delay(2000);
            int navIndex = AppHelper.NavigationStackIssuePageIndex(this);
            // Index 0 redraws the page at the stack root and pops back to it; any other index pops
            // the modal page instead.
            if (navIndex == 0)
            {
                (Navigation.NavigationStack[navIndex] as IRedrawablePage).Redraw();
                await Navigation.PopToRootAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        void Reason_TextChanged(object sender, TextChangedEventArgs e)
        {
            int charNum = 0;
            // A null new text counts as 0 characters.
            if(e.NewTextValue != null)
            {
                charNum = e.NewTextValue.Length;
            }
            int maxNum = 140;

            countlabel.Text = string.Format("({0}/{1})", charNum, maxNum);
            // For example, pasting text that brings the count to 150 restores the previous text.
            // That assignment raises TextChanged again, which recomputes the label.
            if (charNum > maxNum)
            {
                reasonEditor.Text = e.OldTextValue;
            }

            // Bold marks exactly reaching the 140-character limit.
            if (charNum == maxNum)
            {
                countlabel.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                countlabel.FontAttributes = FontAttributes.None;
            }

            placeholder.IsVisible = charNum == 0;
        }
    }
}
