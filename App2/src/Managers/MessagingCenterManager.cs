/*
 * Wraps MessagingCenter so each payload type T is its own message, named by typeof(T).FullName and
 * sent with an object-typed sender. Subscribe and Unsubscribe must use the same T to match.
 */
using System;
using Xamarin.Forms;

namespace App2.Managers
{
    /// <summary>
    /// Live events (App2.EventTypes, IssueItemDropInQueueUpdate) over the Forms MessagingCenter,
    /// one message per payload type.
    /// </summary>
    public static class MessagingCenterManager
    {
        public static void Subscribe<T>(object subscriber, Action<T> callback)
        {
            MessagingCenter.Subscribe<object, T>(subscriber, typeof(T).FullName, (sender, payload) => callback(payload));
        }

        public static void Unsubscribe<T>(object subscriber)
        {
            MessagingCenter.Unsubscribe<object, T>(subscriber, typeof(T).FullName);
        }

        public static void Send<T>(T payload)
        {
            // Sends with the MessagingCenterManager Type object as sender; subscribers never see
            // it, since Subscribe passes only the payload.
            MessagingCenter.Send<object, T>(typeof(MessagingCenterManager), typeof(T).FullName, payload);
        }
    }
}
