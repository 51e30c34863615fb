/*
 * Groups a URL, file GUID, file name and an optional group meeting ID.
 */
namespace App2.Views
{
    internal class ShowPDFRequest
    {
        public string Url { get; set; }
        public string FileGUID { get; set; }
        public int? GroupMeetingID { get; set; }
        public string FileName { get; set; }
    }
}
