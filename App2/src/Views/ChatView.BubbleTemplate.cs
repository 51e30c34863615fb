/*
 * Builds the item template for the chat list. Each item is a Grid wrapping a ChatBubble. The
 * bubble takes its message view model from the grid's binding context, and takes shared values
 * such as available width, chat view model and issue one-way from the nearest enclosing
 * ContentView.
 */
using App2.Helpers;
using App2.ViewModels;
using FFImageLoading.Transformations;
using SkiaSharp;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    public partial class ChatView : ContentView, INotifyPropertyChanged
    {
        internal DataTemplate CreateChatBubbleTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                var bubble = new ChatBubble();

                // Follows whatever item is assigned to the wrapping grid as its BindingContext.
                bubble.SetBinding(ChatBubble.ChatMessageViewModelProperty, new Binding("BindingContext", source: grid));
                bubble.SetBinding(ChatBubble.AttachmentSavedDateTimeProperty, CreateAncestorBinding("AttachmentSavedDateTime"));
                bubble.SetBinding(ChatBubble.AvailableWidthProperty, CreateAncestorBinding("AvailableWidth"));
                bubble.SetBinding(ChatBubble.CanOpenVideoLinksProperty, CreateAncestorBinding("CanOpenVideoLinks"));
                bubble.SetBinding(ChatBubble.ChatViewModelProperty, CreateAncestorBinding("ChatViewModel"));
                bubble.SetBinding(ChatBubble.IssueProperty, CreateAncestorBinding("Issue"));

                grid.Children.Add(bubble);
                return grid;
            });
        }

        private static Binding CreateAncestorBinding(string path)
        {
            // Level 1 picks the nearest ContentView above the bubble. If another ContentView sits
            // between the bubble and the ChatView, these paths resolve against that view instead.
            var ancestor = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentView), 1);
            return new Binding(path, BindingMode.OneWay, source: ancestor);
        }
    }
}
