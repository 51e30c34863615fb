/*
 * A chat attachment view for a video meeting invitation: it shows a start-video action and opens
 * the meeting when tapped. The control is its own binding context. Its computed properties
 * (openability, expiration text, accessibility texts) derive from four bindable inputs: the chat,
 * the message, the link permission flag and the issue. Every input setter raises PropertyChanged
 * with a null name, so bindings re-read all the computed values. A tap checks openability and
 * permissions, obtains a session id for the issue if it has none, fetches login criteria from the
 * service and pushes the meeting page.
 */
namespace App2.Views
{
    using System;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using _WELVOTRO.MobileCommon;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AttachmentStartVideoItem : Xamarin.Forms.ContentView, System.ComponentModel.INotifyPropertyChanged
    {
        
        public AttachmentStartVideoItem()
        {
            this.InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, not against a
            // context inherited from the parent.
            this.BindingContext = this;
        }
        
        /// <summary>
        /// All conditions must hold: a chat exists and is not closed, a message exists, its saved
        /// timestamp passes both AppHelper time checks, and video links are allowed.
        /// </summary>
        public bool CanBeOpened
        {
            get
            {
                if ((this.ChatViewModel == null))
                {
                    return false;
                }
                // A null message short-circuits to false before the timestamp is read, so the
                // AppHelper checks never see a missing message.
                var hideArrayIsEnabledVariable = (this.ChatMessageViewModel != null) && (AppHelper.NowIsGreaterThanMinTime(this.ChatMessageViewModel.SavedTimestamp) && AppHelper.NowIsLessThanMaxTime(this.ChatMessageViewModel.SavedTimestamp));
                return this.CanOpenVideoLinks && !this.ChatViewModel.ChatClosedDateTime.HasValue && hideArrayIsEnabledVariable;
            }
        }
        
        public Xamarin.Forms.FormattedString ActionLabelFormattedText
        {
            get
            {
                // A new FormattedString is built on each read: an icon span in the FASolid font, a
                // space, then the label, all white.
                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span {Text = AppHelper.GetIconLabel(true), TextColor = Color.White, FontFamily = "FASolid"});
                formattedString.Spans.Add(new Span {Text = " ", TextColor = Color.White});
                formattedString.Spans.Add(new Span {Text = "Starta video", TextColor = Color.White});            
                return formattedString;
            }
        }
        
        public string ExpirationText
        {
            get
            {
                // The setting is read before the null check, so App.Current.Settings is accessed
                // even when the method returns an empty string.
                var AvailableMinutes = App.Current.Settings.VirtualMeetingAvailableWithinMinutesBeforeAndAfter;
                if ((this.ChatMessageViewModel == null))
                {
                    return "";
                }
                // The remaining time is counted from the saved timestamp plus the configured
                // minutes. Example: 15 minutes, saved at 10:00, now 10:07:30 gives a deadline of
                // 10:15 and 7.5 minutes left, which floors to 7. After 10:15 the count stays 0.
                var timestamp = this.ChatMessageViewModel.SavedTimestamp.AddMinutes(AvailableMinutes);
                double expirationMinutes = 0;
                if (timestamp > DateTime.Now)
                {
                    expirationMinutes = Math.Floor((timestamp - DateTime.Now).TotalMinutes);
                }
                return $"Gäller i {expirationMinutes} minuter";
            }
        }
        
        public string VoiceOverName
        {
            get
            {
                var returnValue = "Bifogad videomötesinbjudan.";
                // The remaining time is appended only while the invitation can be opened, so a
                // disabled item does not announce a countdown.
                if (this.CanBeOpened)
                {
                    returnValue += " " + this.ExpirationText;
                }
                return returnValue;
            }
        }
        
        public string VoiceOverHelpText
        {
            get
            {
                if (!this.CanBeOpened)
                {
                    return "Inaktiv knapp";
                }
                else
                {
                    return "Tryck för att starta video";
                }
            }
        }
        
        /// <summary>
        /// Each bindable property defaults to one-way binding. Its change handler routes the new
        /// value back through the CLR setter, so changes made through bindings also raise the
        /// all-properties notification.
        /// </summary>
        public static BindableProperty ChatViewModelProperty = BindableProperty.Create(nameof(ChatViewModel), typeof(ViewModels.ChatViewModel), typeof(AttachmentStartVideoItem), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleChatViewModelPropertyChanged);
        
        public App2.ViewModels.ChatViewModel ChatViewModel
        {
            get
            {
                return ((App2.ViewModels.ChatViewModel)(this.GetValue(AttachmentStartVideoItem.ChatViewModelProperty)));
            }
            set
            {
                this.SetValue(AttachmentStartVideoItem.ChatViewModelProperty, value);
                // A null property name tells listeners that every property may have changed.
                // Computed getters such as CanBeOpened and ExpirationText have no notifications of
                // their own and depend on this.
                this.OnPropertyChanged(null);
            }
        }
        
        public static BindableProperty CanOpenVideoLinksProperty = BindableProperty.Create(nameof(CanOpenVideoLinks), typeof(bool), typeof(AttachmentStartVideoItem), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleCanOpenVideoLinksPropertyChanged);

        public bool CanOpenVideoLinks
        {
            get
            {
                return ((bool)(this.GetValue(AttachmentStartVideoItem.CanOpenVideoLinksProperty)));
            }
            set
            {
                this.SetValue(AttachmentStartVideoItem.CanOpenVideoLinksProperty, value);
                this.OnPropertyChanged(null);
            }
        }
        
