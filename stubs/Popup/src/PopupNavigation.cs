// Stand-in for Rg.Plugins.Popup's PopupNavigation: pushes a popup page onto the app's modal stack and
// pops the top one, raising the page's Appearing and Disappearing as the phone shows and hides it.
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopupNavigation();

        private sealed class ModalPopupNavigation : IPopupNavigation
        {
            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(page, animate);
                page.SendAppearing();
            }

            public async Task PopAsync(bool animate = true)
            {
                if (Popup.TopPopup() is PopupPage page)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync(animate);
                    page.SendDisappearing();
                }
            }
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Android start call; the popups live on Forms' own modal stack, so nothing is attached.</summary>
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle)
        {
        }

        /// <summary>A back press: true when a popup is shown (the caller then closes it); otherwise the
        /// back press goes on to the handler and false is returned.</summary>
        public static bool SendBackPressed(System.Action backPressedHandler = null)
        {
            if (TopPopup() != null)
            {
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }

        internal static PopupPage TopPopup()
        {
            return Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() as PopupPage;
        }
    }
}
