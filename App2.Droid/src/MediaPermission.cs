/*
 * Xamarin.Essentials permission, registered with the dependency service, that requires only the
 * runtime permission to read media images, so shared code can check and request it like the
 * built-in ones.
 */
using System.Collections.Generic;
using Android.OS;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.MediaPermission))]
namespace App2.Droid
{
    public class MediaPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, IMediaPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
           => new List<(string androidPermission, bool isRuntime)>
           {
                (Android.Manifest.Permission.ReadMediaImages, true)
            }.ToArray();
    }
}
