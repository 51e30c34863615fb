// Stand-in: the phone itself. Holds what a real device would answer (permissions, position, the photo
// the camera or gallery hands over, the apps that open a link) so that the host (stubs/AndroidHost) or
// a test can set it; nothing in the app decides these answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace StandIn
{
    public static partial class Phone
    {
        /// <summary>The phone's storage for this run (app data, cache, package files).</summary>
        public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "app2-phone");

        /// <summary>Every link or intent the app asked the phone to open, in order.</summary>
        public static List<string> Opened { get; } = new List<string>();

        /// <summary>Apps installed on the phone: each gets the links it handles (e-ID apps, maps, browser).</summary>
        public static List<Func<string, bool>> Apps { get; } = new List<Func<string, bool>>();

        /// <summary>Link schemes the phone's own apps take when no installed app does: browser, dialer, mail.</summary>
        public static List<string> BuiltInSchemes { get; } = new List<string> { "http", "https", "tel", "mailto" };

        /// <summary>Opens a link as the phone would: records it and hands it to the first app that takes it.
        /// Returns false when no app on the phone handles it.</summary>
        public static bool Open(string uri)
        {
            Opened.Add(uri);
            foreach (var app in Apps)
            {
                if (app(uri))
                {
                    return true;
                }
            }
            return BuiltInSchemes.Contains(Scheme(uri));
        }

        private static string Scheme(string uri)
        {
            int colon = uri.IndexOf(':');
            return colon > 0 ? uri.Substring(0, colon).ToLowerInvariant() : null;
        }

        // The app as installed: its package, version, signing certificate and user id.
        public static string PackageName { get; set; } = "app2.droid";
        public static string VersionName { get; set; } = "1.0";
        public static long VersionCode { get; set; } = 1;
        public static int AppUid { get; set; } = 10123;

        /// <summary>The app's signing certificate as Android reports it (Signature.toCharsString: hex of the DER).</summary>
        public static string SigningCertificate { get; set; } = "308201dd30820146020101300d06092a864886f70d010105050030373116301406035504030c0d416e64726f69642044656275673110300e060355040a0c07416e64726f6964310b3009060355040613025553";

        /// <summary>Other packages installed on the phone (e-ID apps...): what PackageManager finds.</summary>
        public static HashSet<string> Packages { get; } = new HashSet<string>();

        // The device: OS level, screen, radio.
        public static int SdkInt { get; set; } = 34;
        public static int WidthPixels { get; set; } = 1080;
        public static int HeightPixels { get; set; } = 2340;
        public static float Density { get; set; } = 2.75f;
        public static int StatusBarHeightPixels { get; set; } = 66;
        public static bool HasTelephony { get; set; } = true;
        public static bool NotificationsEnabled { get; set; } = true;

        /// <summary>Whether the on-screen keyboard is up (an entry or editor has the focus).</summary>
        public static bool KeyboardShown { get; set; }

        public static int KeyboardSizePixels { get; set; } = 880;

        /// <summary>The height the keyboard takes from the screen, 0 while it is down.</summary>
        public static int KeyboardHeightPixels => KeyboardShown ? KeyboardSizePixels : 0;

        /// <summary>Every intent the app started, in order.</summary>
        public static List<Intent> Intents { get; } = new List<Intent>();

        /// <summary>Every toast the app showed, in order.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>Starts an activity for the intent: a link goes through Open; an intent no app takes throws
        /// ActivityNotFoundException as Android does.</summary>
        public static void StartActivity(Intent intent)
        {
            Intents.Add(intent);
            if (intent.Package != null && intent.Package != PackageName && !Packages.Contains(intent.Package))
            {
                throw new ActivityNotFoundException(intent.ToString());
            }
            if (intent.DataString != null && !Open(intent.DataString))
            {
                throw new ActivityNotFoundException(intent.ToString());
            }
        }

        /// <summary>The packages whose activities take the intent (the built-in apps by link scheme, or the named package).</summary>
        public static IEnumerable<string> Resolve(Intent intent)
        {
            if (intent.Package != null)
            {
                return Packages.Contains(intent.Package) ? new[] { intent.Package } : new string[0];
            }
            string scheme = intent.DataString == null ? null : Scheme(intent.DataString);
            return scheme != null && BuiltInSchemes.Contains(scheme) && (scheme != "tel" || HasTelephony) ? new[] { "android." + scheme } : new string[0];
        }
    }
}
