namespace App2.EventTypes
{
    /// <summary>
    /// A message was written in the chat of a group meeting. The ID comes as a string.
    /// </summary>
    public class GroupChatMessageCreated
    {
        public string GroupMeetingID { get; set; }
    }
}
