/*
 * Holds an integer issue ID paired with a string issue item ID.
 */
namespace App2.Views
{
    internal class ShowInvitationLetterRequest
    {
        public int IssueID { get; set; }
        public string IssueItemID { get; set; }
    }
}
