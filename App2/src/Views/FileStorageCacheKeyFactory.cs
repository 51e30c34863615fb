using FFImageLoading.Forms;
using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// Caches file storage pictures by their FileGUID, so a picture is downloaded once.
    /// </summary>
    public class FileStorageCacheKeyFactory : ICacheKeyFactory
    {
        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            return (imageSource as FileStorageImageSource)?.FileGuid;
        }
    }
}
