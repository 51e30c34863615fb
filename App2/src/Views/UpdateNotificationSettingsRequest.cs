/*
 * Holds a personal number with on/off flags for push and SMS.
 */
namespace App2.Views
{
    internal class UpdateNotificationSettingsRequest
    {
        public string PersonalNumber { get; set; }
        public bool PushOn { get; set; }
        public bool SmsOn { get; set; }
    }
}
