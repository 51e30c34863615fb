/*
 * Turns one pathway step and its issue into the values a step row binds to: a notification badge,
 * an action label with an importance flag, a font weight and a text color. The constructor matches
 * the step's IssueItemID against the issue's item lists to set ProductType and keep the matching
 * item. It also fetches a chat view model for the item from the app's issue manager. The getters
 * then branch on ProductType, the step's StepStatus and the chat state, and they recompute on
 * every read. For form items with a UnitID and for conversation items, the constructor subscribes
 * to the chat's PropertyChanged so chat changes re-raise NotifyContent and ShowNotify.
 */
using _WELVOTRO.MobileCommon;
using App2.Views;
using MvvmHelpers;
using System;
using Xamarin.Forms;
using System.Linq;

namespace App2.ViewModels
{
    public class PathwayStepViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies StepStatus, BehaviourNodeType, CanBeOpened, HasMultipleProducts and
        /// IssueItemID, which the getters read on every access.
        /// </summary>
        private readonly PathwayStep pathwayStep;
        /// <summary>
        /// The getters search this issue's item lists again by the step's IssueItemID. When it is
        /// null, the constructor takes ProductType from the step's product instead.
        /// </summary>
        private Issue issue;
        /// <summary>
        /// Set by the constructor only when the step has an IssueItemID and an issue, and null
        /// otherwise. The getters guard it with ?. or with ChatExists checks.
        /// </summary>
        private ChatViewModel ChatViewModel { get; set; }

        /// <summary>
        /// Returns the chat held for this step, or null when the constructor did not fetch one.
        /// </summary>
        public ChatViewModel GetChatViewModel()
        {
            return ChatViewModel;
        }

        /// <summary>
        /// Set when the step's item is found in IssueItemInvitationLetterList. NotifyInfo reads it
        /// in its invitation-letter branch.
        /// </summary>
        private IssueItemInvitationLetter IssueItemInvitationLetter { get; set; }
        /// <summary>
        /// Set by the constructor when the issue's booking list holds the step's item, and null
        /// otherwise. NotifyInfo's booking branch runs only when this is non-null and the product
        /// does not use the chat badge.
        /// </summary>
        public IssueItemBooking IssueItemBooking { get; private set; }
        public IssueItemEP IssueItemEP { get; private set; }
        public IssueItemPregnancy IssueItemPregnancy { get; private set; }
        public IssueItemInformation IssueItemInformation { get; private set; }
        public IssueItemDropIn IssueItemDropIn { get; private set; }
        public IssueItemContract IssueItemContract { get; private set; }
        /// <summary>
        /// The constructor sets 1 for a booking, 2 for a form, 4 for a conversation, 3 for an
        /// invitation letter, 5 for EP, 9 for drop-in, 10 for a contract and 12 for pregnancy, or
        /// copies the single product's type. It stays 0 when nothing matches. The label and color
        /// getters switch on it.
        /// </summary>
        public int ProductType { get; set; }
        /// <summary>
        /// Starts as the icon for the step's IconType. It is replaced by the booking's time-type
        /// icon when the item is a booking.
        /// </summary>
        public string IconText { get; set; }

