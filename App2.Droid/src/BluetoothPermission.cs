/*
 * Declares a Xamarin.Essentials permission, registered with the dependency service, whose single
 * requirement is the runtime Bluetooth connect permission, so shared code can check and request it
 * like the built-in ones.
 */
using System.Collections.Generic;
using Android;
using Android.Bluetooth;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.BluetoothPermission))]
namespace App2.Droid
{
    public class BluetoothPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, IBluetoothPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
          => new List<(string androidPermission, bool isRuntime)>
          {
            (global::Android.Manifest.Permission.BluetoothConnect, true)
          }.ToArray();
    }
}
