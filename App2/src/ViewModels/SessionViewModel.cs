/*
 * Exposes the viewed resident's data to the UI: name, personal number, phone, listing unit,
 * registry warnings and notification status. Most properties compute their value on every read
 * from App.Current.ResidentProfile, ResidentProfileLoggedIn and Settings. The listing values are
 * the exception: they are cached in a Listing object that only UpdateListing refreshes. After the
 * profile changes, BroadcastChanges must be called; it rebuilds that cache first and then raises
 * change notifications so bindings read the new values. Agent mode means the viewed profile's
 * personal number differs from the logged-in one.
 */
using System;
using System.Linq;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using MvvmHelpers;

namespace App2.ViewModels
{
    public class SessionViewModel : ObservableObject
    {
        #region Logged in user panel

        /// <summary>
        /// Reads the cached _listing, so it shows stale data until BroadcastChanges runs. Before
        /// the first refresh UnitNameHasValue is false, so the placeholder text is shown.
        /// </summary>
        public string ListingUnitNameText
        {
            get
            {
                if (!_listing.UnitNameHasValue)
                {
                    return "Information om vårdval saknas";
                }

                return _listing.UnitName;
            }
        }

        public FontAttributes ListingUnitNameFontAttributes
        {
            get
            {
                if (!_listing.UnitNameHasValue)
                {
                    return FontAttributes.Italic;
                }

                return FontAttributes.None;
            }
        }

        /// <summary>
        /// The placeholder text uses the default label size and a real unit name uses Medium,
        /// matching the italic switch in ListingUnitNameFontAttributes.
        /// </summary>
        public double ListingUnitNameFontSize
        {
            get
            {
                if (!_listing.UnitNameHasValue)
                {
                    return Device.GetNamedSize(NamedSize.Default, typeof(Label));
                }

                return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            }
        }

        /// <summary>
        /// The link colour is used only when there is a name and the unit was found in
        /// App.Current.UnitList. Both "no name" and "name taken from the profile but unit not
        /// found" use the light colour.
        /// </summary>
        public Color ListingUnitNameTextColor
        {
            get
            {
                return _listing.UnitNameHasValue ?
                    _listing.UnitCanBeOpened ?
                    (Color)Application.Current.Resources["LinkTextColor"] :
                    (Color)Application.Current.Resources["LightTextColor"] :
                    (Color)Application.Current.Resources["LightTextColor"];
            }
        }

        public bool ListingUnitCanBeOpened => _listing.UnitCanBeOpened;

        public string ListingHelpText => _listing.HelpText;

        public bool ListingIsEnabled => _listing.ListingIsEnabled;

        public bool ListingHasError => _listing.ListingHasError;

        /// <summary>
        /// Starts with every flag false and both strings empty. UpdateListing replaces it when
        /// there is no profile and otherwise updates it in place.
        /// </summary>
        private Listing _listing = new Listing();

        #region Resident/agent

        /// <summary>
        /// Compares the viewed profile with the logged-in profile. If ResidentProfileLoggedIn is
        /// null, the comparison is made against null, so the result is true whenever the viewed
        /// personal number is non-null.
        /// </summary>
        public bool AgentStateIsActive
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return false;
                }

