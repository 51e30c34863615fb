/*
 * Builds the chat screen in code: a six-row grid holding a header, a message list scrolling over
 * rows 1–2, a fade strip, a count label, an input bar with attachments, an editor and a send
 * button, and a bottom spacer.
 */
using System.ComponentModel;
using Xamarin.Forms;

using App2.Helpers;

namespace App2.Views
{
    public partial class ChatView : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds this instance, which is the explicit source for the two chat bubble bindings.
        /// </summary>
        private ChatView view;
        private ScrollView scrollView;
        private StackLayout outerStackLayout;
        private StackLayout messagesStackLayout;
        private ActivityIndicator updatingFeedActivityIndicator;
        private GradientColorStack gradientColorStack;
        private BoxView boxViewInsteadOfFader;
        private Label countLabel;
        private Grid attachPictureGrid;
        private Label attachPictureLabel;
        private BoxView attachPictureLabelTap;
        private StackLayout editorStackLayout;
        private Frame editorFrame;
        private ScrollView editorScrollView;
        private EditorEnhanced messageEditor;
        private Label placeholder;
        /// <summary>
        /// Starts disabled; data triggers on its own IsEnabled swap the text color and the help
        /// text.
        /// </summary>
        private Label sendLabel;
        private ActivityIndicator sendActivityIndicator;
        private BoxViewKeyboardStretch boxViewKeyboardStretchSpecial;

        /// <summary>
        /// Builds the chat layout in code; six rows, bottom one holds the keyboard spacer.
        /// </summary>
        private void InitializeComponent()
        {
            view = this;

            var mainGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Agent header
            var agentFrame = new AgentFrame { Margin = new Thickness(10) };
            Grid.SetColumn(agentFrame, 0);
            Grid.SetRow(agentFrame, 0);
            mainGrid.Children.Add(agentFrame);

            // Conversation
            scrollView = new ScrollView();
            Grid.SetColumn(scrollView, 0);
            Grid.SetRow(scrollView, 1);
            Grid.SetRowSpan(scrollView, 2);

            outerStackLayout = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(10),
                Spacing = 7
            };

            var chatBubbleWithFormAttachment = new ChatBubbleWithFormAttachment();
            chatBubbleWithFormAttachment.SetBinding(ChatBubbleWithFormAttachment.FormManagerProperty, new Binding("FormManager", BindingMode.OneWay, source: view));
            chatBubbleWithFormAttachment.SetBinding(VisualElement.IsVisibleProperty, new Binding("ChatBubbleAttachmentIsVisible", BindingMode.OneWay, source: view));
            outerStackLayout.Children.Add(chatBubbleWithFormAttachment);

            messagesStackLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 7
            };
            messagesStackLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ChatMessageViewModelObservableCollection");
            var chatMessageTemplate = new ChatMessageTemplate { root = this };
            var chatMessageDataTemplate = new DataTemplate(chatMessageTemplate.LoadDataTemplate);
            chatMessageTemplate.parentValues = new object[]
            {
                chatMessageDataTemplate,
                messagesStackLayout,
                outerStackLayout,
                scrollView,
                mainGrid,
                this
            };
            BindableLayout.SetItemTemplate(messagesStackLayout, chatMessageDataTemplate);
            outerStackLayout.Children.Add(messagesStackLayout);

            var infoLabel = new Label();
            infoLabel.SetBinding(Label.FormattedTextProperty, "InfoFormattedText");
            infoLabel.SetBinding(VisualElement.IsVisibleProperty, "InfoTextIsVisible");
            infoLabel.Margin = new Thickness(30, 0, 30, 10);
            infoLabel.VerticalTextAlignment = TextAlignment.Center;
            infoLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            infoLabel.HorizontalTextAlignment = TextAlignment.Center;
            outerStackLayout.Children.Add(infoLabel);

            scrollView.Content = outerStackLayout;
            mainGrid.Children.Add(scrollView);

            // Feed loading indicator
            updatingFeedActivityIndicator = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true,
                Color = (Color)Application.Current.Resources["DarkTextColor"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Scale = Device.RuntimePlatform == Device.Android ? 0.75 : 1.5
            };
            Grid.SetColumn(updatingFeedActivityIndicator, 0);
            Grid.SetRow(updatingFeedActivityIndicator, 1);
            mainGrid.Children.Add(updatingFeedActivityIndicator);

            gradientColorStack = new GradientColorStack();
            Grid.SetColumn(gradientColorStack, 0);
            Grid.SetRow(gradientColorStack, 2);
            gradientColorStack.SetValue(GradientColorStack.GradientColorDirectionProperty, GradientColorDirection.TopToBottom);
            gradientColorStack.SetValue(GradientColorStack.StartColorProperty, Color.Transparent);
            gradientColorStack.SetValue(GradientColorStack.EndColorProperty, Color.White);
            gradientColorStack.HeightRequest = 20;
            mainGrid.Children.Add(gradientColorStack);

            boxViewInsteadOfFader = new BoxView
            {
                BackgroundColor = Color.White,
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(boxViewInsteadOfFader, 0);
            Grid.SetRow(boxViewInsteadOfFader, 2);
            mainGrid.Children.Add(boxViewInsteadOfFader);

            var separatorBoxView = new BoxView
            {
                BackgroundColor = Color.White,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(separatorBoxView, 0);
            Grid.SetRow(separatorBoxView, 3);
            mainGrid.Children.Add(separatorBoxView);

            countLabel = new Label
            {
                Margin = new Thickness(0, 0, 28, 6),
                HorizontalOptions = LayoutOptions.End,
                TextColor = (Color)Application.Current.Resources["LightTextColor"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            Grid.SetColumn(countLabel, 0);
            Grid.SetRow(countLabel, 3);
            mainGrid.Children.Add(countLabel);

            // Input bar
            var inputGrid = new Grid
            {
                ColumnSpacing = 0,
                BackgroundColor = Color.White
            };
            Grid.SetColumn(inputGrid, 0);
            Grid.SetRow(inputGrid, 4);
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            attachPictureGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 44,
                WidthRequest = 44,
                Margin = new Thickness(0, 0, 0, 10)
            };
            Grid.SetColumn(attachPictureGrid, 0);

            attachPictureLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "\uF030",
                TextColor = (Color)Application.Current.Resources["LightTextColor"],
                FontFamily = "FASolid",
                FontSize = 25,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsEnabled = false
            };
            AutomationProperties.SetIsInAccessibleTree(attachPictureLabel, false);
            var attachPictureLabelDisabledTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsEnabled", source: attachPictureLabel),
                Value = "False"
            };
            attachPictureLabelDisabledTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.4 });
            attachPictureLabel.Triggers.Add(attachPictureLabelDisabledTrigger);
            attachPictureGrid.Children.Add(attachPictureLabel);

            attachPictureLabelTap = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(attachPictureLabelTap, true);
            AutomationProperties.SetName(attachPictureLabelTap, "Bifoga bild");
            AutomationProperties.SetHelpText(attachPictureLabelTap, "Knapp");
            var attachPictureTapGestureRecognizer = new TapGestureRecognizer();
            attachPictureTapGestureRecognizer.Tapped += attachPictureLabel_Tapped;
            attachPictureLabelTap.GestureRecognizers.Add(attachPictureTapGestureRecognizer);
            var attachPictureTapDisabledTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("IsEnabled", source: attachPictureLabelTap),
                Value = "False"
            };
            attachPictureTapDisabledTrigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = "Inaktiv knapp" });
            attachPictureLabelTap.Triggers.Add(attachPictureTapDisabledTrigger);
            attachPictureGrid.Children.Add(attachPictureLabelTap);
            inputGrid.Children.Add(attachPictureGrid);

            editorStackLayout = new StackLayout();
            Grid.SetColumn(editorStackLayout, 1);

            editorFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = 20f,
                IsClippedToBounds = true,
                OutlineColor = (Color)Application.Current.Resources["InputBorderColor"],
                BackgroundColor = (Color)Application.Current.Resources["MediumBackgroundColor"]
            };
            AutomationProperties.SetIsInAccessibleTree(editorFrame, false);

            var editorGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            editorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            editorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            editorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Attachments row
            var attachmentsScrollView = new ScrollView { HeightRequest = 104 };
            Grid.SetColumn(attachmentsScrollView, 0);
            Grid.SetRow(attachmentsScrollView, 0);
            Grid.SetColumnSpan(attachmentsScrollView, 2);
            attachmentsScrollView.SetBinding(VisualElement.IsVisibleProperty, "AnyAttachments");
            attachmentsScrollView.Orientation = ScrollOrientation.Horizontal;
            attachmentsScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            attachmentsScrollView.HorizontalOptions = LayoutOptions.FillAndExpand;

            var attachmentsStackLayout = new StackLayout { HeightRequest = 90 };
            attachmentsStackLayout.SetBinding(BindableLayout.ItemsSourceProperty, "AttachedFileViewModelObservableCollection");
            attachmentsStackLayout.Orientation = StackOrientation.Horizontal;
            attachmentsStackLayout.Spacing = 6;
            attachmentsStackLayout.BackgroundColor = (Color)Application.Current.Resources["MediumBackgroundColor"];
            attachmentsStackLayout.Margin = new Thickness(6, 6, 6, 8);
            var attachedFileTemplate = new AttachedFileTemplate { root = this };
            var attachedFileDataTemplate = new DataTemplate(attachedFileTemplate.LoadDataTemplate);
            attachedFileTemplate.parentValues = new object[]
            {
                attachedFileDataTemplate,
                attachmentsStackLayout,
                attachmentsScrollView,
                editorGrid,
                editorFrame,
                editorStackLayout,
                inputGrid,
                mainGrid,
                this
            };
            BindableLayout.SetItemTemplate(attachmentsStackLayout, attachedFileDataTemplate);
            attachmentsScrollView.Content = attachmentsStackLayout;
            editorGrid.Children.Add(attachmentsScrollView);

            // Message editor
            editorScrollView = new ScrollView();
            Grid.SetColumn(editorScrollView, 0);
            Grid.SetRow(editorScrollView, 1);

            messageEditor = new EditorEnhanced
            {
                Margin = new Thickness(8, 5, 5, 5),
                BackgroundColor = (Color)Application.Current.Resources["MediumBackgroundColor"],
                AutoSize = EditorAutoSizeOption.TextChanges
            };
            AutomationProperties.SetIsInAccessibleTree(messageEditor, true);
            editorScrollView.Content = messageEditor;
            editorGrid.Children.Add(editorScrollView);

            placeholder = new Label
            {
                Text = "Skriv meddelande",
                BackgroundColor = Color.Transparent,
                TextColor = (Color)Application.Current.Resources["LightTextColor"],
                InputTransparent = true
            };
            Grid.SetColumn(placeholder, 0);
            Grid.SetRow(placeholder, 1);
            AutomationProperties.SetIsInAccessibleTree(placeholder, false);
            editorGrid.Children.Add(placeholder);

            // Send button
            var sendGrid = new Grid
            {
                HeightRequest = 46,
                WidthRequest = 46,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(sendGrid, 1);
            Grid.SetRow(sendGrid, 1);

            sendLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "\uF0AA",
                FontFamily = "FASolid",
                FontSize = 30,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsEnabled = false
            };
            AutomationProperties.SetIsInAccessibleTree(sendLabel, true);
            AutomationProperties.SetName(sendLabel, "Skicka meddelande");

            var sendLabelDisabledTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsEnabled", source: sendLabel),
                Value = "False"
            };
            sendLabelDisabledTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["DarkBackgroundColor"] });
            sendLabelDisabledTrigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = "Inaktiv knapp" });
            sendLabel.Triggers.Add(sendLabelDisabledTrigger);

            var sendLabelEnabledTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsEnabled", source: sendLabel),
                Value = "True"
            };
            sendLabelEnabledTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["Primary"] });
            sendLabelEnabledTrigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = "Knapp" });
            sendLabel.Triggers.Add(sendLabelEnabledTrigger);
            sendGrid.Children.Add(sendLabel);

            sendActivityIndicator = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = false,
                Color = (Color)Application.Current.Resources["DarkTextColor"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Scale = Device.RuntimePlatform == Device.Android ? 0.5 : 1.0
            };
            sendGrid.Children.Add(sendActivityIndicator);

            editorGrid.Children.Add(sendGrid);
            editorFrame.Content = editorGrid;
            editorStackLayout.Children.Add(editorFrame);
            inputGrid.Children.Add(editorStackLayout);
            mainGrid.Children.Add(inputGrid);

            // Keyboard spacer
            boxViewKeyboardStretchSpecial = new BoxViewKeyboardStretch { VerticalOptions = LayoutOptions.Start };
            Grid.SetColumn(boxViewKeyboardStretchSpecial, 0);
            Grid.SetRow(boxViewKeyboardStretchSpecial, 5);
            boxViewKeyboardStretchSpecial.SetBinding(VisualElement.HeightRequestProperty, "VerticalBottomSpace");
            boxViewKeyboardStretchSpecial.SetBinding(BoxViewKeyboardStretch.CollapsedHeightProperty, "VerticalBottomSpace");
            boxViewKeyboardStretchSpecial.BackgroundColor = Color.White;
            mainGrid.Children.Add(boxViewKeyboardStretchSpecial);

            Content = mainGrid;
        }
    }
}
