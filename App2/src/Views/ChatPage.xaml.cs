using App2.Managers;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// The chat of one issue item; with a form manager the sent form is shown first in the chat.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        private readonly ChatView chatView;

        public ChatPage(ChatViewModel chatViewModel, FormManager formManager = null)
        {
            InitializeComponent();
            chatView = new ChatView(chatViewModel, true, true, true, true, formManager);
            Content = chatView;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            titleViewGrid.OnAppearing();
            await chatView.Activate();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid.OnDisappearing();
            chatView.DeActivate();
        }
    }
}
