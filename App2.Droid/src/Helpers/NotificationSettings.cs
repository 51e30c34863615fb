/*
 * Reads whether the user allows this app's notifications and opens the matching system settings
 * screen. Which settings intent it builds depends on the Android API level. Both calls go through
 * the main activity instance.
 */
using AndroidX.Core.App;
using App2.Droid;
using App2.Interface;
using Xamarin.Forms;
using Android.Content;
using Android.Provider;
using Android.Net;
using Android.Runtime;
using Android.Views;

using SearchView = Android.Widget.SearchView;
using Exception = System.Exception;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.Helpers.NotificationSettings))]
namespace App2.Droid.Helpers
{
    public class NotificationSettings : INotificationSettings
    {
        public bool GetApplicationNotificationsAreOn()
        {
            // NotificationManagerCompat gives the app-wide switch on every supported API level.
            var isNotification = NotificationManagerCompat.From(MainActivity.Instance).AreNotificationsEnabled();

            return isNotification;
        }

        public void OpenAppNotificationSettings()
        {
            MainActivity context = MainActivity.Instance;

            Intent settingsIntent = new Intent();
            // API 26 and above take the package through the standard app-package extra of the app
            // notification settings screen.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                settingsIntent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                settingsIntent.PutExtra("android.provider.extra.APP_PACKAGE", context.PackageName);
            }
            else if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                settingsIntent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                settingsIntent.PutExtra("app_package", context.PackageName);
                settingsIntent.PutExtra("app_uid", context.ApplicationInfo.Uid);
            }
            else
            {
                // Before API 21 there is no app notification screen, so the app's details page is
                // opened via a package URI instead.
                settingsIntent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
                settingsIntent.AddCategory("android.intent.category.DEFAULT");
                settingsIntent.SetData(Uri.Parse("package:" + context.PackageName));
            }

            context.StartActivity(settingsIntent);
        }

        public void SetBadgeNumber(int badgeNumber)
        {
        }
    }
}
