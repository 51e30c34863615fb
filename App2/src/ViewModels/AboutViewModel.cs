/*
 * Supplies a version text such as "1.2 (build 34)" from the platform version service. PolicyExists
 * is true when the POLICYMARKDOWN setting is non-blank. IsClosing and LongPressCount are plain
 * state without change notification.
 */
using System;
using MvvmHelpers;
using Xamarin.Forms;

namespace App2.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
        }

        public bool IsClosing { get; set; }
        public int LongPressCount { get; set; }

        public string Version
        {
            get
            {
                string ver = DependencyService.Get<IAppVersion>().GetVersion();
                string build = DependencyService.Get<IAppVersion>().GetBuild();

                return ver + " (build " + build + ")";
            }
        }

        public bool PolicyExists
        {
            get
            {                
                string readThisBlockedMessage = AppHelper.ValueForKey(App.Current.Settings.SettingList, "POLICYMARKDOWN", "");
                return !string.IsNullOrWhiteSpace(readThisBlockedMessage);
            }
        }
    }
}
