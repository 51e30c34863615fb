/*
 * Handles chat refreshes and message sending for the chat view. OnChatUpdated reacts to a chat
 * change by refreshing bindings and send state and scrolling to the end, and it marks messages
 * read only while the view is active. SendMessage checks the reentry flag, reply permission and
 * attachment uploads before anything is sent, then calls SendMessageCore. After a send that
 * succeeds or finds the chat closed, it clears the input and notifies the issue manager.
 */
using _WELVOTRO.MobileCommon;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using App2.Managers;
using System.ComponentModel;
using App2.ViewModels;
using System;
using App2.Helpers;
using System.Linq;
using System.Threading.Tasks;

namespace App2.Views
{
    public partial class ChatView : ContentView, INotifyPropertyChanged
    {
        async void OnChatUpdated()
        {
            // Passing null tells listeners that every property may have changed, so all bindings
            // re-read their values.
            OnPropertyChanged(null);

            if (_chatManager.ChatViewModel.ChatExists)
            {
                // Once the chat has a close time no more messages can be sent, so pending text and
                // attachments are dropped.
                if (_chatManager.ChatViewModel.ChatClosedDateTime.HasValue)
                {
                    messageEditor.Text = "";
                    AttachedFileViewModelObservableCollection.Clear();
                }

                SetSendMessageState();
                await MessageListScrollTo(ScrollToPosition.End, true);

                // Updates that arrive while the view is inactive are left unread.
                if (_isActive)
                {
                    await SetAllMessagesRead();
                }
            }
        }

        bool IsCurrentIssueItemBooking(IssueItemBooking x) => x.IssueItemID == _chatManager.ChatViewModel.IssueItemID;
        bool IsCurrentIssueItemDropIn(IssueItemDropIn x) => x.IssueItemID == _chatManager.ChatViewModel.IssueItemID;

        async Task SendMessage()
        {
            // The _isSending flag turns a second call, such as a double tap, into a no-op while a
            // send is in progress.
            if (_isSending)
            {
                return;
            }

            if (!CanReply)
            {
                var reason = ChatViewModel?.GroupMeetingID.HasValue == true
                    ? "Meddelanden kan endast skickas under pågående gruppmöte."
                    : "Chatten har stängts av vården.";
                await Application.Current.MainPage.DisplayAlert("Kunde inte skicka meddelandet", reason, "OK");
                messageEditor.Text = "";
                SetSendMessageState();
                return;
            }

            var text = messageEditor.Text;

            // One attachment with an empty FileGUID blocks the whole send, and the text is kept.
            if (AttachedFileViewModelObservableCollection.Any(x => string.IsNullOrEmpty(x.FileGUID)))
            {
                await Application.Current.MainPage.DisplayAlert("Kunde inte skicka meddelandet", "Alla bilder har inte laddats upp.", "OK");
                return;
            }

            SetSendingStatus(true);

            var (success, chatClosed, response) = await SendMessageCore(text);

            if (await ServiceClient.IsLoggedOut(response))
            {
                return;
            }

            // A closed chat gets the same cleanup as a success, and the issue manager is notified.
            // Only then is the closed-chat alert shown instead of scrolling.
            if (success | chatClosed)
            {
                messageEditor.Text = "";
                ResetAttachments();
                await App.Current.IssueManager.HandleChatEvent(_chatManager.ChatViewModel.IssueItemID, _chatManager.ChatViewModel.IssueID, false, _chatManager.ChatViewModel.GroupMeetingID);
                SetSendingStatus(false);

                if (chatClosed)
                {
                    await Application.Current.MainPage.DisplayAlert("Kunde inte skicka meddelandet", "Chatten har stängts av vården.", "OK");
                }
                else
                {
                    await MessageListScrollTo(ScrollToPosition.End, true);
                }
            }
            else
            {
                // On failure the text and attachments stay in place so the user can retry, and
                // ServiceClient handles reporting the error.
                SetSendingStatus(false);
                await ServiceClient.HandleGeneralError(response.Result, null);
            }
        }
    }
}
