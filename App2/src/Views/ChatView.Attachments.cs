/*
 * Lets the user attach photos to a chat message. Tapping the attach label shows an action sheet,
 * asks for permission, then either takes or picks a photo, with quality and maximum size read from
 * the app settings. The photo is wrapped in an AttachedFileViewModel, added to the attachment
 * collection and flagged to start uploading. BeginUpload posts the photo stream to the service,
 * stores the returned file GUID, and keeps _isUploadingAttachment and SetSendMessageState in step
 * on every outcome. Adding, removing and clearing attachments each raise AnyAttachments and
 * refresh the send state.
 */
using MvvmHelpers;
using App2.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using _WELVOTRO.MobileCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    public partial class ChatView : ContentView, System.ComponentModel.INotifyPropertyChanged
    {
        #region Methods

        #region Event handlers
        async void attachPictureLabel_Tapped(object sender, System.EventArgs e)
        {
            // The action sheet returns the text of the chosen button, so the case labels below
            // must match the button texts exactly. Cancel or dismissal returns a value that
            // matches no case, so nothing happens.
            var action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Ladda upp bild", "Avbryt", null, "Starta kamera", "Välj från bibliotek");
            switch (action)
            {
                case "Starta kamera":
                    var cameraPermisionAllowed = await AppHelper.AskForCameraPermissions();
                    if (cameraPermisionAllowed) await TakePhoto();
                    break;
                case "Välj från bibliotek":
                    var filesPermissionAllowed = await AppHelper.AskForCameraPermissions();
                    if (filesPermissionAllowed) await PickPhoto();
                    break;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Falls back to 92 when the setting is missing, is not a number or lies outside 0–100. For
        /// example "80" gives 80, while "150" or "abc" gives 92.
        /// </summary>
        private int CompressionQualitySetting()
        {
            var defaultValue = 92;
            var valueString = AppHelper.ValueForKey(App.Current.Settings.SettingList, "QUESTIONIMAGEQUALITY", defaultValue.ToString());
            if (int.TryParse(valueString, out int value))
            {
                if (value <= 100 && value >= 0)
                {
                    return value;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns null when the setting is missing (default ""), not numeric, or zero or negative,
        /// which means no resizing. For example "1024" gives 1024 and "0" gives null.
        /// </summary>
        private int? MaxWidthHeightSetting()
        {
            var valueString = AppHelper.ValueForKey(App.Current.Settings.SettingList, "QUESTIONIMAGEMAXHEIGHTWIDTH", "");
            if (int.TryParse(valueString, out int value) && value > 0)
            {
                return value;
            }
            return null;
        }

        private async Task PickPhoto()
        {
            var isSuppportedPlattform = await AppHelper.IsPickPhotoSupported();
            // An unsupported platform ends silently, with no message shown.
            if (!isSuppportedPlattform) return;

            var options = new PickMediaOptions()
            {
                CompressionQuality = CompressionQualitySetting()
            };

            var maxWidthHeightSetting = MaxWidthHeightSetting();
            // PhotoSize is switched to MaxWidthHeight only when a limit is configured; otherwise
            // the plugin's default size applies.
            if (maxWidthHeightSetting.HasValue)
            {
                options.MaxWidthHeight = maxWidthHeightSetting.Value;
                options.PhotoSize = PhotoSize.MaxWidthHeight;
            }

            MediaFile photo = null;
            // The result is null when the user cancels the picker, and SelectedPhoto ignores null.
            photo = await CrossMedia.Current.PickPhotoAsync(options);
            SelectedPhoto(photo);
        }

        private async Task TakePhoto()
        {
            var isSuppportedPlattform = await AppHelper.IsTakePhotoSupported();
            if (!isSuppportedPlattform) return;

            var options = new StoreCameraMediaOptions()
            {
                CompressionQuality = CompressionQualitySetting(),
                SaveToAlbum = false,
            };

            var maxWidthHeightSetting = MaxWidthHeightSetting();
            if (maxWidthHeightSetting.HasValue)
            {
                options.MaxWidthHeight = maxWidthHeightSetting.Value;
                options.PhotoSize = PhotoSize.MaxWidthHeight;
            }

            // The screen-on state is captured before the camera opens so it can be reapplied once
            // capture ends.
            var previousKeepScreenOn = DeviceDisplay.KeepScreenOn;
            MediaFile photo = null;
            try
            {
                // Any exception from the camera shows an alert and ends the method without
                // attaching anything.
                photo = await CrossMedia.Current.TakePhotoAsync(options);
            }
            catch
            {
                await App.Current.MainPage.DisplayAlert("Fel", "Fotot kunde inte hittas. Försök igen.", "OK");
                return;

            }

            if (previousKeepScreenOn) DeviceDisplay.KeepScreenOn = previousKeepScreenOn; // this line must run for some reason after the camera has been taken otherwise camera stays 'on' even thought its already closed.

            SelectedPhoto(photo);
        }

        /// <summary>
        /// A null photo, from a cancelled pick, adds nothing. SortOrder takes the counter's value
        /// before AddAttachment increments it. The Source lambda opens a fresh stream each time the
        /// image is loaded.
        /// </summary>
        private void SelectedPhoto(MediaFile photo)
        {
            if (photo != null)
            {
                var formsImage = new AttachedFileViewModel()
                {
                    SortOrder = _attachedFileAddedCount,
                    Source = ImageSource.FromStream(() => { return photo.GetStream(); }),
                    Photo = photo,
                    AttachmentType = AttachmentType.ImageFile
                };

                AddAttachment(formsImage);
                // Set only after the item is in the collection, so it is the last item, which is
                // the one IndicateProgressUpload updates.
                formsImage.StartUploading = true;
            }
        }

        /// <summary>
        /// The uploading flag is set and the send state refreshed before any network work. The
        /// not-OK path and the exception path each clear the flag, refresh the state and show an
        /// alert.
        /// </summary>
        private async Task BeginUpload(AttachedFileViewModel attachedFile)
        {
            _isUploadingAttachment = true;
            SetSendMessageState();
            try
            {
                var uploadUrl = App.Current.ServiceURL + "AddFile";
                AddFileResponse resp;

                using (var httpClient = new HttpClient())
                {
                    // Posts the rotated image stream along with the chat's GroupMeetingID and
                    // reports progress to IndicateProgressUpload. FileGUID is assigned before the
                    // response status is checked.
                    resp = await httpClient.PostProgressableStreamAsync<AddFileResponse>(uploadUrl, attachedFile.Photo.GetStreamWithImageRotatedForExternalStorage(), ChatViewModel.GroupMeetingID, IndicateProgressUpload);
                    attachedFile.FileGUID = resp.FileGUID;
                }

                var loggedOut = await ServiceClient.IsLoggedOut(resp);
                // A logged-out response ends the method here.
                if (loggedOut) return;

                var isOK = ServiceClient.IsOk(resp);
                if (!isOK)
                {
                    _isUploadingAttachment = false;
                    SetSendMessageState();
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel", "Ett fel uppstod vid uppladdning. Försök igen.", "OK");
                    return;
                }

                _isUploadingAttachment = false;
                SetSendMessageState();
            }
            catch (Exception)
            {
                _isUploadingAttachment = false;
                SetSendMessageState();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel", "Ett internt fel uppstod vid uppladdning. Försök igen.", "OK");
            }
        }

        private void UploadFinished(AttachedFileViewModel attachedFile)
        {
            attachedFile.CanBeDeleted = true;
        }

        /// <summary>
        /// Progress always goes to the most recently added attachment. A null or empty collection
        /// is ignored.
        /// </summary>
        public void IndicateProgressUpload(int percent)
        {
            var numberOfFiles = AttachedFileViewModelObservableCollection?.Count ?? 0;
            if (numberOfFiles == 0) return;

            AttachedFileViewModelObservableCollection.Last().Progress = percent;
        }

        private void AddAttachment(AttachedFileViewModel file)
        {
            // The counter is only ever incremented; remove and reset do not lower it, so later
            // SortOrder values keep increasing.
            _attachedFileAddedCount++;

            AttachedFileViewModelObservableCollection.Add(file);
            // AnyAttachments is raised after each change so bindings re-read it.
            OnPropertyChanged("AnyAttachments");
            SetSendMessageState();
        }

        private void RemoveAttachment(AttachedFileViewModel file)
        {
            AttachedFileViewModelObservableCollection.Remove(file);
            OnPropertyChanged("AnyAttachments");
            SetSendMessageState();
        }

        private void ResetAttachments()
        {
            AttachedFileViewModelObservableCollection.Clear();
            OnPropertyChanged("AnyAttachments");
            SetSendMessageState();
        }
        #endregion

        #endregion

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// The class lists INotifyPropertyChanged itself, so interface subscribers use this event.
        /// The override raises this event and the base one.
        /// </summary>
        public new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the base notification and then this class's own event, so subscribers through
        /// either path see the change.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
