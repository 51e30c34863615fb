using MvvmHelpers;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace App2.ViewModels
{
    /// <summary>
    /// A picture attached to a chat message that is being written: shown while it uploads, and
    /// sent with the message by its FileGUID once the upload is done.
    /// </summary>
    public class AttachedFileViewModel : ObservableObject
    {
        private bool _startUploading;
        private int _progress;
        private bool _canBeDeleted;

        public int SortOrder { get; set; }
        public ImageSource Source { get; set; }
        public MediaFile Photo { get; set; }
        public int? AttachmentType { get; set; }

        /// <summary>
        /// Null until the upload has answered.
        /// </summary>
        public string FileGUID { get; set; }

        public bool StartUploading
        {
            get => _startUploading;
            set => SetProperty(ref _startUploading, value);
        }

        /// <summary>
        /// Upload progress in percent.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public bool CanBeDeleted
        {
            get => _canBeDeleted;
            set => SetProperty(ref _canBeDeleted, value);
        }
    }
}