        /// <summary>
        /// Builds the badge for the step, or null for no badge. Form and conversation items show
        /// the chat's unread count: for example, 3 unread builds the object from "3" and a message
        /// counting 3. Every other type checks only the first non-null item, in the order booking,
        /// invitation letter, EP, pregnancy, drop-in. Contract and information items get no badge
        /// here.
        /// </summary>
        public NotifyInfoObject NotifyInfo
        {
            get
            {
                NotifyInfoObject notifyInfo = null;
                if (!ProductUsesChatIcon)
                {
                    // Comparing ChatExists to true also covers a null chat, so the count is read
                    // only from an existing chat.
                    if (ChatViewModel?.ChatExists == true && ChatViewModel.UnreadByResidentCount > 0)
                    {
                        notifyInfo = new NotifyInfoObject(ChatViewModel.UnreadByResidentCount.ToString(), ChatViewModel.UnreadByResidentCount.ToString() + " olästa meddelanden.");
                    }
                }
                else if (IssueItemBooking != null)
                {
                    // A startable virtual meeting takes precedence over the unread-event badge, so
                    // only one of the two is shown.
                    if (AppHelper.IsVirtualMeetingPossibleToStartNotification(IssueItemBooking))
                    {
                        notifyInfo = new NotifyInfoObject("", "Mötet kan startas.");
                    }
                    else if (IssueItemBooking.ShowUnreadBadge)
                    {
                        notifyInfo = new NotifyInfoObject("Ny", "Ny oläst händelse.");
                    }
                }
                else if (IssueItemInvitationLetter != null)
                {
                    // An invitation letter counts as unread until the resident's read timestamp is
                    // set.
                    if (IssueItemInvitationLetter.ReadByResidentTimeStamp == null)
                    {
                        notifyInfo = new NotifyInfoObject("1", "1 olästa kallelser.");
                    }
                }
                else if (IssueItemEP != null)
                {
                    // An unread lab result takes precedence over the send-material reminder.
                    if (IssueItemEP.HasLabResult && !IssueItemEP.ReadByResidentTimeStamp.HasValue)
                    {
                        notifyInfo = new NotifyInfoObject("1", "1 olästa labbsvar.");
                    }
                    else if (IssueItemEP.HasSendMaterialReminderNotification)
                    {
                        notifyInfo = new NotifyInfoObject("", "Oläst påminnelse.");
                    }
                }
                else if (IssueItemPregnancy != null)
                {
                    // Finished pregnancies get no badge. While open, an assigned unit shows a
                    // badge until the assignment is read; without an assigned unit, a reminder
                    // shows until a unit choice is saved.
                    if (!IssueItemPregnancy.IsFinished)
                    {
                        if (IssueItemPregnancy.AssignedPartusUnitID != null)
                        {
                            if (IssueItemPregnancy.ReadAssignedPartusUnitTimestamp == null)
                            {
                                notifyInfo = new NotifyInfoObject("1", "1 oläst tilldelning.");
                            }
                        }
                        else if (IssueItemPregnancy.UnitChoiceSavedTimestamp == null)
                        {
                            notifyInfo = new NotifyInfoObject("", "Oläst påminnelse.");
                        }
                    }
                }
                else if (IssueItemDropIn != null)
                {
                    // A started meeting yields a badge built from empty strings, so ShowNotify is
                    // still true. Otherwise the soon-start notice appears only while the meeting
                    // is neither handled nor cancelled and a notification time is set.
                    if (IssueItemDropIn.DropInStatusIsMeetingStarted)
                    {
                        notifyInfo = new NotifyInfoObject("", "");
                    }
                    else if (!IssueItemDropIn.DropInStatusIsMeetingHandled && !IssueItemDropIn.DropInStatusIsCancelledByResident)
                    {
                        if (IssueItemDropIn.MeetingStartsSoonNotificationDateTime.HasValue)
                        {
                            notifyInfo = new NotifyInfoObject("", "Mötet börjar snart.");
                        }
                    }
                }

                return notifyInfo;
            }
        }

        /// <summary>
        /// Null when there is no badge. UpdateNotify re-raises it together with ShowNotify.
        /// </summary>
        public string NotifyContent
        {
            get
            {
                return NotifyInfo?.NotifyContent;
            }
        }

        /// <summary>
        /// True exactly when NotifyInfo builds a badge, including the empty-text drop-in case.
        /// </summary>
        public bool ShowNotify
        {
            get
            {
                return NotifyInfo != null;
            }
        }

