/*
 * Opens the dial screen prefilled with a number by starting a dial intent from a view's context,
 * once something is found that can handle it; the single-argument overload uses the main
 * activity's decor view. Nothing is dialled automatically, since the dial action only shows the
 * number.
 */
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Telephony;
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.PhoneDialer))]
namespace App2.Droid
{
    public class PhoneDialer : IDialer
    {
        /// <summary>IDialer: opens the phone's dialer with the number, from the app's activity.</summary>
        public void Dial(string number)
        {
            Dial(number, MainActivity.Instance.Window.DecorView);
        }

        public bool Dial(string number, Android.Views.View fromView)
        {
            var context = fromView.Context;

            if (context is null)
                return false;

            var intent = new Intent(Intent.ActionDial);
            intent.SetData(Uri.Parse("tel:" + number));

            if (IsIntentAvailable(context, intent))
            {
                context.StartActivity(intent);
                return true;
            }

            return false;
        }

        public static bool IsIntentAvailable(
            Context context, Intent intent)
        {
            PackageManager packageManager = context.PackageManager;

            // Services and activities that resolve the intent are merged; any match means
            // available.
            var supportsIntent =
                    from resolveInfo in packageManager.QueryIntentServices(intent, 0).Union(
                                            packageManager.QueryIntentActivities(intent, 0))
                    select resolveInfo;

            if (supportsIntent.Any())
                return true;

            // With no resolver, only a device without telephony returns false.
            if (TelephonyManager.FromContext(context).PhoneType == PhoneType.None)
                return false;

            return true;
        }
    }
}
