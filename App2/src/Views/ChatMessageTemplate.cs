namespace App2.Views
{
    /// <summary>
    /// The item template of ChatView's message list: one chat bubble per message.
    /// </summary>
    public class ChatMessageTemplate
    {
        public ChatView root;
        public object[] parentValues;

        public object LoadDataTemplate()
        {
            return root.CreateChatBubbleTemplate().CreateContent();
        }
    }
}