        public static BindableProperty IssueProperty = BindableProperty.Create(nameof(Issue), typeof(_WELVOTRO.MobileCommon.Issue), typeof(AttachmentStartVideoItem), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleIssuePropertyChanged);

        public _WELVOTRO.MobileCommon.Issue Issue
        {
            get
            {
                return ((_WELVOTRO.MobileCommon.Issue)(this.GetValue(AttachmentStartVideoItem.IssueProperty)));
            }
            set
            {
                this.SetValue(AttachmentStartVideoItem.IssueProperty, value);
                this.OnPropertyChanged(null);
            }
        }

        public static BindableProperty ChatMessageViewModelProperty = BindableProperty.Create(nameof(ChatMessageViewModel), typeof(ViewModels.ChatMessageViewModel), typeof(AttachmentStartVideoItem), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandleChatMessageViewModelPropertyChanged);
        
        public App2.ViewModels.ChatMessageViewModel ChatMessageViewModel
        {
            get
            {
                return ((App2.ViewModels.ChatMessageViewModel)(this.GetValue(AttachmentStartVideoItem.ChatMessageViewModelProperty)));
            }
            set
            {
                SetValue(AttachmentStartVideoItem.ChatMessageViewModelProperty, value);
                // The null check runs after SetValue, so it tests the value just stored.
                if (this.ChatMessageViewModel != null)
                {
                    // Any change on the message view model, for example its saved timestamp, is
                    // forwarded as an all-properties change so the computed texts refresh.
                    this.ChatMessageViewModel.PropertyChanged += (x, y) => this.OnPropertyChanged(null);
                }
                this.OnPropertyChanged(null);
            }
        }
        
        private static void HandleChatViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = ((AttachmentStartVideoItem)(bindable));            
            // SetValue in the setter stores the same value again and then raises PropertyChanged
            // with a null name.
            current.ChatViewModel = ((ViewModels.ChatViewModel)(newValue));
        }

        private static void HandleCanOpenVideoLinksPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = ((AttachmentStartVideoItem)(bindable));            
            current.CanOpenVideoLinks = ((bool)(newValue));
        }
        
        private static void HandleIssuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = ((AttachmentStartVideoItem)(bindable));            
            current.Issue = ((_WELVOTRO.MobileCommon.Issue)(newValue));
        }

        private static void HandleChatMessageViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = ((AttachmentStartVideoItem)(bindable));            
            current.ChatMessageViewModel = ((ViewModels.ChatMessageViewModel)(newValue));
        }

        private async void ActionClicked(System.Object sender, System.EventArgs e)
        {
            // The && short-circuits, so the permission check is awaited only when the item can be
            // opened.
            var check = this.CanBeOpened && await AppHelper.CheckVideoMeetingPermissions();
            if (check)
            {
                await this.StartVideo();
            }
        }
        
        private async System.Threading.Tasks.Task StartVideo()
        {
            // The session id is requested only when the issue lacks one, and it is stored on the
            // issue so later taps reuse it.
            if (string.IsNullOrWhiteSpace(this.Issue.OpenTokenSessionID))
            {
                try
                {
                    GetOpenTokenSessionIDRequest request = new GetOpenTokenSessionIDRequest {IssueID = this.Issue.IssueID};
                    GetOpenTokenSessionIDResponse response = await ServiceClient.Post<GetOpenTokenSessionIDResponse, GetOpenTokenSessionIDRequest>("GetOpenTokenSessionID", request);
                    if (ServiceClient.IsOk(response))
                    {
                        this.Issue.OpenTokenSessionID = response.OpenTokenSessionID;
                    }
                }
                catch (System.Exception)
                {
                }
            }

            // This check catches both a non-OK response and an exception from the request above,
            // because in either case the id is still blank.
            if (string.IsNullOrWhiteSpace(this.Issue.OpenTokenSessionID))
            {
                await App.Current.MainPage.DisplayAlert("Kan inte starta videomöte (mötes-id saknas).", null, "OK");
                return;
            }

            try
            {
                // The request reuses the session id obtained or already present above and marks
                // the meeting as not a group meeting.
                GetOpenTokenLoginCriteriaRequest request = new GetOpenTokenLoginCriteriaRequest
                {
                    OpenTokSessionID = this.Issue.OpenTokenSessionID,
                    IsGroupMeeting = false
                };

                GetOpenTokenLoginCriteriaResponse resp = await ServiceClient.Post<GetOpenTokenLoginCriteriaResponse, GetOpenTokenLoginCriteriaRequest>("GetOpenTokenLoginCriteria2", request);

                // A logged-out response ends the method before the general error handling below is
                // reached.
                if (await ServiceClient.IsLoggedOut(resp))
                {
                    return;
                }

                if (!ServiceClient.IsOk(resp))
                {
                    await ServiceClient.HandleGeneralError(resp.Result);
                    return;
                }
                
                // The page receives the API key as a string, the session id, the token, the
                // current time and the chat view model.
                await this.Navigation.PushAsyncSingle(new VideoMeetingPage(resp.OpenTokenLoginCriteria.ApiKey.ToString(), this.Issue.OpenTokenSessionID, resp.OpenTokenLoginCriteria.Token, DateTime.Now, this.ChatViewModel), true);

            }
            catch (Exception)
            { }
        }
        
        /// <summary>
        /// The class lists INotifyPropertyChanged again in its base list, so the interface maps to
        /// this new event, not to the one it hides on BindableObject.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call keeps notifying Xamarin's binding system. The invocation below raises
            // the separate event, which interface subscribers hold.
            base.OnPropertyChanged(propertyName);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
