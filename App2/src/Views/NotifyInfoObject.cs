/*
 * Holds a notification's display text together with the name a screen reader announces for it.
 */
using App2.ViewModels;

namespace App2.Views
{
    public class NotifyInfoObject
    {
        public NotifyInfoObject(string notifyContent, string voiceOverName)
        {
            NotifyContent = notifyContent;
            VoiceOverName = voiceOverName;
        }
        public string NotifyContent { get; set; }
        public string VoiceOverName { get; set; }
    }
}
