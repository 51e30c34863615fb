// Stand-in for Plugin.FirebasePushNotification's abstractions: the push service the app talks to and the
// event that hands it a delivered push's data.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public interface IFirebasePushNotification
    {
        /// <summary>The token the push service gave this phone; null until the app has registered.</summary>
        string Token { get; }

        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        void RegisterForPushNotifications();
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        internal FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }
}
