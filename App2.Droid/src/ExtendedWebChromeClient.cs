/*
 * Answers a web page's request for camera or microphone access by checking each requested resource
 * against the matching Android runtime permission through Xamarin.Essentials, asking the user when
 * it is not yet granted, and then granting the page only the resources whose permission ended up
 * granted. The work is posted to the activity's UI thread, and the page's request is settled with
 * one Grant or Deny call at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Webkit;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace App2.Droid
{
    public class ExtendedWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// Used only to run the permission flow on the activity's UI thread.
        /// </summary>
        private Activity _activity;
        public ExtendedWebChromeClient(Activity activity)
        {
            _activity = activity;
        }

        public override void OnPermissionRequest(PermissionRequest request)
        {
            _activity.RunOnUiThread(async () =>
            {
                // Only video and audio capture are considered; any other resource the page asks
                // for is left out and so never granted.
                var requestedResources = request.GetResources()?.Where(x => x == PermissionRequest.ResourceVideoCapture
                                                                        || x == PermissionRequest.ResourceAudioCapture)
                                                          .ToList();

                var grantedList = new List<string>();
                foreach (var requestedResource in requestedResources)
                {
                    if (requestedResource == PermissionRequest.ResourceVideoCapture)
                    {
                        var permissionStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Camera>();

                        if (permissionStatus != Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            permissionStatus = await AppHelper.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Camera>();
                        }

                        if (permissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            grantedList.Add(requestedResource);
                        }
                    }

                    else if (requestedResource == PermissionRequest.ResourceAudioCapture)
                    {
                        var permissionStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Microphone>();

                        if (permissionStatus != Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            permissionStatus = await AppHelper.RequestAsync_Fixed<Xamarin.Essentials.Permissions.Microphone>();
                        }

                        if (permissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            grantedList.Add(requestedResource);
                        }
                    }
                }

                // E.g. asked for both with only the camera allowed, just video capture is granted;
                // with nothing allowed the request is denied.
                if (grantedList.Count > 0)
                {
                    request.Grant(grantedList.ToArray());
                }
                else
                {
                    request.Deny();
                }
            });
        }
    }
}
