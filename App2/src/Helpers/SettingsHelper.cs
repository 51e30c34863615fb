using Xamarin.Essentials;

namespace App2.Helpers
{
    /// <summary>
    /// The choices the app remembers on this device between runs, kept in the device's preferences
    /// under the property names.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// The name of the chosen server in App.ServerList; empty until a server is picked.
        /// </summary>
        public static string ServerName
        {
            get => Preferences.Get(nameof(ServerName), "");
            set => Preferences.Set(nameof(ServerName), value);
        }

        public static int LastSelectedLoginMethodID
        {
            get => Preferences.Get(nameof(LastSelectedLoginMethodID), 0);
            set => Preferences.Set(nameof(LastSelectedLoginMethodID), value);
        }

        public static bool RememberLastPnrLogin
        {
            get => Preferences.Get(nameof(RememberLastPnrLogin), false);
            set => Preferences.Set(nameof(RememberLastPnrLogin), value);
        }

        public static string LastPnrLogin
        {
            get => Preferences.Get(nameof(LastPnrLogin), "");
            set => Preferences.Set(nameof(LastPnrLogin), value);
        }

        /// <summary>
        /// The booking whose video meeting the user last tried to enter; null before any.
        /// </summary>
        public static string VideoClickedIssueItemID
        {
            get => Preferences.Get(nameof(VideoClickedIssueItemID), null);
            set => Preferences.Set(nameof(VideoClickedIssueItemID), value);
        }
    }
}
