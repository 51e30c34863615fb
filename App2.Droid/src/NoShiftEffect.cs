/*
 * Effect for the tab container that takes the second child of its first child as a bottom
 * navigation bar and sets its label visibility mode to 1, doing nothing if the layout does not
 * match. The assembly's effect group name is also set here.
 */
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("App2")]
[assembly: ExportEffect(typeof(App2.Droid.NoShiftEffect), "NoShiftEffect")]
namespace App2.Droid
{
    public class NoShiftEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ViewGroup container = Container.GetChildAt(0) as ViewGroup;
            if (container == null) return;

            BottomNavigationView bottomNavigationView = container.GetChildAt(1) as BottomNavigationView;

            if (bottomNavigationView == null) return;

            bottomNavigationView.LabelVisibilityMode = 1;
        }

        protected override void OnDetached()
        {
        }
    }
}
