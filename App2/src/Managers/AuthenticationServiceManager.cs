/*
 * Builds the list of login methods the user can choose from and resolves which one is currently
 * selected. Update rebuilds the list from scratch: the two mobile BankID entries (IDs 1 and 2) are
 * always added, and the BankID-on-file entry (ID 3) and the two Freja entries (IDs 4 and 5) are
 * added only when their app setting parses to 1. The constructor calls Update, so a new instance
 * already holds at least two entries. The selected method is looked up by matching the stored
 * last-selected ID against the current list, with a fallback to the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using _WELVOTRO.MobileCommon;
using App2.Helpers;
using Xamarin.Forms;

namespace App2.Managers
{
    public class AuthenticationServiceManager
    {
        /// <summary>
        /// The stored ID can name a method that is no longer in the list, for example after a
        /// setting is turned off. Example: stored ID 4 while USEFREJAID is "0" gives a list of IDs
        /// 1 and 2, so the result is 1. First() throws if the list is empty, which only happens if
        /// LoginMethodList is replaced with an empty list from outside.
        /// </summary>
        private int SelectedLoginMethodID
        {
            get
            {
                var lastSelected = SettingsHelper.LastSelectedLoginMethodID;

                if (LoginMethodList.Exists(m => m.LoginMethodID == lastSelected))
                {
                    return lastSelected;
                }

                return LoginMethodList.First().LoginMethodID;
            }
        }

        /// <summary>
        /// The predicate evaluates SelectedLoginMethodID for each element, so the setting is read
        /// once per element. The ID always comes from the list itself, so the result is non-null
        /// whenever the list is non-empty.
        /// </summary>
        public LoginMethod SelectedLoginMethod
        {
            get
            {
                return LoginMethodList.FirstOrDefault(m => m.LoginMethodID == SelectedLoginMethodID);
            }
        }

        /// <summary>
        /// The ID is not checked against the list here; the SelectedLoginMethodID getter handles
        /// unknown IDs when they are read back.
        /// </summary>
        public void SaveLastSelectedLoginMethodID(int loginMethodID)
        {
            SettingsHelper.LastSelectedLoginMethodID = loginMethodID;
        }

        /// <summary>
        /// Update assigns a new list rather than clearing this one, so a reference taken before an
        /// Update keeps the old entries.
        /// </summary>
        public List<LoginMethod> LoginMethodList { get; set; } = new List<LoginMethod>();

        public AuthenticationServiceManager()
        {
            Update();
        }

        /// <summary>
        /// The numeric IDs are what gets persisted, so renumbering an entry changes which method a
        /// previously saved selection maps to. Call this again after the app settings change,
        /// because the enablement checks only run here.
        /// </summary>
        public void Update()
        {
            LoginMethodList = new List<LoginMethod>()
            {
                new LoginMethod()
                {
                    LoginMethodID = 1,
                    LoginSessionType = AuthenticationServiceLoginSessionType.MobileBankId,
                    Name = "BankID",
                    IsOtherDevice = false,
                    ButtonImageSource = "bankid32.png",
                    PopupImageSource = "bankid_high_rgb.png",
                    PopupImageSize = 40,
                    PopupHeader = "Mobilt BankID",
                    PopupDescription = "På denna enhet"
                },
                new LoginMethod()
                {
                    LoginMethodID = 2,
                    LoginSessionType = AuthenticationServiceLoginSessionType.MobileBankId,
                    Name = "BankID",
                    IsOtherDevice = true,
                    ButtonImageSource = "bankid32.png",
                    PopupImageSource = "bankid_high_rgb.png",
                    PopupImageSize = 40,
                    PopupHeader = "Mobilt BankID",
                    PopupDescription = "På annan enhet"
                }
            };

            if (BankIDOnFileIsEnabled())
            {
                LoginMethodList.Add(new LoginMethod()
                {
                    LoginMethodID = 3,
                    LoginSessionType = AuthenticationServiceLoginSessionType.BankIdOnFile,
                    Name = "BankID",
                    IsOtherDevice = true,
                    ButtonImageSource = "bankid32.png",
                    PopupImageSource = "bankid_high_rgb.png",
                    PopupImageSize = 40,
                    PopupHeader = "BankID",
                    PopupDescription = "BankID på fil på annan enhet"
                });
            }

            if (FrejaIDIsEnabled())
            {
                LoginMethodList.Add(new LoginMethod()
                {
                    LoginMethodID = 4,
                    LoginSessionType = AuthenticationServiceLoginSessionType.FrejaId,
                    Name = "Freja eID",
                    IsOtherDevice = false,
                    ButtonImageSource = "frejaid_white.png",
                    PopupImageSource = "frejaid.png",
                    PopupImageSize = 80,
                    PopupHeader = "Freja eID Plus",
                    PopupDescription = "På denna enhet"
                });

                LoginMethodList.Add(new LoginMethod()
                {
                    LoginMethodID = 5,
                    LoginSessionType = AuthenticationServiceLoginSessionType.FrejaId,
                    Name = "Freja eID",
                    IsOtherDevice = true,
                    ButtonImageSource = "frejaid_white.png",
                    PopupImageSource = "frejaid.png",
                    PopupImageSize = 80,
                    PopupHeader = "Freja eID Plus",
                    PopupDescription = "På annan enhet"
                });
            }
        }

        /// <summary>
        /// Returns true only when the settings list exists and the USEFREJAID value parses to
        /// exactly 1. A value of "2", a non-numeric value or a missing settings list all leave it
        /// false.
        /// </summary>
        bool FrejaIDIsEnabled()
        {
            var isEnabled = false;

            if (App.Current?.Settings?.SettingList != null)
            {
                var strResult = AppHelper.ValueForKey(App.Current.Settings.SettingList, "USEFREJAID", "0");

                if (Int32.TryParse(strResult, out int parsedResult))
                {
                    isEnabled = (parsedResult == 1);
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// Uses the same rule as FrejaIDIsEnabled, applied to the USEBANKIDONFILE key.
        /// </summary>
        bool BankIDOnFileIsEnabled()
        {
            var isEnabled = false;

            if (App.Current?.Settings?.SettingList != null)
            {
                var strResult = AppHelper.ValueForKey(App.Current.Settings.SettingList, "USEBANKIDONFILE", "0");

                if (Int32.TryParse(strResult, out int parsedResult))
                {
                    isEnabled = (parsedResult == 1);
                }
            }

            return isEnabled;
        }
    }
}