        /// <summary>
        /// Returns the action label, an importance flag and the badge's voice-over name, which is
        /// null without a badge. The flag starts true and most branches clear it. StepStatus values
        /// other than 1, 2 and 3 fall through with an empty label and the flag true. Example:
        /// StepStatus 1, BehaviourNodeType not 5 and a single product with ProductType 9 gives ("Gå
        /// med", false, ...).
        /// </summary>
        public Tuple<string, bool, string> SelectTextTuple
        {
            get
            {
                string text = "";
                bool important = true;
                switch (pathwayStep.StepStatus)
                {
                    // Status 1 picks the label by node type 5 first, then by whether the step has
                    // several products, then by ProductType. It never marks the result important.
                    case 1:
                        if (pathwayStep.BehaviourNodeType == 5)
                        {
                            text = "Läs";
                        }
                        else if (pathwayStep.HasMultipleProducts)
                        {
                            text = "Välj";
                        }
                        else
                        {
                            switch (ProductType)
                            {
                                case 1:
                                    text = "Boka"; break;
                                case 2:
                                    text = "Fyll i"; break;
                                case 5:
                                    text = "Beställ"; break;
                                case 9:
                                    text = "Gå med"; break;
                                case 10:
                                    text = "Signera"; break;
                                default:
                                    text = "Påbörja"; break;
                            }
                        }

                        important = false;

                        break;
                    // Status 2 re-reads the item from the issue's lists rather than from the
                    // stored properties and dereferences the result. The item must therefore be
                    // present in the list that matches the ProductType the constructor chose.
                    case 2:
                        switch (ProductType)
                        {
                            case 1:
                                IssueItemBooking issueItemBooking = issue.IssueItemBookingList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                                // A booking whose start and end bracket the current time shows
                                // "Nu", which SelectTextFontAttributes also bolds. Otherwise the
                                // label is the start time formatted by AppHelper.
                                if (IsMeetingOngoing(issueItemBooking.Booking) == true)
                                {
                                    text = "Nu";
                                }
                                else
                                {
                                    text = AppHelper.FormatDateTime(issueItemBooking.Booking.StartTime, true);
                                }
                                break;
                            case 2:
                                IssueItemForm issueItemForm = issue.IssueItemFormList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                                // A form with a UnitID is labelled from its chat. No chat, or no
                                // last-message author, keeps the sent label and leaves it
                                // important. An author with the chat still open asks for a reply,
                                // and a closed chat offers reading. A form without a UnitID offers
                                // to continue.
                                if (issueItemForm.UnitID != null)
                                {
                                    if (ChatViewModel?.ChatExists != true)
                                    {
                                        text = "Skickad";
                                    }
                                    else
                                    {
                                        if (ChatViewModel.LastChatMessageCreatedByIdentityID == null)
                                        {
                                            text = "Skickad";
                                        }
                                        else
                                        {
                                            if (ChatViewModel.ChatClosedDateTime == null)
                                            {
                                                text = "Svara";
                                                important = false;
                                            }
                                            else
                                            {
                                                text = "Läs";
                                                important = false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    text = "Fortsätt";
                                    important = false;
                                }
                                break;
                            case 4:
                                // Conversations follow the same chat rules as forms with a UnitID,
                                // with the null-chat and missing-author checks combined into one
                                // test.
                                if (ChatViewModel?.ChatExists != true || ChatViewModel.LastChatMessageCreatedByIdentityID == null)
                                {
                                    text = "Skickad";
                                }
                                else
                                {
                                    if (ChatViewModel.ChatClosedDateTime == null)
                                    {
                                        text = "Svara";
                                        important = false;
                                    }
                                    else
                                    {
                                        text = "Läs";
                                        important = false;
                                    }
                                }
                                break;
                            case 3:
                                IssueItemInvitationLetter issueItemInvitationLetter = issue.IssueItemInvitationLetterList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                                // The label switches to its read form once the resident's read
                                // timestamp is set.
                                text = issueItemInvitationLetter.ReadByResidentTimeStamp != null ? "Läst" : "Läs";
                                important = false;
                                break;
                            case 5:
                                // EP items are matched on IssueItemID.ToString(), and the item's
                                // OrderStatus string is shown as the label.
                                IssueItemEP issueItemEp = issue.IssueItemEPList.FirstOrDefault(m => m.IssueItemID.ToString() == pathwayStep.IssueItemID);
                                text = issueItemEp.OrderStatus;
                                important = false;
                                break;
                            case 12:
                                IssueItemPregnancy issueItemPregnancy = issue.IssueItemPregnancyList.FirstOrDefault(m => m.IssueItemID.ToString() == pathwayStep.IssueItemID);
                                // Uses the same order as the pregnancy badge in NotifyInfo: an
                                // unread assigned unit first, then an unsaved unit choice, else a
                                // view label.
                                if (issueItemPregnancy.AssignedPartusUnitID != null)
                                {
                                    if (issueItemPregnancy.ReadAssignedPartusUnitTimestamp == null)
                                    {
                                        text = "Läs";
                                    }
                                    else
                                    {
                                        text = "Visa";
                                    }
                                }
                                else if (issueItemPregnancy.UnitChoiceSavedTimestamp == null)
                                {
                                    text = "Välj";
                                }
                                else
                                {
                                    text = "Visa";
                                }
                                important = false;
                                break;
                            case 9:
                                IssueItemDropIn issueItemDropIn = issue.IssueItemDropInList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                                // Drop-in flags are checked in the order started, handled,
                                // cancelled, so a started meeting wins if several flags are set.
                                if (issueItemDropIn.DropInStatusIsMeetingStarted)
                                {
                                    text = "Starta mötet";
                                }
                                else if (issueItemDropIn.DropInStatusIsMeetingHandled)
                                {
                                    text = "Klart";
                                }
                                else if (issueItemDropIn.DropInStatusIsCancelledByResident)
                                {
                                    text = "Avbrutet";
                                }
                                else
                                {
                                    text = "Kolla drop-in kön";
                                }
                                important = false;
                                break;
                            default:
                                text = "Fortsätt";
                                important = false;
                                break;
                        }
                        break;
                    // Status 3 labels node type 5 by whether an IssueItemInformation with the
                    // step's IssueItemID exists in the issue. Other node types branch on
                    // ProductType, and most of those results stay important.
                    case 3:
                        if (pathwayStep.BehaviourNodeType == 5)
                        {
                            IssueItemInformation test = issue.IssueItemInformationList.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);
                            if (test == null)
                            {
                                text = "Läs";
                            }
                            else
                            {
                                text = "Läst";
                            }
                        }
                        else
                        {
                            switch (ProductType)
                            {
                                case 2:
                                    // A form with a UnitID whose chat has unread messages asks to
                                    // read them. With none unread, an open chat shows sent or
                                    // reply depending on whether a last author is set. A closed
                                    // chat, a missing chat or a missing UnitID shows done.
                                    IssueItemForm issueItemForm = issue.IssueItemFormList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                                    if (issueItemForm.UnitID != null)
                                    {
                                        if (ChatViewModel?.ChatExists != true)
                                        {
                                            text = "Klart";
                                        }
                                        else
                                        {
                                            if (ChatViewModel.UnreadByResidentCount != 0)
                                            {
                                                text = "Läs";
                                                important = false;
                                            }
                                            else
                                            {
                                                if (ChatViewModel.ChatClosedDateTime == null)
                                                {
                                                    if (ChatViewModel.LastChatMessageCreatedByIdentityID == null)
                                                    {
                                                        text = "Skickad";
                                                    }
                                                    else
                                                    {
                                                        text = "Svara";
                                                        important = false;
                                                    }
                                                }
                                                else
                                                {
                                                    text = "Klart";
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        text = "Klart";
                                    }
                                    break;
                                case 3:
                                    text = "Läst";
                                    break;
                                case 5:
                                    IssueItemEP issueItemEp = issue.IssueItemEPList.FirstOrDefault(m => m.IssueItemID.ToString() == pathwayStep.IssueItemID);
                                    text = issueItemEp.OrderStatus;
                                    break;
                                default:
                                    text = "Klart";
                                    break;
                            }
                        }
                        break;
                }

                // The third value is the badge's voice-over name, so NotifyInfo is built again
                // here.
                return new Tuple<string, bool, string>(text, important, NotifyInfo?.VoiceOverName);
            }
        }

        /// <summary>
        /// Bold only while a status-2 booking's meeting is ongoing, matching the "Nu" label. Every
        /// other case uses no attributes.
        /// </summary>
        public FontAttributes SelectTextFontAttributes
        {
            get
            {
                FontAttributes fontAttributes = FontAttributes.None;

                if (pathwayStep.StepStatus == 2 && ProductType == 1)
                {
                    IssueItemBooking issueItemBooking = issue.IssueItemBookingList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                    if (IsMeetingOngoing(issueItemBooking.Booking) == true)
                    {
                        fontAttributes = FontAttributes.Bold;
                    }
                }

                return fontAttributes;
            }
        }

        public Color SelectTextColor
        {
            get
            {
                // A status-3 form with a UnitID keeps the primary color while its chat has unread
                // messages or is still open. This overrides the inactive color chosen below.
                if (pathwayStep.CanBeOpened && pathwayStep.StepStatus == 3 && ProductType == 2)
                {
                    IssueItemForm issueItemForm = issue.IssueItemFormList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                    if (issueItemForm.UnitID != null)
                    {
                        if (ChatViewModel?.ChatExists == true)
                        {
                            if (ChatViewModel.UnreadByResidentCount != 0)
                            {
                                return (Color)Application.Current.Resources["Primary"];
                            }
                            else
                            {
                                if (ChatViewModel.ChatClosedDateTime == null)
                                {
                                    return (Color)Application.Current.Resources["Primary"];
                                }
                            }
                        }
                    }
                }

                // Otherwise, inactive steps (not openable, or status 3) use the medium text color
                // and active steps the primary color. Both colors are looked up by key in the
                // application resources.
                if (StepIsActive == false)
                {
                    return (Color)Application.Current.Resources["MediumTextColor"];
                }
                else
                {
                    return (Color)Application.Current.Resources["Primary"];
                }
            }
        }

        /// <summary>
        /// Active means the step can be opened and its StepStatus is not 3.
        /// </summary>
        public bool StepIsActive
        {
            get
            {
                return pathwayStep.CanBeOpened && pathwayStep.StepStatus != 3;
            }
        }

        /// <summary>
        /// A step also counts as ongoing when a badge exists or its chat has unread messages or is
        /// open, so a status-3 step with pending chat activity still counts.
        /// </summary>
        public bool StepIsOngoing
        {
            get
            {
                return this.StepIsActive
                    || this.NotifyInfo != null
                    || (ChatViewModel != null && (ChatViewModel.AnyUnreadMessages || ChatViewModel.OpenChatExists));
            }
        }

        /// <summary>
        /// Chooses ProductType and the item properties. Without an IssueItemID or an issue,
        /// ProductType comes from the step's first product, and only when the step does not have
        /// multiple products. Otherwise the lists are searched in a fixed order and each match
        /// overwrites ProductType, so the last matching list wins. For example, an ID found in both
        /// the booking and EP lists ends as 5.
        /// </summary>
        public PathwayStepViewModel(PathwayStep pathwayStep, Issue issue)
        {
            this.pathwayStep = pathwayStep;
            this.issue = issue;
            IconText = AppHelper.GetIconText(pathwayStep.IconType);

            if (string.IsNullOrEmpty(pathwayStep.IssueItemID) || issue == null)
            {
                if (!pathwayStep.HasMultipleProducts)
                {
                    PathwayProduct pathwayProduct = pathwayStep.PathwayProductList.FirstOrDefault();
                    if (pathwayProduct != null)
                    {
                        ProductType = pathwayProduct.ProductType;
                    }
                }
            }
            else
            {
                // IssueItemID is set only in this branch and stays null otherwise.
                this.IssueItemID = pathwayStep.IssueItemID;
                this.ChatViewModel = App.Current.IssueManager.GetChatViewModel(pathwayStep.IssueItemID);

                // The booking, form, conversation and invitation-letter lists are read without
                // null checks. The EP, drop-in, contract and pregnancy lists use ?. and are
                // skipped when null.
                IssueItemBooking issueItemBooking = issue.IssueItemBookingList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemBooking != null)
                {
                    ProductType = 1;
                    // The booking's virtual flag and source time-type name select the icon,
                    // replacing the one derived from IconType.
                    TimeTypeMap timeTypeMap = AppHelper.GetTimeTypeMap(issueItemBooking.Booking.IsVirtual, issueItemBooking.Booking.SourceTimeTypeName);
                    IconText = timeTypeMap.Icon;
                    IssueItemBooking = issueItemBooking;
                }

                IssueItemForm issueItemForm = issue.IssueItemFormList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemForm != null)
                {
                    ProductType = 2;
                    if (issueItemForm.UnitID != null)
                    {
                        // This subscription needs the chat fetched above to be non-null. Each chat
                        // property change raises NotifyContent and ShowNotify so the badge
                        // refreshes.
                        this.ChatViewModel.PropertyChanged += (x, y) => { UpdateNotify(); };
                    }
                }

                IssueItemConversation2 issueItemConversation2 = issue.IssueItemConversation2List.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemConversation2 != null)
                {
                    ProductType = 4;
                    this.ChatViewModel.PropertyChanged += (x, y) => { UpdateNotify(); };
                }

                IssueItemInvitationLetter issueItemInvitationLetter = issue.IssueItemInvitationLetterList.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemInvitationLetter != null)
                {
                    ProductType = 3;
                    IssueItemInvitationLetter = issueItemInvitationLetter;
                }

                // EP IDs are compared as strings via ToString, unlike the other lists.
                IssueItemEP issueItemEp = issue.IssueItemEPList?.FirstOrDefault(m => m.IssueItemID.ToString() == pathwayStep.IssueItemID);
                if (issueItemEp != null)
                {
                    ProductType = 5;
                    IssueItemEP = issueItemEp;
                }

                IssueItemDropIn issueItemDropIn = issue.IssueItemDropInList?.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemDropIn != null)
                {
                    this.ProductType = 9;
                    this.IssueItemDropIn = issueItemDropIn;
                }

                IssueItemContract issueItemContract = issue.IssueItemContractList?.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemContract != null)
                {
                    this.ProductType = 10;
                    this.IssueItemContract = issueItemContract;
                }

                IssueItemPregnancy issueItemPregnancy = issue.IssueItemPregnancyList?.FirstOrDefault(m => m.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemPregnancy != null)
                {
                    ProductType = 12;
                    IssueItemPregnancy = issueItemPregnancy;
                }
            }
        }

        public string IssueItemID { get; private set; }

        /// <summary>
        /// False only for forms (2) and conversations (4), whose badge comes from the chat rather
        /// than from an item.
        /// </summary>
        public bool ProductUsesChatIcon
        {
            get
            {
                return ProductType != 2 && ProductType != 4;
            }
        }

        /// <summary>
        /// Raises only the two badge properties. Labels, colors and StepIsOngoing are not re-raised
        /// here.
        /// </summary>
        private void UpdateNotify()
        {
            OnPropertyChanged(nameof(NotifyContent));
            OnPropertyChanged(nameof(ShowNotify));
        }

        /// <summary>
        /// Both bounds are inclusive, and each side compares against local DateTime.Now read
        /// separately.
        /// </summary>
        private bool IsMeetingOngoing(Booking booking)
        {
            return booking.StartTime <= DateTime.Now && booking.EndTime >= DateTime.Now;
        }
    }
}
