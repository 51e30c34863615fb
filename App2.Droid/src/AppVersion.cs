/*
 * Reads the installed package's version name and build number for shared code through the
 * Xamarin.Forms dependency service, each call querying the package manager for this app's own
 * package info.
 */
using Android.App;
using Android.Content;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.AppVersion))]
namespace App2.Droid
{
    public class AppVersion : IAppVersion
    {
        public string GetVersion()
        {
            var context = Application.Context;

            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public string GetBuild()
        {
            string versionNumber;
            var context = Application.Context;

            var pInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            int SdkInt = (int)Android.OS.Build.VERSION.SdkInt;

            // API 28 and above expose the build as a 64-bit LongVersionCode; older levels only
            // have the int VersionCode.
            if (SdkInt >= 28)
            {
                versionNumber = pInfo.LongVersionCode.ToString();
            }
            else
            {
                versionNumber = pInfo.VersionCode.ToString();
            }

            return versionNumber;

        }
    }
}
