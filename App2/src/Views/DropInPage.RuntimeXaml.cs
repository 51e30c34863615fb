/*
 * Loads the page's XAML onto this instance at runtime, then fills the titleViewGrid, actionBoxView
 * and actionLabel fields by looking each name up in the page's name scope.
 */
using App2.ViewModels;
using Xamarin.Forms;

namespace App2.Views
{
    public partial class DropInPage : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // This must run before the lookups below, since the named elements exist only once the
            // XAML is loaded.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DropInPage));
            titleViewGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<App2.Views.NavigationBar.TitleViewGrid>(this, "titleViewGrid");
            actionBoxView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "actionBoxView");
            actionLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "actionLabel");
        }
    }
}
