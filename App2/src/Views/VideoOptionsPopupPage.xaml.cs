using System;
using App2.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// The video meeting's options: raise or lower the hand, or choose a layout. The choice is
    /// left in the view model and the popup closes; the meeting page reads it afterwards.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoOptionsPopupPage : PopupPage
    {
        VideoOptionsPopupViewModel _pm;

        public VideoOptionsPopupPage(VideoOptionsPopupViewModel videoOptionsPopupViewModel)
        {
            _pm = videoOptionsPopupViewModel;
            BindingContext = _pm;
            InitializeComponent();
        }

        async void RaisedHand_Clicked(object sender, EventArgs e)
        {
            _pm.ToggleRaisedHand = true;
            await PopupNavigation.Instance.PopAsync();
        }

        async void ViewLayout_Clicked(object sender, EventArgs e)
        {
            _pm.SelectedViewLayout = sender == focusButton ? ViewLayout.Focus : sender == doubleButton ? ViewLayout.Double : ViewLayout.Gallery;
            await PopupNavigation.Instance.PopAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
