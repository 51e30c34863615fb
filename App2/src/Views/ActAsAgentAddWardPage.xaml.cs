/*
 * Takes a personal number typed by the user, strips dashes and spaces, validates it and posts it
 * to the "AddWardRelation" service. The shared view model holds the busy flag, which blocks both
 * back navigation and repeated submits. It also receives the updated relation list and, if the
 * user agrees, the number to switch to. Failures are shown as alerts, and invalid input tints the
 * entry with the warning colour until the text is edited.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using App2.ViewModels;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActAsAgentAddWardPage : ContentPage
    
    {
        ActAsAgentAddWardViewModel _pm;

        public ActAsAgentAddWardPage(ActAsAgentAddWardViewModel pm)
        {
            _pm = pm;
            BindingContext = _pm;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            pnrEntry.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page cannot be left while a request
            // is running.
            if (_pm.InProgress)
                return true;

            return base.OnBackButtonPressed();
        }

        private async void DoneButton_Clicked(object sender, EventArgs e)
        {
            var pnr = pnrEntry.Text;

            if (string.IsNullOrWhiteSpace(pnr))
            {
                await DisplayError("Personnummer saknas");
                return;
            }

            // Separators are removed before validation, so "12 34-56" is checked and sent as
            // "123456".
            pnr = pnr.Replace("-", "");
            pnr = pnr.Replace(" ", "");

            if (!ValidationHelper.IsPatientIdOK(pnr, out var message))
            {
                await DisplayError(message);
                return;
            }

            pnrEntry.Unfocus();
            pnrEntry.BackgroundColor = Color.White;

            await AddWard(pnr);
        }

        private async Task AddWard(string wardPnr)
        {
            // A second tap while a request is pending is ignored, so no duplicate relation request
            // is sent.
            if (_pm.InProgress)
                return;

            _pm.InProgress = true;

            var body = new AddWardRelationRequest
            {
                PersonalNumber = wardPnr,
            };

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var response = await ServiceClient.Post<AddWardRelationResponse, AddWardRelationRequest>("AddWardRelation", body);
            sw.Stop();

            var loggedOut = await ServiceClient.IsLoggedOut(response);
            if (loggedOut)
                return;

            if (!ServiceClient.IsOk(response))
            {
                // A "LogicalError" shows the server's result text under a fixed title; any other
                // failure goes to the general error handler.
                if (response.Result.ResultCode == "LogicalError")
                {
                    _pm.InProgress = false;
                    await App.Current.MainPage.DisplayAlert("Kunde inte lägga till barnet", response.Result.ResultText, "OK");
                    return;
                }
                else
                {
                    _pm.InProgress = false;
                    await ServiceClient.HandleGeneralError(response.Result, null);
                }

                return;
            }

            if (App.Current.ResidentProfileLoggedIn != null)
                App.Current.ResidentProfileLoggedIn.ResidentProfileRelationList = response.ResidentProfileRelationList;

            _pm.UpdatedRelationList = response.ResidentProfileRelationList;
            _pm.RelationsHasChanged = true;

            // Keeps the busy state visible for at least one second: a 300 ms request waits 700 ms
            // more, and one over 1000 ms waits 0.
            var rest = Math.Max(0, 1000 - (int)sw.ElapsedMilliseconds);
            await Task.Delay(rest);
            _pm.InProgress = false;

            // The answer only decides whether the number to switch to is recorded; the page pops
            // either way.
            var switchAnswer = await App.Current.MainPage.DisplayAlert("Vill du agera ombud för barnet nu?", "", "Ja, agera ombud nu", "Nej, vänta");
            if (switchAnswer)
                _pm.SwitchToPnr = wardPnr;

            await Navigation.PopAsync(true);
        }

        async Task DisplayError(string msg)
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(null, msg, "OK");
            pnrEntry.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["WarningColor"];
            pnrEntry.Focus();
        }

        void PnrEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit clears the warning tint set by DisplayError.
            pnrEntry.BackgroundColor = Color.White;
        }
    }
}
