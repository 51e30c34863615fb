// Stand-in for Android.OS: the saved-state bundle (none is saved here), the OS version the phone reports (StandIn.Phone.SdkInt)
// and the app's process.
using System;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandIn.Phone.SdkInt;
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        /// <summary>Killing the app's own process ends the run as it ends the app on the phone.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                Environment.Exit(0);
            }
        }
    }
}
