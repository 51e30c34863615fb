/*
 * Pushes a page onto the modal or the normal navigation stack unless a page of the same runtime
 * type is already on top. Only the top page is compared, so a page of the same type deeper in the
 * stack does not block the push.
 */
using System.Linq;

namespace App2
{
    public static class NavigationExtensions
    {
        public static async System.Threading.Tasks.Task PushModalAsyncSingle(this Xamarin.Forms.INavigation nav, Xamarin.Forms.Page page, bool animated = true)
        {
            if (nav.ModalStack.Count == 0 || nav.ModalStack.Last().GetType() != page.GetType())
            {
                await nav.PushModalAsync(page, animated);
            }
        }

        public static async System.Threading.Tasks.Task PushAsyncSingle(this Xamarin.Forms.INavigation nav, Xamarin.Forms.Page page, bool animated = true)
        {
            if (nav.NavigationStack.Count == 0 || nav.NavigationStack.Last().GetType() !=  page.GetType())
            {
                await nav.PushAsync(page, animated);
            }
        }
    }
}
