using Android.OS;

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
