using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.CloseApplication))]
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
