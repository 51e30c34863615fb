/*
 * Builds the list view for one cancelled issue. The constructor stores the given texts, chat grid
 * and notification info, and wraps the tap action in a command. It then loads the XAML, adds a
 * badge when there is notification info, and binds the view to itself so the XAML reads these
 * properties. VoiceOverName builds the screen-reader label on each read.
 */
using System;
using System.Windows.Input;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelledIssueItem : ContentView
    {
        private readonly DateTime _dateTime;
        public CancelledIssueItem(string iconText, string title, DateTime dateTime, string statusText, Grid chatGrid, Action onTapAction, NotifyInfoObject notifyInfo)
        {
            _dateTime = dateTime;
            IconText = iconText;
            Title = title;
            StatusText = statusText;
            ChatGrid = chatGrid;
            NotifyInfo = notifyInfo;
            OnTapCommand = new Command(() => onTapAction.Invoke(), () => true);

            // Must run before the badge is added, because theGrid is created here.
            InitializeComponent();

            if (notifyInfo != null)
            {
                var notifyBadge = new NotifyBadge() 
                { 
                    Text = notifyInfo.NotifyContent, 
                    BadgeSize = 16 
                };
                // The badge goes into row 0, column 0 of theGrid, on top of whatever the XAML
                // already placed there.
                theGrid.Children.Add(notifyBadge, 0, 0);
            }
            
            // Set last, so bindings resolve against properties that already have their values.
            BindingContext = this;
        }

        public string IconText { get; }
        public string Title { get; }
        public string DateTimeFormatted => AppHelper.FormatDateTimeBooking(_dateTime);
        public string StatusText { get; }
        public Grid ChatGrid { get; }
        public NotifyInfoObject NotifyInfo { get; }
        public string VoiceOverName
        {
            get
            {
                var chatVoiceOver = "";
                if (ChatGrid != null && ChatGrid.IsVisible)
                {
                    // This cast throws InvalidCastException if the Grid passed in is not a
                    // ChatGrid.
                    var chatViewModel = ((ChatGrid)ChatGrid).GetChatViewModel();
                    if (chatViewModel.AnyUnreadMessages)
                    {
                        chatVoiceOver = $"Det finns en tillhörande chatt med {chatViewModel.UnreadByResidentCount} olästa meddelanden.";
                    }
                    else
                    {
                        chatVoiceOver = "Det finns en tillhörande chatt.";
                    }
                }
                
                // When NotifyInfo is null, the label starts with a single space.
                return $"{NotifyInfo?.VoiceOverName} {Title} {DateTimeFormatted} {StatusText}. {chatVoiceOver}";
            }
        }

        public ICommand OnTapCommand { get;  }
    }
}
