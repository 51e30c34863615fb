// Stand-in for the loading core of FFImageLoading: reads an image source's bytes (a download, a file or
// the source's own stream loader) and keeps them in memory under the source's cache key, so a source
// with a key is loaded once.
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading
{
    internal static class ImageService
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly ConcurrentDictionary<string, byte[]> Cache = new ConcurrentDictionary<string, byte[]>();

        internal static async Task<byte[]> LoadAsync(ImageSource source, string key)
        {
            key = key ?? (source as UriImageSource)?.Uri?.AbsoluteUri ?? (source as FileImageSource)?.File;
            if (key != null && Cache.TryGetValue(key, out var cached))
            {
                return cached;
            }
            byte[] bytes;
            switch (source)
            {
                case UriImageSource uriSource:
                    bytes = await Http.GetByteArrayAsync(uriSource.Uri);
                    break;
                case FileImageSource fileSource:
                    bytes = File.ReadAllBytes(fileSource.File);
                    break;
                case StreamImageSource streamSource:
                    using (var stream = await streamSource.Stream(CancellationToken.None))
                    using (var memory = new MemoryStream())
                    {
                        if (stream == null)
                        {
                            return null;
                        }
                        await stream.CopyToAsync(memory);
                        bytes = memory.ToArray();
                    }
                    break;
                default:
                    return null;
            }
            if (key != null)
            {
                Cache[key] = bytes;
            }
            return bytes;
        }
    }
}
