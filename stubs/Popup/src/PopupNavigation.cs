// Stand-in for Rg.Plugins.Popup's PopupNavigation: shows a popup page over the app's pages (the screen's
// popups; the page under it stays shown) and hides the top one, raising the popup's Appearing and
// Disappearing as the phone shows and hides it.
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
        public static IPopupNavigation Instance { get; } = new ScreenPopupNavigation();

        private sealed class ScreenPopupNavigation : IPopupNavigation
        {
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current;
                StandIn.Screen.Popups.Add(page);
                StandIn.MainLoop.Post(StandIn.Screen.Sync);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (Popup.TopPopup() is PopupPage page)
                {
                    StandIn.Screen.Popups.Remove(page);
                    StandIn.MainLoop.Post(StandIn.Screen.Sync);
                    page.SendDisappearing();
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>Android start call; the popups are shown by the stand-in screen, so nothing is attached.</summary>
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
            return StandIn.Screen.Popups.LastOrDefault() as PopupPage;
        }
    }
}
