// Stand-in for Xam.Plugin.Media's CrossMedia: the phone's camera and gallery. The photo is the file the
// phone hands over (StandIn.Phone.CameraPhoto / GalleryPhoto; none means the user backed out), copied
// into the app's pictures and scaled down and re-encoded as the options ask, with SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;
using StandIn;

namespace Plugin.Media
{
    /// <summary>
    /// Of the options only PhotoSize, MaxWidthHeight and CompressionQuality are read, and
    /// SaveToAlbum is ignored, unlike the plugin, which also puts the camera photo in the phone's
    /// album when it is true.
    /// </summary>
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PhoneMedia();

        private sealed class PhoneMedia : IMedia
        {
            public Task Initialize()
            {
                return Task.CompletedTask;
            }

            public bool IsCameraAvailable => Phone.HasCamera;

            public bool IsTakePhotoSupported => true;

            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (!Phone.HasCamera)
                {
                    throw new NotSupportedException("The phone has no camera.");
                }
                return Task.FromResult(Store(Phone.CameraPhoto, options));
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
            {
                return Task.FromResult(Store(Phone.GalleryPhoto, options));
            }

            private static MediaFile Store(string handedOver, PickMediaOptions options)
            {
                if (handedOver == null)
                {
                    return null;
                }
                var folder = System.IO.Path.Combine(Phone.DataDirectory, "Pictures");
                Directory.CreateDirectory(folder);
                var name = $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}";

                // Custom is limited by MaxWidthHeight here, unlike the plugin, which scales a
                // Custom photo by its CustomPhotoSize percentage.
                var limit = options.PhotoSize != PhotoSize.Full ? options.MaxWidthHeight : null;
                using (var bitmap = SKBitmap.Decode(handedOver))
                {
                    var scale = limit.HasValue ? Math.Min(1.0, (double)limit.Value / Math.Max(bitmap.Width, bitmap.Height)) : 1.0;
                    if (scale >= 1.0 && options.CompressionQuality >= 100)
                    {
                        var copy = System.IO.Path.Combine(folder, name + System.IO.Path.GetExtension(handedOver));
                        File.Copy(handedOver, copy);
                        return new MediaFile(copy);
                    }
                    var path = System.IO.Path.Combine(folder, name + ".jpg");
                    var info = new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
                    using (var resized = bitmap.Resize(info, SKFilterQuality.High))
                    using (var image = SKImage.FromBitmap(resized))
                    using (var data = image.Encode(SKEncodedImageFormat.Jpeg, options.CompressionQuality))
                    using (var file = File.Create(path))
                    {
                        data.SaveTo(file);
                    }
                    return new MediaFile(path);
                }
            }
        }
    }
}
