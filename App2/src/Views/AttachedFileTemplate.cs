/*
 * Builds the visual tree for one attachment: an ImageView bound to the item's Source,
 * StartUploading and Progress, with a transparent close grid over its top right corner, inside a
 * rounded Frame. The upload and delete commands are bound to root, the ChatView, with the
 * attachment item itself as the parameter, so one ChatView command serves every item.
 */
using App2.Helpers;
using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// The item template of ChatView's attachment row: the picture with its upload progress, and a
    /// small close button that fades in once the picture may be removed. The commands are ChatView's.
    /// </summary>
    public class AttachedFileTemplate
    {
        /// <summary>
        /// Must be set before LoadDataTemplate runs, because the command bindings use it as their
        /// source.
        /// </summary>
        public ChatView root;
        public object[] parentValues;

        public object LoadDataTemplate()
        {
            var imageView = new ImageView { Padding = 0, HeightRequest = 90, WidthRequest = 120 };
            imageView.SetBinding(ImageView.SourceProperty, "Source");
            imageView.SetBinding(ImageView.StartUploadingProperty, "StartUploading");
            imageView.SetBinding(ImageView.ProgressProperty, "Progress");
            imageView.SetBinding(ImageView.BeginUploadCommandProperty, new Binding("BeginUploadCommand", BindingMode.OneWay, source: root));
            // Path "." binds the item itself, so the ChatView command receives the attachment it
            // should upload.
            imageView.SetBinding(ImageView.BeginUploadCommandParameterProperty, new Binding(".", BindingMode.OneWay));
            imageView.SetBinding(ImageView.UploadFinishedCommandProperty, new Binding("UploadFinishedCommand", BindingMode.OneWay, source: root));
            imageView.SetBinding(ImageView.UploadFinishedCommandParameterProperty, new Binding(".", BindingMode.OneWay));

            var closeButton = new SmallCloseButton
            {
                HeightRequest = 22,
                WidthRequest = 22,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(closeButton, false);

            // Starts invisible; the trigger below fades it in when CanBeDeleted becomes true.
            var closeGrid = new Grid
            {
                Opacity = 0,
                HeightRequest = 32,
                WidthRequest = 32,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            closeGrid.Children.Add(closeButton);
            // Only EnterActions are set, so nothing fades the grid out again if CanBeDeleted turns
            // false.
            var canBeDeletedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("CanBeDeleted", BindingMode.OneWay), Value = true };
            canBeDeletedTrigger.EnterActions.Add(new FadeInAnimationTrigger());
            closeGrid.Triggers.Add(canBeDeletedTrigger);
            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteAttachmentCommand", BindingMode.OneWay, source: root));
            // The grid inherits the template's binding context, so the parameter is the attachment
            // item.
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", BindingMode.OneWay, source: closeGrid));
            closeGrid.GestureRecognizers.Add(deleteTap);

            // Both children share the single cell, and closeGrid is added second, so it is drawn
            // over the image.
            var grid = new Grid { Padding = 0 };
            grid.Children.Add(imageView);
            grid.Children.Add(closeGrid);

            return new Frame
            {
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                CornerRadius = 14,
                HasShadow = false,
                Padding = 0,
                IsClippedToBounds = true,
                Content = grid
            };
        }
    }
}
