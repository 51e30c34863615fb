namespace App2.EventTypes
{
    /// <summary>
    /// A chat of an issue item was opened for replies. The IDs come as strings.
    /// </summary>
    public class ChatOpened
    {
        public string IssueID { get; set; }

        public string IssueItemID { get; set; }
    }
}
