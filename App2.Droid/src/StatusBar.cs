/*
 * Reports the status bar height in pixels from the system dimension resource; the static Activity
 * must be set before GetHeight, and -1 means the resource was not found.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using AndroidX.AppCompat.App;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.StatusBar))]
namespace App2.Droid
{
	class StatusBar : IStatusBar
	{
		public static Activity Activity
		{
			get;
			set;
		}

		public int GetHeight()
		{
			int result = -1;

			int resourceId = Activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
			if (resourceId > 0)
			{
				result = Activity.Resources.GetDimensionPixelSize(resourceId);
			}
			return result;
		}
	}
}
