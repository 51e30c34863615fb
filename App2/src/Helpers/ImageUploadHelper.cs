using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace App2.Helpers
{
    /// <summary>
    /// Takes or picks the photo a web page asks to attach; null when the device can't or the user
    /// backs out.
    /// </summary>
    public static class ImageUploadHelper
    {
        public static async Task<MediaFile> TakePhoto()
        {
            if (!await AppHelper.IsTakePhotoSupported())
            {
                return null;
            }

            return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { SaveToAlbum = false });
        }

        public static async Task<MediaFile> PickPhoto()
        {
            if (!await AppHelper.IsPickPhotoSupported())
            {
                return null;
            }

            return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
        }
    }
}
