namespace App2.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CancelledIssueListItem : global::Xamarin.Forms.ContentView {
        
        private global::System.DateTime _dateTime;
        
        public CancelledIssueListItem(string iconText, string title, System.DateTime dateTime, string statusText, Xamarin.Forms.Grid chatGrid, NotifyInfoObject notifyInfo) {
            this._dateTime = dateTime;
            
            IconText = iconText;
            Title = title;
            StatusText = statusText;
            ChatGrid = chatGrid;
            NotifyInfo = notifyInfo;
            
            InitializeComponent();
            // The shared HomePagePadding resource must hold a double for these casts; it sets the
            // left and right margins, with 5 below.
            this.theGrid.Margin = new Thickness((double)Application.Current.Resources["HomePagePadding"], 0, (double)Application.Current.Resources["HomePagePadding"], 5);
            // Status label width grows 6 per character beyond 8 only for 9 or 10 characters: a
            // 10-character status gives 48 + 2 × 6 = 60, and 9 gives 54. Any other length, or a
            // null status, keeps 48.
            int minWidth = 48;
            if (statusText?.Length >= 9 && statusText?.Length <= 10) {
                minWidth += (statusText.Length - 8) * 6;
            }
            
            // A null chat grid counts as hidden.
            bool hasChatGrid = chatGrid?.IsVisible ?? false;
            
            // With no visible chat, the label shifts 7 left and widens by 7, so its right edge
            // stays put.
            statusLabel.Margin = new Thickness(hasChatGrid ? 0 : -7, 0, 0, 0);
            statusLabel.WidthRequest = minWidth + (hasChatGrid ? 0 : 7);
            
            if (notifyInfo != null) {
                var notifyBadge = new NotifyBadge() {
                    Text = notifyInfo.NotifyContent,
                    BadgeSize = 16,
                };
                // The badge sits in row 0, column 0 of the grid, over whatever the XAML places
                // there.
                theGrid.Children.Add(notifyBadge, 0, 0);
            }
            
            // The XAML binds to this view's own get-only properties, all assigned above.
            BindingContext = this;
        }
        
        public string IconText { get; }
        
        public string Title { get; }
        
        public string DateTimeFormatted {
            get {
                return AppHelper.FormatDateTimeBooking(_dateTime);
            }
        }
        
        public string StatusText { get; }
        
        public Xamarin.Forms.Grid ChatGrid { get; }
        
        public NotifyInfoObject NotifyInfo { get; }
        
        public string VoiceOverName {
            get {
                string chatInfo = "";
                if (ChatGrid != null && ChatGrid.IsVisible) {
                    // Expects the grid to be the app's ChatGrid type, which supplies the chat view
                    // model.
                    var chatViewModel = ((ChatGrid) ChatGrid).GetChatViewModel();
                    if (chatViewModel.AnyUnreadMessages) {
                        chatInfo = $"Det finns en tillhörande chatt med {chatViewModel.UnreadByResidentCount} olästa meddelanden.";
                    } else {
                        chatInfo = "Det finns en tillhörande chatt.";
                    }
                }
                
                // A null NotifyInfo adds nothing before the leading space; the chat sentence is
                // empty unless a chat is visible.
                return NotifyInfo?.VoiceOverName + " " + Title + " " + DateTimeFormatted + " " + StatusText + ". " + chatInfo;
            }
        }
    }
}
