/*
 * Xamarin.Essentials permission, registered with the dependency service, that requires only the
 * runtime permission to post notifications, so shared code can check and request it.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.NotificationPermission))]
namespace App2.Droid
{
    public class NotificationPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, INotificationPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
            => new List<(string androidPermission, bool isRuntime)>
            {
                (Android.Manifest.Permission.PostNotifications, true)
            }.ToArray();
    }
}
