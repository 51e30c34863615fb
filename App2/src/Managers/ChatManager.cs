using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;

namespace App2.Managers
{
    /// <summary>
    /// Fetches and writes the chat of one issue item. The view model is the one IssueManager keeps
    /// for the item, so a fetched chat reaches every view showing it.
    /// </summary>
    public class ChatManager
    {
        public ChatManager(ChatViewModel chatViewModel)
        {
            ChatViewModel = chatViewModel;
        }

        public ChatManager(string issueItemID)
            : this(App.Current.IssueManager.GetChatViewModel(issueItemID))
        {
        }

        public ChatViewModel ChatViewModel { get; private set; }

        public Issue Issue => App.Current.IssueManager.IssueList.FirstOrDefault(x => x.IssueID == ChatViewModel.IssueID);

        /// <summary>
        /// Asks only for the messages after the newest one already shown (-1 when none is).
        /// </summary>
        public async Task<GetChatResponse> GetChatResponse()
        {
            var getChatRequest = new GetChatRequest
            {
                IssueItemID = int.Parse(ChatViewModel.IssueItemID),
                IssueID = ChatViewModel.IssueID,
                LastFetchedChatMessageID = ChatViewModel.ChatMessageViewModelObservableCollection.Select(m => m.ChatMessageID).DefaultIfEmpty(-1).Max(),
                GroupMeetingID = ChatViewModel.GroupMeetingID
            };
            var response = await ServiceClient.Post<GetChatResponse, GetChatRequest>("GetChat", getChatRequest);
            if (ServiceClient.IsOk(response) && response.Chat != null)
            {
                ChatViewModel = App.Current.IssueManager.AddOrUpdateChat(response.Chat);
            }
            return response;
        }

        public AddChatMessageRequest MakeAddChatMessageRequest(string messageText, List<ChatMessageAttachment> chatMessageAttachmentList, bool isCreatedInVideoMeeting)
        {
            return new AddChatMessageRequest
            {
                IssueItemID = int.Parse(ChatViewModel.IssueItemID),
                MessageText = messageText,
                ChatMessageAttachmentList = chatMessageAttachmentList,
                IsCreatedInVideoMeeting = isCreatedInVideoMeeting,
                GroupMeetingID = ChatViewModel.GroupMeetingID
            };
        }
    }
}
