/*
 * Couples an array of issues with a resident personal number.
 */
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    internal class UpdateIssueListRequest 
    {
        public Issue[] IssueList { get; set; }
        public string ResidentPersonalNumber { get; set; }
    }
}
