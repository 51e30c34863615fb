// Stand-in for Xamarin.Essentials' Share: hands a file to the phone's share sheet, which keeps what was
// shared (StandIn.Phone.Shared).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            global::StandIn.Phone.Shared.Add((request.Title, request.File.FullPath));
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        internal string FullPath { get; }
    }
}
