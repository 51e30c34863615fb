/*
 * Hosts a modal page bound to a SelectContractViewModel built from this page's Navigation. It
 * passes its appear and disappear events on to titleViewGrid, and closes itself when the close
 * control is tapped.
 */
using App2.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectContractPage : ContentPage
    {
        SelectContractViewModel viewModel;
        public SelectContractPage()
        {
            InitializeComponent();
            viewModel = new SelectContractViewModel(Navigation);
            this.BindingContext = viewModel;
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

        async void Close_Tapped(object sender, EventArgs e)
        {
            // IsBusy is set before the await, so extra taps during the pop animation return here
            // instead of popping a second modal. It is not reset afterwards because the page is
            // leaving.
            if (viewModel.IsBusy)
                return;

            viewModel.IsBusy = true;

            await Navigation.PopModalAsync();
        }
    }
}
