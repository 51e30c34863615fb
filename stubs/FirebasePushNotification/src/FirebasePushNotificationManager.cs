// Stand-in for Plugin.FirebasePushNotification's Android manager and CrossFirebasePushNotification: once
// the app has registered, it holds the phone's push token and hands each push the phone delivers
// (StandIn.Phone.DeliverPush) to OnNotificationReceived.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Plugin.FirebasePushNotification.Abstractions;
using StandIn;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        public static string DefaultNotificationChannelId { get; set; }

        public static string DefaultNotificationChannelName { get; set; }

        /// <summary>The flags of the activity a tap on a notification starts.</summary>
        public static ActivityFlags? NotificationActivityFlags { get; set; }

        internal FirebasePushNotificationManager()
        {
            Phone.PushDelivered += OnPushDelivered;
        }

        public string Token { get; private set; }

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        public void RegisterForPushNotifications()
        {
            Token = Phone.PushToken;
        }

        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            var manager = (FirebasePushNotificationManager)CrossFirebasePushNotification.Current;
            if (resetToken)
            {
                manager.Token = null;
            }
            if (autoRegistration)
            {
                manager.RegisterForPushNotifications();
            }
        }

        /// <summary>The intent a tap on a notification started the activity with. No part of the app listens
        /// for opened notifications, so there is nothing to pass on.</summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
        }

        // A push reaches only a phone the app has registered for pushes.
        private void OnPushDelivered(IDictionary<string, object> data)
        {
            if (Token != null)
            {
                OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
            }
        }
    }
}
