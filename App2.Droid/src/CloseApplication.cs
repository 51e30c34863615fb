/*
 * Ends the app at once by killing its own Android process.
 */
using Android.OS;

namespace App2.Droid
{
    public class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            Process.KillProcess(Process.MyPid());
        }
    }
}
