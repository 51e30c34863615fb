/*
 * Shows an image from file storage inside a chat view, and builds its image source only after both
 * a chat view model and a file GUID have been supplied. Change handlers send every bound value
 * back through the CLR setters, so bindings and direct assignment take the same path: they raise
 * the two "is set" flags and then try SetSourceIfAllSet. The image source gets IndicateStart,
 * IndicateDone and DeletePhoto as callbacks, and each one posts its UI work to the main thread. A
 * tap on a loaded image opens it in a modal ImagePage.
 */
using App2.Helpers;
using App2.ViewModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileStorageImage : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Becomes true the first time IndicateDone runs; after that both progress callbacks return
        /// at once, so later calls cannot restart the upload indicator.
        /// </summary>
        bool imageIsLoaded = false;
        /// <summary>
        /// This flag and the next record that each property has been assigned at least once, even
        /// to null; SetSourceIfAllSet waits until both are true.
        /// </summary>
        bool fileGuidIsSet = false;
        bool chatViewModelIsSet = false;

        public FileStorageImage()
        {
            InitializeComponent();
            // The control is its own binding context, so its XAML can bind to its own properties.
            BindingContext = this;

            // Set before any source is assigned, so every source this view loads uses
            // FileStorageCacheKeyFactory for its cache key.
            imageView.CacheKeyFactory = new FileStorageCacheKeyFactory();
        }

        public static BindableProperty ChatViewModelProperty =
            BindableProperty.Create(
                "ChatViewModel",
                typeof(ChatViewModel),
                typeof(FileStorageImage),
                default(ChatViewModel),
                BindingMode.OneWay,
                null,
                HandleChatViewModelPropertyChanged
                );

        public ChatViewModel ChatViewModel
        {
            get => (ChatViewModel)GetValue(ChatViewModelProperty);
            set 
            {
                SetValue(ChatViewModelProperty, value);
                chatViewModelIsSet = true;
                // Example: if FileGuid is set first, chatViewModelIsSet is still false and the
                // call returns; once ChatViewModel arrives, both flags are true and the source is
                // built.
                SetSourceIfAllSet();
            }
        }

        public static BindableProperty FileGuidProperty =
            BindableProperty.Create(
                "FileGuid",
                typeof(string),
                typeof(FileStorageImage),
                default(string),
                BindingMode.OneWay,
                null,
                HandleFileGuidPropertyChanged
                );

        public string FileGuid
        {
            get => (string)GetValue(FileGuidProperty);
            set 
            { 
                SetValue(FileGuidProperty, value);
                fileGuidIsSet = true;
                SetSourceIfAllSet();
            } 
        }

        public static BindableProperty ImageWidthProperty =
            BindableProperty.Create(
                "ImageWidth",
                typeof(double),
                typeof(FileStorageImage),
                null,
                BindingMode.OneWay,
                null,
                HandleImageWidthPropertyChanged
                );

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set
            {
                SetValue(ImageWidthProperty, value);
                // Copying the value into WidthRequest and forcing a layout pass makes the control
                // resize to the bound width at once; ImageHeight does the same with HeightRequest.
                WidthRequest = value;
                this.ForceLayout();
            }
        }

        public static BindableProperty ImageHeightProperty =
            BindableProperty.Create(
                "ImageHeight",
                typeof(double),
                typeof(FileStorageImage),
                null,
                BindingMode.OneWay,
                null,
                HandleImageHeightPropertyChanged
                );

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set
            {
                SetValue(ImageHeightProperty, value);
                HeightRequest = value;
                this.ForceLayout();
            }
        }

        void SetSourceIfAllSet()
        {
            // The source is built at most once, so later FileGuid or ChatViewModel changes leave
            // the shown image as it is. The blank-GUID branch leaves Source null, so a later
            // non-blank GUID can still create one.
            if (imageView.Source != null) return;
            if (!chatViewModelIsSet || !fileGuidIsSet) return;

            if (!String.IsNullOrWhiteSpace(FileGuid))
            {
                // Posted so it runs after any earlier hide from DeletePhoto.
                Device.BeginInvokeOnMainThread(() => imageView.IsVisible = true);
                // GroupMeetingID is passed as null when ChatViewModel is null.
                imageView.Source = new FileStorageImageSource(
                    FileGuid,
                    ChatViewModel?.GroupMeetingID,
                    IndicateStart,
                    IndicateDone,
                    DeletePhoto
                    );
            }
            else
            {
                // A null, empty or whitespace-only GUID hides the view instead of loading
                // anything.
                DeletePhoto();
            }
        }

        void DeletePhoto()
        {
            // This method is also handed to the image source as a callback, so its UI changes are
            // posted to the main thread.
            Device.BeginInvokeOnMainThread(
                   () =>
                   {
                       imageView.IsVisible = false;
                       imageView.Clear();
                       AutomationProperties.SetHelpText(imageView, "Bilden är inte tillgänglig");
                   }
                );
        }

        void IndicateStart()
        {
            if (imageIsLoaded) return;
            Device.BeginInvokeOnMainThread(
              () =>
              {
                  imageView.IndicateStartUpload();
                  AutomationProperties.SetHelpText(imageView, "Uppladdning pågår...");
              }
           );
        }

        void IndicateDone()
        {
            // The flag is set just after posting, on the calling thread, and not after the
            // animation ends, so a second IndicateDone is ignored even while the first is still
            // animating.
            if (imageIsLoaded) return;
            Device.BeginInvokeOnMainThread(
              async () =>
              {
                  await imageView.IndicateDoneUpload();
                  AutomationProperties.SetHelpText(imageView, "Bilden har laddats");
              }
           );
            imageIsLoaded = true;
        }

        private async void ImageView_Tapped(object sender, EventArgs e)
        {
            // Taps do nothing until imageView reports the image as loaded; ImagePage gets the same
            // source object, so no second source is built.
            if (!imageView.ImageIsLoaded) return;

            await Navigation.PushModalAsyncSingle(
                new ImagePage(imageView.Source), true
                );
        }

        /// <summary>
        /// Bindings and XAML set values through SetValue, which skips the CLR setter; this handler
        /// reassigns through the setter so the flags and SetSourceIfAllSet run, and the setter's
        /// SetValue stores the value that is already held.
        /// </summary>
        static void HandleFileGuidPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((FileStorageImage)bindable).FileGuid = (string)newValue;

        static void HandleChatViewModelPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((FileStorageImage)bindable).ChatViewModel = (ChatViewModel)newValue;

        static void HandleImageWidthPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((FileStorageImage)bindable).ImageWidth = (double)newValue;

        static void HandleImageHeightPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((FileStorageImage)bindable).ImageHeight = (double)newValue;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passes each change to the base notification and also raises this class's own
        /// PropertyChanged event.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
