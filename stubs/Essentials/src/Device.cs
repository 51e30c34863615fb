// Stand-in for Xamarin.Essentials' DeviceInfo and DeviceDisplay: the phone's OS version
// (StandIn.Phone.OsVersion) and the keep-screen-on flag of the app's window.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static Version Version
        {
            get
            {
                var release = global::StandIn.Phone.OsVersion;
                return Version.Parse(release.Contains(".") ? release : release + ".0");
            }
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