                return (App.Current.ResidentProfile.PersonalNumber != App.Current.ResidentProfileLoggedIn?.PersonalNumber);
            }
        }

        /// <summary>
        /// Only checks that the SHOWRESIDENTAGENT key is present; its value is not read. A missing
        /// settings object or list gives false.
        /// </summary>
        public bool AgentModuleIsEnabled
        {
            get
            {
                return App.Current.Settings?.SettingList?.Any(m => m.Key == "SHOWRESIDENTAGENT") ?? false;
            }
        }

        /// <summary>
        /// Inserts the configured legal age into the help text each time it is read.
        /// </summary>
        public string ActAsAgentAddWardHelpText
        {
            get
            {
                var legalAge = App.Current.Settings.LegalAge;
                return $"Skriv in ditt barns personnummer. Kontroll sker mot folkbokföringen för att bekräfta att du är vårdnadshavare till barnet. Endast barn under {legalAge} år kan läggas till.";
            }
        }

        public string ResidentPnr
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return "";
                }

                return AppHelper.FormatPnr(App.Current.ResidentProfile.PersonalNumber);
            }
        }

        public string ResidentName
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return "";
                }

                return AppHelper.FormatName(App.Current.ResidentProfile.FirstName, App.Current.ResidentProfile.LastName, App.Current.ResidentProfile.PersonalNumber, false);
            }
        }

        /// <summary>
        /// Differs from ResidentName only in the last argument passed to FormatName.
        /// UserBarVoiceOverText builds on this property.
        /// </summary>
        public string ResidentNameOrPnr
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return "";
                }

                return AppHelper.FormatName(App.Current.ResidentProfile.FirstName, App.Current.ResidentProfile.LastName, App.Current.ResidentProfile.PersonalNumber, true);
            }
        }

        public string ResidentNameHelpText
        {
            get
            {
                return "Ditt namn hämtas från Statens personadressregister (SPAR).";
            }
        }

        public string ResidentNameHelpTextWard
        {
            get
            {
                return "Namnet hämtas från Statens personadressregister (SPAR).";
            }
        }

        /// <summary>
        /// Returns a new Display on each read. With no profile, or a phone number that is null or
        /// only whitespace, HasValue is false and Value is "".
        /// </summary>
        public Display Phone
        {
            get
            {
                var display = new Display();

                if (App.Current.ResidentProfile == null)
                {
                    return display;
                }

                var phoneNumber = App.Current.ResidentProfile.PhoneNumber;
                var hasPhoneNumber = !String.IsNullOrWhiteSpace(phoneNumber);

                display.HasValue = hasPhoneNumber;
                display.Value = hasPhoneNumber ? phoneNumber : "";

                return display;
            }
        }

        public bool SendEDocumentToElectronicMailbox => App.Current.ResidentProfile?.SendEDocumentToElectronicMailbox ?? false;

        public bool ReceiveEDocuments => App.Current.ResidentProfile?.ReceiveEDocuments ?? false;

        /// <summary>
        /// Refreshes the _listing cache used by the Listing* properties. When the
        /// SHOWRESIDENTLISTING key is absent, only ListingIsEnabled is updated and the other fields
        /// keep their earlier values. A null profile resets everything to defaults.
        /// </summary>
        private void UpdateListing()
        {
            if (App.Current.ResidentProfile == null)
            {
                _listing = new Listing();
                return;
            }

            var listingIsEnabled = App.Current.Settings.SettingList?.Any(m => m.Key == "SHOWRESIDENTLISTING") ?? false;
            _listing.ListingIsEnabled = listingIsEnabled;

            if (listingIsEnabled)
            {
                var text = default(string);
                var unitCanBeOpened = false;

                // Matches only when the nullable UnitID has a value. The unit name is then taken
                // from UnitList, and a found unit marks it as openable.
                if (App.Current.ResidentProfile.ListedAtUnit.UnitID is int unitID)
                {
                    var unit = App.Current.UnitList.FirstOrDefault(x => x.UnitID == unitID);

                    text = unit?.UnitName;
                    unitCanBeOpened = unit != null;
                }

                _listing.UnitCanBeOpened = unitCanBeOpened;

                // Falls back to the name stored on the profile. Example: UnitID 7 is not in
                // UnitList and the profile's unit name is non-blank, so that name is shown with
                // UnitCanBeOpened false.
                text = text ?? App.Current.ResidentProfile.ListedAtUnit.UnitName;
                var hasValue = !String.IsNullOrWhiteSpace(text);

                _listing.UnitNameHasValue = hasValue;
                _listing.UnitName = hasValue ? text : "";

                _listing.ListingHasError = App.Current.ResidentProfile.ListedAtUnit.HasError;

                // The wording depends on AgentStateIsActive, so it describes the child's listing
                // while acting as agent.
                _listing.HelpText = "Enhet inom primärvården som " + (AgentStateIsActive ? "ditt barn är listat" : "du är listad") + " på.";
            }
        }

        #endregion

        #endregion

        public string UserBarInfo
        {
            get
            {
                return AgentStateIsActive ? "Du utför ärenden för" : "Inloggad som";
            }
        }

        public string UserBarVoiceOverText => UserBarInfo + " " + ResidentNameOrPnr;

        /// <summary>
        /// Checks in a fixed order: deceased, emigrated, protected population record, then
        /// protected person indicator. Only the first match is shown. ResidentWarningDescription
        /// and ResidentWarningVisible use the same conditions, so keep all three in step.
        /// </summary>
        public string ResidentWarningInfo
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return "";
                }

                var response = App.Current.ResidentProfile;

                if (response.DeregistrationReason == DeregistrationReason.Deceased)
                {
                    return "Avliden";
                }
                else if (response.DeregistrationReason == DeregistrationReason.Emigrated)
                {
                    return "Utvandrad";
                }
                else if (response.ProtectedPopulationRecord)
                {
                    return "Skyddad folkbokföring";
                }
                else if (response.ProtectedPersonIndicator)
                {
                    return "Sekretessmarkering";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Follows the same precedence as ResidentWarningInfo, so the description always matches
        /// the shown label.
        /// </summary>
        public string ResidentWarningDescription
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return "";
                }

                var response = App.Current.ResidentProfile;

                if (response.DeregistrationReason == DeregistrationReason.Deceased)
                {
                    return "Folkbokföringsuppgifterna innehåller information om att denna person är avliden.";
                }
                else if (response.DeregistrationReason == DeregistrationReason.Emigrated)
                {
                    return "Dina folkbokföringsuppgifter innehåller information om att du är bosatt utomlands (\"Utvandrad\")." + System.Environment.NewLine + System.Environment.NewLine +
                           "Som utvandrad har du endast möjlighet att använda vissa funktioner i appen.";
                }
                else if (response.ProtectedPopulationRecord)
                {
                    // For a protected record, the text lists the name and address that remain
                    // visible, built from the profile fields and Address().
                    return "Dina folkbokföringsuppgifter innehåller information om \"Skyddad folkbokföring\"." + System.Environment.NewLine + System.Environment.NewLine +
                           "När vi hanterar dina ärenden kan vi se följande uppgifter om dig:" + System.Environment.NewLine + System.Environment.NewLine +
                           "Ditt namn: " + response.FirstName + " " + response.LastName + System.Environment.NewLine +
                           "Din adress: " + response.Address();
                }
                else if (response.ProtectedPersonIndicator)
                {
                    return "Dina folkbokföringsuppgifter innehåller information om \"Sekretessmarkering\"." + System.Environment.NewLine + System.Environment.NewLine +
                                 "När vi hanterar dina ärenden kan vi se dina folkbokföringsuppgifter men handhar dem med försiktighet.";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// True exactly when ResidentWarningInfo returns a non-empty string.
        /// </summary>
        public bool ResidentWarningVisible
        {
            get
            {
                if (App.Current.ResidentProfile == null)
                {
                    return false;
                }

                var response = App.Current.ResidentProfile;

                if (response.DeregistrationReason == DeregistrationReason.Deceased ||
                    response.DeregistrationReason == DeregistrationReason.Emigrated ||
                    response.ProtectedPopulationRecord ||
                    response.ProtectedPersonIndicator)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the logged-in profile rather than the viewed one, so an agent sees their own
        /// settings. A null flag counts as false; with both flags true the result is "Push/SMS".
        /// </summary>
        public string NotificationStatus
        {
            get
            {
                if (App.Current.ResidentProfileLoggedIn == null)
                {
                    return "";
                }

                var smsNotification = App.Current.ResidentProfileLoggedIn.SMSNotification;
                var pushNotification = App.Current.ResidentProfileLoggedIn.PushNotification;


                if ((smsNotification ?? false) && (pushNotification ?? false))
                {
                    return "Push/SMS";
                }
                else if (pushNotification ?? false)
                {
                    return "Push";
                }
                else if (smsNotification ?? false)
                {
                    return "SMS";
                }
                return "";
            }
        }

        /// <summary>
        /// UpdateListing must run before the notifications, because the Listing* getters read the
        /// cache it rebuilds.
        /// </summary>
        public void BroadcastChanges()
        {
            UpdateListing();

            OnPropertyChanged(nameof(AgentStateIsActive));
            OnPropertyChanged(nameof(AgentModuleIsEnabled));
            OnPropertyChanged(nameof(ResidentPnr));
            OnPropertyChanged(nameof(ResidentName));
            OnPropertyChanged(nameof(ResidentNameOrPnr));
            OnPropertyChanged(nameof(Phone));
            OnPropertyChanged(nameof(ListingUnitNameText));
            OnPropertyChanged(nameof(ListingUnitNameTextColor));
            OnPropertyChanged(nameof(ListingUnitNameFontAttributes));
            OnPropertyChanged(nameof(ListingUnitNameFontSize));
            OnPropertyChanged(nameof(ListingUnitCanBeOpened));
            OnPropertyChanged(nameof(ListingIsEnabled));
            OnPropertyChanged(nameof(ListingHasError));
            OnPropertyChanged(nameof(ListingHelpText));
            OnPropertyChanged(nameof(UserBarInfo));
            OnPropertyChanged(nameof(UserBarVoiceOverText));
            OnPropertyChanged(nameof(SendEDocumentToElectronicMailbox));
            OnPropertyChanged(nameof(ReceiveEDocuments));
            OnPropertyChanged(nameof(ResidentWarningInfo));
            OnPropertyChanged(nameof(ResidentWarningVisible));

            OnPropertyChanged(nameof(NotificationStatus));
        }
    }

    #region Display

    /// <summary>
    /// Pairs a display string with a flag telling whether a real value exists. The defaults are ""
    /// and false, which is what Phone returns when there is no profile.
    /// </summary>
    public class Display
    {
        public string Value { get; set; } = "";

        public bool HasValue { get; set; } = false;
    }

    #endregion

    #region Listing

    /// <summary>
    /// Holds the resident's listing state as computed by UpdateListing. A new instance shows the
    /// listing as disabled, with no name and no error.
    /// </summary>
    public class Listing
    {
        public bool ListingIsEnabled { get; set; }

        public bool ListingHasError { get; set; }

        public bool UnitNameHasValue { get; set; }

        public bool UnitCanBeOpened { get; set; }

        public string UnitName { get; set; } = "";

        public string HelpText { get; set; } = "";
    }

    #endregion
}
