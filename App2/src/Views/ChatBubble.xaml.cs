/*
 * Displays one chat message as a bubble whose layout, colors and text all come from computed
 * properties over the bound message view model and the available width. The view is its own
 * binding context, so its XAML binds straight to those getters. Most getters tolerate a missing
 * view model and branch on IsOutbound to choose alignment, margins, colors and text. Assigning
 * ChatMessageViewModel through its CLR setter posts a change notification with a null name on the
 * main thread, so every computed property is read again. The other bindable properties only store
 * their values.
 */
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using App2.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatBubble : ContentView, INotifyPropertyChanged
	{
		private const double chatBubbleIndentation = 100;

		public ChatBubble()
		{
			InitializeComponent();

			// Binding to this lets the XAML reach the computed properties directly; a
			// BindingContext assigned from outside would point those bindings at another object.
			BindingContext = this;
		}

        public bool IsAllDataLoaded
        {
            get
            {
                // True once a message view model is bound; before that, the message-derived
                // getters return empty strings, false or null.
                return ChatMessageViewModel != null;
            }
        }

        public double ImageWidth
        {
            get
            {
                // Leaves room for the fixed indentation on one side, e.g. AvailableWidth 400 gives
                // 300.
                return this.AvailableWidth - chatBubbleIndentation;
            }
        }

        public double ImageHeight
        {
            get
            {
                // Keeps a 4:3 aspect ratio, e.g. width 300 gives height 225.
                return 0.75 * this.ImageWidth;
            }
        }

        public List<ChatMessageAttachment> ChatMessageAttachmentList
        {
            get
            {
                return ChatMessageViewModel?.ChatMessageAttachmentList;
            }
        }

        public Thickness ContentStackLayoutPadding
        {
            get
            {
                // Bubbles with attachments, and all inbound bubbles, get a 1-unit inset on three
                // sides; outbound text-only bubbles get vertical padding only.
                if (this.AnyAttachments || !this.IsOutbound)
                {
                    return new Thickness(1, 1, 1, 10);
                }
                else
                {
                    return new Thickness(0, 3, 0, 12);
                }
            }
        }

        private bool AnyAttachments
        {
            get
            {
                // A null view model or null list makes the lifted comparison null > 0, which is
                // false.
                return this.ChatMessageViewModel?.ChatMessageAttachmentList?.Count > 0;
            }
        }

        public bool DoDisplayDate
        {
            get
            {
                // The date shows in two cases: a message flagged as a new date that is not the
                // first message, or the first message whose saved date differs from
                // AttachmentSavedDateTime's date. If AttachmentSavedDateTime is null, null
                // compares unequal to any date, so the first message shows its date.
                return (this.ChatMessageViewModel != null) ? ((this.ChatMessageViewModel.IsNewDate && !ChatMessageViewModel.IsFirstMessage) || ((this.AttachmentSavedDateTime?.Date != this.ChatMessageViewModel.SavedTimestamp.Date) && ChatMessageViewModel.IsFirstMessage)) : false;
            }
        }

        public string SentDateText
        {
            get
            {
                if (this.ChatMessageViewModel == null)
                {
                    return "";
                }
                return AppHelper.FormatDateTimeChat(this.ChatMessageViewModel.SavedTimestamp, false);
            }
        }

        public string VoiceOverText
        {
            get
            {
                // Builds the screen-reader text. Outbound messages use a fixed label in place of
                // the sender, followed by the message and the time. A null TimeText concatenates
                // as empty.
                return ((this.IsOutbound) ? "Ditt meddelande" : this.SenderText) + " " + this.MessageText + " " + this.TimeText;
            }
        }

        private string MessageText
        {
            get
            {
                return this.ChatMessageViewModel?.MessageText ?? "";
            }
        }

        public bool MessageTextIsVisible
        {
            get
            {
                bool theVisibility = !String.IsNullOrWhiteSpace(this.MessageText);

                return theVisibility;
            }
        }
        public FormattedString MessageFormattedText
        {
            get
            {
                // The third color passed to the hyperlink formatter is white on outbound bubbles,
                // otherwise the LinkTextColor resource; the cast throws if that resource is
                // missing or not a Color.
                var newLineColor = this.IsOutbound ? Color.White : (Color)Application.Current.Resources["LinkTextColor"];
                return AppHelper.FormatStringWithHyperLinks(this.MessageText, this.TextColor, newLineColor);
            }
        }

        public Thickness FrameMargin
        {
            get
            {
                // Pushes the bubble 100 units away from the opposite edge, with 22 units below.
                // Outbound gets a left margin of 100; inbound gets a right margin of 100.
                return new Thickness(this.IsOutbound ? chatBubbleIndentation : 0, 0, this.IsOutbound ? 0 : chatBubbleIndentation, 22);
            }
        }

        public string SenderText
        {
            get
            {
                var theResult = "";

                // Outbound messages have no sender label. Only the Customer and Association roles
                // produce text; any other role leaves it empty.
                if (this.ChatMessageViewModel != null && this.IsOutbound == false)
                {
                    switch (this.ChatMessageViewModel.CreatedByInfo.CreatedByInfoRole)
                    {
                        case (int)CreatedByInfo.RoleType.Customer:
                            theResult = this.ChatMessageViewModel.CreatedByInfo.FirstName;
                            break;
                        case (int)CreatedByInfo.RoleType.Association:
                            // Trim drops the stray space when the first or last name is empty.
                            theResult = (this.ChatMessageViewModel.CreatedByInfo.FirstName + " " + this.ChatMessageViewModel.CreatedByInfo.LastName).Trim();
                            // Looks up the unit name in the app-wide unit list by UnitID. With no
                            // ID, or no matching unit, no suffix is added. For example, names "A"
                            // and "B" with unit "X" give "A B, X".
                            var theUnitName = this.ChatMessageViewModel.UnitID.HasValue ? App.Current.UnitList.Find(m => m.UnitID == this.ChatMessageViewModel.UnitID)?.UnitName : "";

                            if (!String.IsNullOrWhiteSpace(theUnitName))
                            {
                                theResult += ", " + theUnitName;
                            }
                            break;
                    }

                }

                return theResult;
            }
        }

        public LayoutOptions BubbleHorizontalOptions
        {
            get
            {
                return this.IsOutbound ? LayoutOptions.End : LayoutOptions.Start;
            }
        }

        public string BubbleArrowText
        {
            get
            {
                return this.IsOutbound ? "\uF0D9" : "\uF0DA";
            }
        }

        public Color BubbleColor
        {
            get
            {
                // Both resource casts throw if the key is missing or is not a Color.
                return this.IsOutbound ? (Color)Application.Current.Resources["Primary"] : (Color)Application.Current.Resources["MediumBackgroundColor"];
            }
        }

        public Color TextColor
        {
            get
            {
                return this.IsOutbound ? Color.White : Color.Black;
            }
        }

        public string TimeText
        {
            get
            {
                // Null when no view model is bound; otherwise 24-hour hours and minutes, e.g.
                // 14:05.
                return this.ChatMessageViewModel?.SavedTimestamp.ToString("HH:mm");
            }
        }

        public bool IsOutbound
        {
            get
            {
                // A null view model makes the lifted comparison false, so an unbound bubble
                // renders as inbound.
                return (this.ChatMessageViewModel?.CreatedByInfo.CreatedByInfoRole == (int)CreatedByInfo.RoleType.User);
            }
        }

        /// <summary>
        /// The property-changed callback feeds each new value back through the CLR setter, so
        /// changes from bindings also trigger the full refresh.
        /// </summary>
        public static BindableProperty ChatMessageViewModelProperty =
            BindableProperty.Create("ChatMessageViewModel", typeof(ChatMessageViewModel), typeof(ChatBubble), null, BindingMode.TwoWay, propertyChanged: HandleChatMessageViewModelPropertyChanged);

        public ChatMessageViewModel ChatMessageViewModel
        {
            get { return (ChatMessageViewModel)GetValue(ChatMessageViewModelProperty); }
            set
            {
                SetValue(ChatMessageViewModelProperty, value);
                // A null property name tells bindings that every property may have changed, so all
                // computed getters re-evaluate. The call is posted to the main thread so the
                // refresh runs on the UI thread.
                Device.BeginInvokeOnMainThread(() => OnPropertyChanged(null));
            }
        }
        private static void HandleChatMessageViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubble viewCell = (ChatBubble)bindable;
            // Setting the value that is already stored makes SetValue raise no further change,
            // which ends the round trip between callback and setter.
            viewCell.ChatMessageViewModel = (ChatMessageViewModel)newValue;
        }

        public static BindableProperty AttachmentSavedDateTimeProperty =
            BindableProperty.Create("AttachmentSavedDateTime", typeof(DateTime?), typeof(ChatBubble), null, BindingMode.TwoWay, propertyChanged: HandleAttachmentSavedDateTimePropertyChanged);

        public DateTime? AttachmentSavedDateTime
        {
            get { return (DateTime?)GetValue(AttachmentSavedDateTimeProperty); }
            set
            {
                SetValue(AttachmentSavedDateTimeProperty, value);
            }
        }
        private static void HandleAttachmentSavedDateTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubble viewCell = (ChatBubble)bindable;
            viewCell.AttachmentSavedDateTime = (DateTime?)newValue;
        }

        /// <summary>
        /// ImageWidth and ImageHeight are derived from this width.
        /// </summary>
        public static BindableProperty AvailableWidthProperty =
            BindableProperty.Create("AvailableWidth", typeof(double), typeof(ChatBubble), null, BindingMode.TwoWay, propertyChanged: HandleAvailableWidthPropertyChanged);

        public double AvailableWidth
        {
            get { return (double)GetValue(AvailableWidthProperty); }
            set
            {
                SetValue(AvailableWidthProperty, value);
            }
        }
        private static void HandleAvailableWidthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubble viewCell = (ChatBubble)bindable;
            // Same pattern as the other callbacks: the value re-enters the setter, and because it
            // is unchanged nothing more happens.
            viewCell.AvailableWidth = (double)newValue;
        }

        public static BindableProperty CanOpenVideoLinksProperty =
            BindableProperty.Create("CanOpenVideoLinks", typeof(bool), typeof(ChatBubble), null, BindingMode.TwoWay, propertyChanged: HandleCanOpenVideoLinksPropertyChanged);

        public bool CanOpenVideoLinks
        {
            get { return (bool)GetValue(CanOpenVideoLinksProperty); }
            set
            {
                SetValue(CanOpenVideoLinksProperty, value);
            }
        }
        private static void HandleCanOpenVideoLinksPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubble viewCell = (ChatBubble)bindable;
            viewCell.CanOpenVideoLinks = (bool)newValue;
        }

       public static BindableProperty ChatViewModelProperty =
            BindableProperty.Create("ChatViewModel", typeof(ChatViewModel), typeof(ChatBubble), null, BindingMode.TwoWay, propertyChanged: HandleChatViewModelPropertyChanged);

        public ChatViewModel ChatViewModel
        {
            get { return (ChatViewModel)GetValue(ChatViewModelProperty); }
            set
            {
                SetValue(ChatViewModelProperty, value);
            }
        }
        private static void HandleChatViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubble viewCell = (ChatBubble)bindable;
            viewCell.ChatViewModel = (ChatViewModel)newValue;
        }

        public static BindableProperty IssueProperty =
            BindableProperty.Create("Issue", typeof(Issue), typeof(ChatBubble), null, BindingMode.TwoWay, propertyChanged: HandleIssuePropertyChanged);

        public Issue Issue
        {
            get { return (Issue)GetValue(IssueProperty); }
            set
            {
                SetValue(IssueProperty, value);
            }
        }
        private static void HandleIssuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubble viewCell = (ChatBubble)bindable;
            viewCell.Issue = (Issue)newValue;
        }

        /// <summary>
        /// A separate event from the one the base class already provides; OnPropertyChanged below
        /// raises both.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Raising after the base call keeps subscribers to this event in step with the
            // framework's own notification, including the null-name refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
