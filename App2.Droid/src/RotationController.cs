/*
 * Lets shared code turn screen rotation on, by letting the sensor decide orientation, or off, by
 * locking the main activity to portrait.
 */
using Android.Content.PM;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.RotationController))]
namespace App2.Droid
{
    public class RotationController : IRotationController
	{
		// check here what options you want https://developer.android.com/reference/android/content/pm/ActivityInfo#SCREEN_ORIENTATION_PORTRAIT
		public void EnableRotation() => MainActivity.Instance.RequestedOrientation = ScreenOrientation.Sensor;
		public void DisableRotation() => MainActivity.Instance.RequestedOrientation = ScreenOrientation.Portrait;
	}
}
