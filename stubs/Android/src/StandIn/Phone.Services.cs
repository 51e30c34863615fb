// Stand-in: the phone's answers to the library stand-ins (stubs/Essentials, Media, FirebasePushNotification):
// the permissions the user gives, the position, the photo the camera or gallery hands over, what was
// shared, the OS release, and the push service's token and pushes. A host or a test sets them as a user
// would; the defaults are those of a phone used as it comes.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIn
{
    public static partial class Phone
    {
        /// <summary>Android permissions the user has granted the app (none before the app asks).</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>Android permissions the user turns down when the app asks; any other is allowed.</summary>
        public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();

        /// <summary>Shows the permission dialog; the user answers as DeniedPermissions says, and a grant is kept.</summary>
        public static bool AskPermission(string permission)
        {
            if (DeniedPermissions.Contains(permission))
            {
                return false;
            }
            GrantedPermissions.Add(permission);
            return true;
        }

        /// <summary>Whether location is turned on in the phone's settings.</summary>
        public static bool LocationOn { get; set; } = true;

        /// <summary>Where the phone is; null while it has no fix.</summary>
        public static (double Latitude, double Longitude)? Position { get; set; }

        public static bool HasCamera { get; set; } = true;

        /// <summary>The picture file the camera hands over when the user takes a photo; null: the user backs out.</summary>
        public static string CameraPhoto { get; set; }

        /// <summary>The picture file the user picks in the gallery; null: the user backs out.</summary>
        public static string GalleryPhoto { get; set; }

        /// <summary>Every file handed to the share sheet, with the sheet's title, in order.</summary>
        public static List<(string Title, string File)> Shared { get; } = new List<(string Title, string File)>();

        private static string assetsDirectory;

        /// <summary>The app package's own files (its Android assets); by default "assets" in DataDirectory.</summary>
        public static string AssetsDirectory
        {
            get => assetsDirectory ?? Path.Combine(DataDirectory, "assets");
            set => assetsDirectory = value;
        }

        /// <summary>The Android release the phone runs, for its API level.</summary>
        public static string OsVersion
        {
            get
            {
                var releases = new Dictionary<int, string>
                {
                    [26] = "8.0", [27] = "8.1", [28] = "9", [29] = "10", [30] = "11", [31] = "12", [32] = "12",
                };
                return releases.TryGetValue(SdkInt, out var release) ? release : (SdkInt - 20).ToString();
            }
        }

        /// <summary>The token the push service gave this phone.</summary>
        public static string PushToken { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>Raised for each push the push service delivers to the phone.</summary>
        public static event Action<IDictionary<string, object>> PushDelivered;

        /// <summary>The push service delivers a push with this data to the phone.</summary>
        public static void DeliverPush(IDictionary<string, object> data)
        {
            PushDelivered?.Invoke(data);
        }
    }
}
