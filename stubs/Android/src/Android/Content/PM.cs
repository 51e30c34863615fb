// Stand-in for Android.Content.PM: the package manager (which apps the phone has, this app's version),
// permission results and the manifest enums the [Activity] attribute takes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
        Sensor = 4,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Signatures = 0x40,
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Uid { get; set; }

        public string PackageName { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }

        public int VersionCode { get; set; }

        public long LongVersionCode { get; set; }

        public IList<Signature> Signatures { get; set; }
    }

    public class Signature : Java.Lang.Object
    {
        private readonly string chars;

        public Signature(string chars)
        {
            this.chars = chars;
        }

        public string ToCharsString()
        {
            return chars;
        }
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    public class NameNotFoundException : Exception
    {
        public NameNotFoundException(string name) : base(name)
        {
        }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The package's info when it is installed on the phone (StandIn.Phone.Packages), else NameNotFoundException.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The flags argument is ignored: this app's own entry always carries its signature,
            // whereas Android fills Signatures only when PackageInfoFlags.Signatures is passed.
            if (packageName == StandIn.Phone.PackageName)
            {
                return new PackageInfo { VersionName = StandIn.Phone.VersionName, VersionCode = (int)StandIn.Phone.VersionCode, LongVersionCode = StandIn.Phone.VersionCode, Signatures = new[] { new Signature(StandIn.Phone.SigningCertificate) } };
            }
            if (StandIn.Phone.Packages.Contains(packageName))
            {
                // Every other installed package reports version 1.0 and code 1 and no signatures,
                // rather than its own values as on Android.
                return new PackageInfo { VersionName = "1.0", VersionCode = 1, LongVersionCode = 1 };
            }
            throw new NameNotFoundException(packageName);
        }

        /// <summary>The installed apps that take this intent.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            return StandIn.Phone.Resolve(intent).Select(p => new ResolveInfo()).ToList();
        }

        /// <summary>Services: the phone runs none for the app's intents.</summary>
        public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags)
        {
            return new List<ResolveInfo>();
        }
    }
}
