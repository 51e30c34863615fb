// Stand-in for Xamarin.Essentials' Platform on Android: keeps the activity the app started with, asks
// the phone for permissions on its behalf, and completes each request when the activity passes the
// results on (OnRequestPermissionsResult), as on the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> Pending =
            new Dictionary<int, TaskCompletionSource<PermissionStatus>>();

        private static Activity activity;
        private static int lastRequestCode;

        public static void Init(Activity activity, Bundle bundle)
        {
            Platform.activity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> request;
            lock (Pending)
            {
                if (!Pending.TryGetValue(requestCode, out request))
                {
                    return;
                }
                Pending.Remove(requestCode);
            }
            request.TrySetResult(grantResults.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        // The phone shows its permission dialog; the user's answers come back through the activity.
        internal static Task<PermissionStatus> RequestPermissionsAsync(string[] permissions)
        {
            if (activity == null)
            {
                throw new InvalidOperationException("Xamarin.Essentials.Platform.Init has not been called.");
            }
            var request = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            int requestCode;
            lock (Pending)
            {
                requestCode = ++lastRequestCode;
                Pending[requestCode] = request;
            }
            var results = permissions
                .Select(p => global::StandIn.Phone.AskPermission(p) ? Permission.Granted : Permission.Denied)
                .ToArray();
            var shownBy = activity;
            shownBy.RunOnUiThread(() => shownBy.OnRequestPermissionsResult(requestCode, permissions, results));
            return request.Task;
        }
    }
}
