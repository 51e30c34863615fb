namespace App2.EventTypes
{
    /// <summary>
    /// A message was written in the chat of an issue item. The IDs come as strings.
    /// </summary>
    public class ChatMessageCreated
    {
        public string IssueID { get; set; }

        public string IssueItemID { get; set; }
    }
}
