// Stand-in for Xamarin.Forms.Maps.Android's FormsMaps: the start call 003 makes. The map view needs no
// platform set-up here (no map tiles are drawn).
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
