namespace App2.EventTypes
{
    /// <summary>
    /// A chat of an issue item was closed for replies. The IDs come as strings.
    /// </summary>
    public class ChatClosed
    {
        public string IssueID { get; set; }

        public string IssueItemID { get; set; }
    }
}
