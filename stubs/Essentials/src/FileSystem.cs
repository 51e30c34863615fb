// Stand-in for Xamarin.Essentials' FileSystem: the app package's own files (Android assets) as the
// phone holds them (StandIn.Phone.AssetsDirectory).
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            return Task.FromResult<Stream>(File.OpenRead(Path.Combine(global::StandIn.Phone.AssetsDirectory, filename)));
        }
    }
}
