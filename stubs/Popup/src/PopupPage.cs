// Stand-in for Rg.Plugins.Popup's PopupPage: a Forms page shown above the app as a popup.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
