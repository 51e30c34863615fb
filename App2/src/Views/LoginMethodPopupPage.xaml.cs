/*
 * Lets the user pick a login method in a popup that shares its view model with the caller. A tap
 * writes the tapped item's LoginMethod to SelectedLoginMethod and pops the popup, while Cancel
 * pops without changing it.
 */
using System;
using App2.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// Lists the login methods; a tap keeps the method in the view model and closes the popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMethodPopupPage : PopupPage
    {
        LoginMethodPopupViewModel _pm;

        public LoginMethodPopupPage(LoginMethodPopupViewModel loginMethodPopupViewModel)
        {
            _pm = loginMethodPopupViewModel;
            BindingContext = _pm;
            InitializeComponent();
        }

        async void LoginMethod_Tapped(object sender, EventArgs e)
        {
            // The tapped view's BindingContext must be a LoginMethod, or the cast throws before
            // the popup closes.
            _pm.SelectedLoginMethod = (LoginMethod)((BindableObject)sender).BindingContext;
            await PopupNavigation.Instance.PopAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
