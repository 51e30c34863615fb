using System;
using App2.ViewModels;
using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// The chat icon of an issue item, with a badge counting the messages the resident has not
    /// read. It is shown only while the item has a chat, and a tap hands the chat's view model to
    /// openChat.
    /// </summary>
    public class ChatGrid : Grid
    {
        private readonly ChatViewModel chatViewModel;
        private readonly NotifyBadge notifyBadge;

        public ChatGrid(string issueItemID, Action<ChatViewModel> openChat)
        {
            // The view model is the one IssueManager keeps for the item, so a message fetched later
            // updates this icon too.
            chatViewModel = App.Current.IssueManager.GetChatViewModel(issueItemID);

            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            VerticalOptions = LayoutOptions.Center;

            var icon = new Label
            {
                Text = "\uF086",
                FontFamily = "FASolid",
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["Primary"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 5, 0)
            };
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            Children.Add(icon);

            // Added after the icon so it is drawn over its top right corner.
            notifyBadge = new NotifyBadge { BadgeSize = 16 };
            Children.Add(notifyBadge);

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => openChat(chatViewModel))
            });

            chatViewModel.PropertyChanged += (sender, e) => Device.BeginInvokeOnMainThread(Update);
            Update();
        }

        public ChatViewModel GetChatViewModel()
        {
            return chatViewModel;
        }

        private void Update()
        {
            IsVisible = chatViewModel.ChatExists;
            notifyBadge.Text = chatViewModel.UnreadByResidentCount.ToString();
            notifyBadge.IsVisible = chatViewModel.AnyUnreadMessages;
        }
    }
}
