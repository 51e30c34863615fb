using System.Collections.Generic;
using Xamarin.Essentials;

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
