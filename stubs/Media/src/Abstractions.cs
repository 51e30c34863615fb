// Stand-in for Xam.Plugin.Media's abstractions: the media service, the options a caller passes and the
// photo file it gets back.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }

    public enum PhotoSize
    {
        Full,
        Custom,
        MaxWidthHeight,
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>The longest side the photo may have; larger photos are scaled down (with PhotoSize Custom or MaxWidthHeight).</summary>
        public int? MaxWidthHeight { get; set; }

        /// <summary>JPEG quality 0-100; below 100 the photo is re-encoded.</summary>
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        /// <summary>Whether the camera also keeps the photo in the phone's album (the app asks it not to).</summary>
        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>The photo as stored for upload: it is written upright when it is taken, so this is the file itself.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return File.OpenRead(Path);
        }
    }
}
