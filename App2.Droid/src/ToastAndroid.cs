/*
 * Shows Android toasts from the application context with long or short duration; the push variant
 * toasts the payload's body entry, ignoring a null payload or one without that key.
 */
using System.Collections.Generic;
using Android.Widget;
using AndroidApp = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.ToastAndroid))]
namespace App2.Droid
{
    public class ToastAndroid : Interface.IToast
    {
		public void LongAlertFromPushData(IDictionary<string, object> pushEventData)
		{
			if (!object.ReferenceEquals(pushEventData, null) && pushEventData.TryGetValue("body", out object body))
			{
				LongAlert(body as string);
			}
		}
		public void LongAlert(string message)
        {
            Toast.MakeText(AndroidApp.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
			Toast.MakeText(AndroidApp.Context, message, ToastLength.Short).Show();
        }
    }
}
