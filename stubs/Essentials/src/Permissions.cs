// Stand-in for Xamarin.Essentials' Permissions on Android: each permission is the set of Android
// permissions it needs. Its status is what the phone has granted (StandIn.Phone.GrantedPermissions); a
// request asks the phone through the activity, as Android does (see Platform).
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials also has a Restricted status, which this enum lacks, so no check here can
    /// return it.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public abstract class BasePlatformPermission : BasePermission
        {
            /// <summary>The Android permissions this one needs; a runtime one must be granted by the user.</summary>
            public abstract (string androidPermission, bool isRuntime)[] RequiredPermissions { get; }

            /// <summary>
            /// Unlike Xamarin.Essentials on Android, which throws a PermissionException when a
            /// needed permission is not declared in the app's AndroidManifest.xml, this stub checks
            /// only what the phone has granted, so an undeclared permission still reads as granted
            /// or denied.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(Missing().Length == 0 ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                var missing = Missing();
                if (missing.Length == 0)
                {
                    return Task.FromResult(PermissionStatus.Granted);
                }
                return Platform.RequestPermissionsAsync(missing);
            }

            private string[] Missing()
            {
                return RequiredPermissions
                    .Where(p => p.isRuntime && !global::StandIn.Phone.GrantedPermissions.Contains(p.androidPermission))
                    .Select(p => p.androidPermission)
                    .ToArray();
            }
        }

        public class Camera : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.CAMERA", true) };
        }

        public class Microphone : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.RECORD_AUDIO", true) };
        }

        public class Phone : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.READ_PHONE_STATE", true) };
        }

        public class Photos : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.READ_EXTERNAL_STORAGE", true) };
        }

        public class StorageRead : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.READ_EXTERNAL_STORAGE", true) };
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new[] { ("android.permission.ACCESS_COARSE_LOCATION", true), ("android.permission.ACCESS_FINE_LOCATION", true) };
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
