/*
 * Application class that, on process start, registers itself for activity lifecycle callbacks,
 * sets the default push notification channel id and name on Android 8.0 and above, initializes the
 * Firebase push notification plugin and subscribes to its notification-received event. Every
 * lifecycle callback body is empty.
 */
using System;
using System.Diagnostics.Contracts;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Plugin.FirebasePushNotification;

namespace App2.Droid
{
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// The (IntPtr, JniHandleOwnership) constructor is the one Xamarin.Android uses to wrap the
        /// Java application object, so it must stay.
        /// </summary>
        public MainApplication(IntPtr handle, 
        JniHandleOwnership transer)
          :base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();


            RegisterActivityLifecycleCallbacks(this);

            // Notification channels exist from API 26; the id and name are set before Initialize
            // so they are in place when the plugin starts.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                //Change for your default notification channel id here
                FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";

                //Change for your default notification channel name here
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
            }

            FirebasePushNotificationManager.Initialize(this, false, true, false);


            //Handle notification when app is closed here
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                
            };
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Undoes the registration made in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
