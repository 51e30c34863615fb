/*
 * Reports the device's Android API level as an int to shared code.
 */
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.OsVersion))]
namespace App2.Droid
{
    public class OsVersion : IOsVersion
    {
        public int GetApiLevel()
        {
            return (int)Build.VERSION.SdkInt;
        }
    }
}
