/*
 * Shows one attached PDF in a chat and opens it when tapped. Three bindable properties hold the
 * file's id, its name and the chat view model; the control is its own binding context, so its
 * markup binds straight to these. A tap asks the service for a temporary file name for the id and
 * meeting, builds a download URL from it and pushes a PdfPage. Each property-changed callback
 * feeds the new value back through the property's setter, so side effects in the setters also run
 * when a value comes from a binding.
 */
using System;
using System.ComponentModel;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentPdfFileItem : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Two-way; the callback routes binding updates through the FileGuid setter.
        /// </summary>
        public static BindableProperty FileGuidProperty = BindableProperty.Create(
                                                             "FileGuid",
                                                             typeof(string),
                                                             typeof(AttachmentPdfFileItem),
                                                             default(string),
                                                             BindingMode.TwoWay,
                                                             null,
                                                             HandleFileGuidPropertyChanged);

        /// <summary>
        /// Two-way; the callback routes binding updates through the FileName setter, which also
        /// announces VoiceOverName.
        /// </summary>
        public static BindableProperty FileNameProperty = BindableProperty.Create(
                                                             "FileName",
                                                             typeof(string),
                                                             typeof(AttachmentPdfFileItem),
                                                             default(string),
                                                             BindingMode.TwoWay,
                                                             null,
                                                             HandleFileNamePropertyChanged);

        public static BindableProperty ChatViewModelProperty = BindableProperty.Create(
                                                             "ChatViewModel",
                                                             typeof(ChatViewModel),
                                                             typeof(FileStorageImage),
                                                             default(ChatViewModel),
                                                             BindingMode.TwoWay,
                                                             null,
                                                             HandleChatViewModelPropertyChanged);

        public AttachmentPdfFileItem()
        {
            InitializeComponent();
            // Bindings with no other source resolve against this control's own properties, such as
            // FileName and VoiceOverName.
            BindingContext = this;
        }

        public string FileGuid
        {
            get
            {
                return (string)GetValue(FileGuidProperty);
            }

            set
            {
                SetValue(FileGuidProperty, value);
            }
        }

        public string FileName
        {
            get
            {
                return (string)GetValue(FileNameProperty);
            }

            set
            {
                SetValue(FileNameProperty, value);
                // VoiceOverName has no stored value and is derived from FileName, so listeners
                // must be told each time the name changes.
                OnPropertyChanged(nameof(VoiceOverName));
            }
        }

        public ChatViewModel ChatViewModel
        {
            get
            {
                return (ChatViewModel)GetValue(ChatViewModelProperty);
            }

            set
            {
                SetValue(ChatViewModelProperty, value);
            }
        }

        /// <summary>
        /// Label built from FileName, e.g. a.pdf gives Bifogat dokument "a.pdf"; string.Format
        /// renders a null name as empty quotes.
        /// </summary>
        public string VoiceOverName
        {
            get {
                return string.Format("Bifogat dokument \"{0}\"", FileName);
            }
        }

        /// <summary>
        /// Needs ChatViewModel to be set before a tap, since its GroupMeetingID is read twice. The
        /// steps run in order: request, logged-out check, error check, then navigation. Each early
        /// return leaves the current page in place.
        /// </summary>
        private async void ViewPdfClicked(object sender, EventArgs e)
        {
            GetTemporaryFileNameRequest request = new GetTemporaryFileNameRequest{ FileGuid = FileGuid, GroupMeetingID = ChatViewModel.GroupMeetingID};
            GetTemporaryFileNameResponse response = await ServiceClient.Post<GetTemporaryFileNameResponse, GetTemporaryFileNameRequest>("GetTemporaryFileName", request);
            // A logged-out reply ends the tap here, before the general error handling runs.
            if (await ServiceClient.IsLoggedOut(response))
                return;
            if (!ServiceClient.IsOk(response))
            {
                await ServiceClient.HandleGeneralError(response.Result, null);
                return;
            }

            // The parts are joined with no separator, so ServiceURL must end with one. For
            // example, ServiceURL S/ with temp name T gives S/GetTemporaryFile?fileName=T.
            string url = string.Format("{0}{1}?fileName={2}", App.Current.ServiceURL, "GetTemporaryFile", response.TempFileName);
            // The page gets both the temporary URL and the original id, name and meeting.
            PdfPage pdfPage = new PdfPage(url, FileGuid, FileName, ChatViewModel.GroupMeetingID);
            await this.Navigation.PushAsync(pdfPage);
        }

        private static void HandleFileGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AttachmentPdfFileItem imgFile = (AttachmentPdfFileItem)bindable;
            // The value is already stored, so calling the setter adds no change of its own and
            // only runs the setter's extra work.
            imgFile.FileGuid = (string)newValue;
        }

        private static void HandleFileNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AttachmentPdfFileItem imgFile = (AttachmentPdfFileItem)bindable;
            // Going through the setter is what raises the VoiceOverName notification for values
            // set by bindings.
            imgFile.FileName = (string)newValue;
        }

        private static void HandleChatViewModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AttachmentPdfFileItem att = (AttachmentPdfFileItem)bindable;
            att.ChatViewModel = (ChatViewModel)newValue;
        }
        /// <summary>
        /// Declared here as well as on the base class; OnPropertyChanged raises both, so
        /// subscribers to either are told.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Raised after the base notification, using the same property name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
