/*
 * Platform contract that reports whether app notifications are on and opens their settings.
 */
namespace App2
{
    public interface INotificationSettings
    {
        bool GetApplicationNotificationsAreOn();
        void OpenAppNotificationSettings();
    }
}
