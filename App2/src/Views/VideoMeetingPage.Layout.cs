/*
 * Builds the meeting page's view tree in code: a full-page grid with content placeholders and
 * action bar, then a thumbnail scroller, own-video overlay and hidden chat panel layered above it.
 */
using System.ComponentModel;
using Xamarin.Forms;
using App2.Helpers;

namespace App2.Views
{
    public partial class VideoMeetingPage : ContentPage, INotifyPropertyChanged
    {
        private VideoMeetingPage view;
        private AbsoluteLayout topAbsoluteLayout;
        private Grid topGrid;
        /// <summary>
        /// Its layout flags are None, so its bounds must be given in absolute units rather than
        /// proportions.
        /// </summary>
        private AbsoluteLayout remoteVideoContainer;
        private ScrollView fakeScroll;
        private StackLayout fakeScrollContent;
        private Grid myVideoGrid;
        private VideoStreamView myVideoStreamView;
        private Grid chatGrid;
        private BoxView chatBoxView;
        private Grid chatViewContainer;

        private void InitializeComponent()
        {
            Color resourceColor(string key) => (Color)Application.Current.Resources[key];

            Label iconLabel(string glyph)
            {
                return new Label
                {
                    Text = glyph,
                    FontSize = 26,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    FontFamily = "FASolid",
                };
            }

            Image emptyBackgroundImage(string visibilityPath)
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile("userbg_black.png"),
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 5, 0, 5),
                };
                image.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
                image.SetBinding(VisualElement.WidthRequestProperty, new Binding("ImageWidth"));
                AutomationProperties.SetIsInAccessibleTree(image, false);
                return image;
            }

            BoxView raisedHandBorder(double width, double height, LayoutOptions horizontal, LayoutOptions vertical)
            {
                var border = new BoxView
                {
                    WidthRequest = width,
                    HeightRequest = height,
                    HorizontalOptions = horizontal,
                    VerticalOptions = vertical,
                    BackgroundColor = resourceColor("VideoMeetingBorderColor"),
                };
                var raisedTrigger = new DataTrigger(typeof(BoxView)) { Binding = new Binding("RaisedHand"), Value = true };
                raisedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = resourceColor("RaisedHandColor") });
                border.Triggers.Add(raisedTrigger);
                return border;
            }

            view = this;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = resourceColor("VideoMeetingColor");

            topAbsoluteLayout = new AbsoluteLayout();

            // Main grid with the action bar
            topGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            AbsoluteLayout.SetLayoutBounds(topGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(topGrid, AbsoluteLayoutFlags.All);

            var safeTopRow = new RowDefinition();
            safeTopRow.SetBinding(RowDefinition.HeightProperty, new Binding("SafeTopPadding", BindingMode.OneWay, source: App.Current));
            topGrid.RowDefinitions.Add(safeTopRow);
            topGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var actionBarRow = new RowDefinition();
            actionBarRow.SetBinding(RowDefinition.HeightProperty, new Binding("BottomActionBarHeight"));
            topGrid.RowDefinitions.Add(actionBarRow);
            var bottomPaddingRow = new RowDefinition();
            bottomPaddingRow.SetBinding(RowDefinition.HeightProperty, new Binding("BottomPadding"));
            topGrid.RowDefinitions.Add(bottomPaddingRow);

            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            var contentAreaBox = new BoxView
            {
                BackgroundColor = resourceColor("VideoMeetingContentAreaColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            Grid.SetRow(contentAreaBox, 1);
            Grid.SetColumn(contentAreaBox, 0);
            Grid.SetColumnSpan(contentAreaBox, 8);
            topGrid.Children.Add(contentAreaBox);

            // Placeholders for the shared and pinned video areas
            var contentGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            Grid.SetRow(contentGrid, 1);
            Grid.SetColumn(contentGrid, 0);
            Grid.SetColumnSpan(contentGrid, 8);

            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var marginRow1 = new RowDefinition();
            marginRow1.SetBinding(RowDefinition.HeightProperty, new Binding("VideoMargin"));
            contentGrid.RowDefinitions.Add(marginRow1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var marginRow2 = new RowDefinition();
            marginRow2.SetBinding(RowDefinition.HeightProperty, new Binding("VideoMargin"));
            contentGrid.RowDefinitions.Add(marginRow2);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var marginRow3 = new RowDefinition();
            marginRow3.SetBinding(RowDefinition.HeightProperty, new Binding("VideoMargin"));
            contentGrid.RowDefinitions.Add(marginRow3);

            var marginColumn1 = new ColumnDefinition();
            marginColumn1.SetBinding(ColumnDefinition.WidthProperty, new Binding("VideoMargin"));
            contentGrid.ColumnDefinitions.Add(marginColumn1);
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var marginColumn2 = new ColumnDefinition();
            marginColumn2.SetBinding(ColumnDefinition.WidthProperty, new Binding("VideoMargin"));
            contentGrid.ColumnDefinitions.Add(marginColumn2);

            var thumbnailMarginBox = new BoxView { BackgroundColor = Color.Transparent };
            Grid.SetRow(thumbnailMarginBox, 0);
            thumbnailMarginBox.SetBinding(VisualElement.HeightRequestProperty, new Binding("VideoMargin"));
            thumbnailMarginBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasThumbnails"));
            contentGrid.Children.Add(thumbnailMarginBox);

            var thumbnailSpaceBox = new BoxView { BackgroundColor = Color.Transparent };
            Grid.SetRow(thumbnailSpaceBox, 1);
            thumbnailSpaceBox.SetBinding(VisualElement.HeightRequestProperty, new Binding("ThumbnailHeight"));
            thumbnailSpaceBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasThumbnails"));
            contentGrid.Children.Add(thumbnailSpaceBox);

            var bigBackgroundImage = emptyBackgroundImage("ShowEmptyBackgroundPicBig");
            Grid.SetRow(bigBackgroundImage, 3);
            Grid.SetRowSpan(bigBackgroundImage, 3);
            Grid.SetColumn(bigBackgroundImage, 1);
            contentGrid.Children.Add(bigBackgroundImage);

            var upperBackgroundImage = emptyBackgroundImage("ShowEmptyBackgroundPicUpper");
            Grid.SetRow(upperBackgroundImage, 3);
            Grid.SetColumn(upperBackgroundImage, 1);
            contentGrid.Children.Add(upperBackgroundImage);

            var lowerBackgroundImage = emptyBackgroundImage("ShowEmptyBackgroundPicLower");
            Grid.SetRow(lowerBackgroundImage, 5);
            Grid.SetColumn(lowerBackgroundImage, 1);
            contentGrid.Children.Add(lowerBackgroundImage);

            var lowerInfoLabel = new Label
            {
                Text = "Klicka på den deltagares bild som du vill ska pinnas här. En pinnad deltagare tas bort genom att klicka på pinnen.",
                TextColor = Color.White,
                Opacity = 0.4,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
            };
            Grid.SetRow(lowerInfoLabel, 5);
            Grid.SetColumn(lowerInfoLabel, 1);
            lowerInfoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEmptyInfoTextLower"));
            contentGrid.Children.Add(lowerInfoLabel);

            topGrid.Children.Add(contentGrid);

            var headerLabel = new Label
            {
                TextColor = Color.White,
                Opacity = 0.4,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 20, 10, 0),
            };
            Grid.SetRow(headerLabel, 1);
            Grid.SetColumn(headerLabel, 0);
            Grid.SetColumnSpan(headerLabel, 8);
            headerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HeaderIsVisible"));
            headerLabel.SetBinding(Label.TextProperty, new Binding("HeaderText"));
            AutomationProperties.SetIsInAccessibleTree(headerLabel, true);
            AutomationProperties.SetHelpText(headerLabel, "Anslutningsinformation för mötet");
            topGrid.Children.Add(headerLabel);

            var actionBarBox = new BoxView
            {
                BackgroundColor = resourceColor("VideoMeetingColor"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            Grid.SetRow(actionBarBox, 2);
            Grid.SetColumn(actionBarBox, 0);
            Grid.SetColumnSpan(actionBarBox, 8);
            topGrid.Children.Add(actionBarBox);

            // Camera on/off
            var videoLabel = iconLabel("\uF03D");
            Grid.SetRow(videoLabel, 2);
            Grid.SetColumn(videoLabel, 1);
            AutomationProperties.SetIsInAccessibleTree(videoLabel, true);
            AutomationProperties.SetName(videoLabel, "Stäng av videokamera");
            AutomationProperties.SetHelpText(videoLabel, "Knapp");
            var videoOffTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("VideoOn"), Value = false };
            videoOffTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uF4E2" });
            videoOffTrigger.Setters.Add(new Setter { Property = AutomationProperties.NameProperty, Value = "Slå på videokamera" });
            videoLabel.Triggers.Add(videoOffTrigger);
            var videoTap = new TapGestureRecognizer();
            videoTap.Tapped += ToggleVideoClicked;
            videoLabel.GestureRecognizers.Add(videoTap);
            topGrid.Children.Add(videoLabel);

            // Microphone on/off
            var micLabel = iconLabel("\uF130");
            Grid.SetRow(micLabel, 2);
            Grid.SetColumn(micLabel, 2);
            AutomationProperties.SetIsInAccessibleTree(micLabel, true);
            AutomationProperties.SetName(micLabel, "Stäng av mikrofon");
            AutomationProperties.SetHelpText(micLabel, "Knapp");
            var micOffTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("MicOn"), Value = false };
            micOffTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uF131" });
            micOffTrigger.Setters.Add(new Setter { Property = AutomationProperties.NameProperty, Value = "Slå på mikrofon" });
            micLabel.Triggers.Add(micOffTrigger);
            var micTap = new TapGestureRecognizer();
            micTap.Tapped += ToggleMicClicked;
            micLabel.GestureRecognizers.Add(micTap);
            topGrid.Children.Add(micLabel);

            // Chat button with unread badge
            var chatButtonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                WidthRequest = 50,
            };
            Grid.SetRow(chatButtonGrid, 2);
            Grid.SetColumn(chatButtonGrid, 3);
            AutomationProperties.SetIsInAccessibleTree(chatButtonGrid, true);
            chatButtonGrid.SetBinding(AutomationProperties.NameProperty, new Binding("ChatViewModel.VoiceOverName"));
            AutomationProperties.SetHelpText(chatButtonGrid, "Knapp");
            var chatTap = new TapGestureRecognizer();
            chatTap.Tapped += ChatClicked;
            chatButtonGrid.GestureRecognizers.Add(chatTap);
            var noChatTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("ChatViewModel.ChatExists"), Value = false };
            noChatTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.3 });
            noChatTrigger.Setters.Add(new Setter { Property = AutomationProperties.NameProperty, Value = "Visa chat" });
            noChatTrigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = "Inaktiv knapp" });
            chatButtonGrid.Triggers.Add(noChatTrigger);

            var chatLabel = iconLabel("\uF086");
            chatButtonGrid.Children.Add(chatLabel);

            var unreadBadge = new NotifyBadge
            {
                Margin = new Thickness(0, 3, 2, 0),
            };
            unreadBadge.SetBinding(VisualElement.IsVisibleProperty, new Binding("ChatViewModel.AnyUnreadMessages"));
            unreadBadge.SetBinding(NotifyBadge.TextProperty, new Binding("ChatViewModel.UnreadByResidentCount"));
            unreadBadge.SetValue(NotifyBadge.BadgeSizeProperty, 18d);
            chatButtonGrid.Children.Add(unreadBadge);

            topGrid.Children.Add(chatButtonGrid);

            // Popup menu
            var menuLabel = iconLabel("\uF141");
            Grid.SetRow(menuLabel, 2);
            Grid.SetColumn(menuLabel, 4);
            AutomationProperties.SetIsInAccessibleTree(menuLabel, true);
            AutomationProperties.SetName(menuLabel, "Öppna popup-meny med olika val");
            AutomationProperties.SetHelpText(menuLabel, "Knapp");
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += PopUpMenuClicked;
            menuLabel.GestureRecognizers.Add(menuTap);
            topGrid.Children.Add(menuLabel);

            // Leave call
            var leaveButton = new Button
            {
                Text = "Lämna",
                HeightRequest = 40,
                CornerRadius = 20,
                Padding = new Thickness(20, 0, 20, 0),
                TextColor = Color.White,
                BackgroundColor = resourceColor("CancelTextColor"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(leaveButton, 2);
            Grid.SetColumn(leaveButton, 6);
            leaveButton.Clicked += EndCallClicked;
            AutomationProperties.SetIsInAccessibleTree(leaveButton, true);
            AutomationProperties.SetName(leaveButton, "Lämna. Klicka för att avsluta videosamtal.");
            AutomationProperties.SetHelpText(leaveButton, "Knapp");
            topGrid.Children.Add(leaveButton);

            topAbsoluteLayout.Children.Add(topGrid);

            // Remote video thumbnails
            remoteVideoContainer = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            AbsoluteLayout.SetLayoutFlags(remoteVideoContainer, AbsoluteLayoutFlags.None);

            fakeScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
            };
            fakeScroll.SetBinding(VisualElement.HeightRequestProperty, new Binding("ThumbnailHeight"));
            fakeScroll.Scrolled += fakeScroll_Scrolled;

            fakeScrollContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0),
            };
            fakeScroll.Content = fakeScrollContent;
            remoteVideoContainer.Children.Add(fakeScroll);

            topAbsoluteLayout.Children.Add(remoteVideoContainer);

            // Own video
            myVideoGrid = new Grid
            {
                Padding = new Thickness(0),
                IsClippedToBounds = true,
            };
            myVideoGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("MyVideoIsVisible"));
            AbsoluteLayout.SetLayoutFlags(myVideoGrid, AbsoluteLayoutFlags.None);

            myVideoStreamView = new VideoStreamView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            myVideoGrid.Children.Add(myVideoStreamView);

            var switchCameraIcon = new Label
            {
                Text = "\uF021",
                FontFamily = "FARegular",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 11, 11, 0),
                FontSize = 18,
                Opacity = 0.8,
            };
            AutomationProperties.SetIsInAccessibleTree(switchCameraIcon, false);
            myVideoGrid.Children.Add(switchCameraIcon);

            var raisedHandIcon = new Label
            {
                Text = "\uF256",
                FontFamily = "FARegular",
                TextColor = resourceColor("RaisedHandColor"),
                FontSize = 16,
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(6),
            };
            AutomationProperties.SetIsInAccessibleTree(raisedHandIcon, false);
            raisedHandIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("RaisedHand"));
            myVideoGrid.Children.Add(raisedHandIcon);

            myVideoGrid.Children.Add(raisedHandBorder(-1, 3, LayoutOptions.FillAndExpand, LayoutOptions.Start));
            myVideoGrid.Children.Add(raisedHandBorder(3, -1, LayoutOptions.End, LayoutOptions.FillAndExpand));
            myVideoGrid.Children.Add(raisedHandBorder(-1, 3, LayoutOptions.FillAndExpand, LayoutOptions.End));
            myVideoGrid.Children.Add(raisedHandBorder(3, -1, LayoutOptions.Start, LayoutOptions.FillAndExpand));

            var switchCameraArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
            };
            AutomationProperties.SetIsInAccessibleTree(switchCameraArea, true);
            AutomationProperties.SetName(switchCameraArea, "Växla kamera");
            AutomationProperties.SetHelpText(switchCameraArea, "Klicka för att växla kamera");
            var switchCameraTap = new TapGestureRecognizer();
            switchCameraTap.Tapped += ToggleCameraClicked;
            switchCameraArea.GestureRecognizers.Add(switchCameraTap);
            myVideoGrid.Children.Add(switchCameraArea);

            topAbsoluteLayout.Children.Add(myVideoGrid);

            // Chat panel
            chatGrid = new Grid
            {
                Padding = new Thickness(0),
                IsVisible = false,
                RowSpacing = 0,
            };
            AbsoluteLayout.SetLayoutFlags(chatGrid, AbsoluteLayoutFlags.None);

            var chatSafeTopRow = new RowDefinition();
            chatSafeTopRow.SetBinding(RowDefinition.HeightProperty, new Binding("SafeTopPadding", BindingMode.OneWay, source: App.Current));
            chatGrid.RowDefinitions.Add(chatSafeTopRow);
            chatGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            chatGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            chatGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            chatGrid.Resources.Add("closeChatCaption", "Stäng");

            chatBoxView = new BoxView();
            Grid.SetRow(chatBoxView, 0);
            Grid.SetRowSpan(chatBoxView, 4);
            chatGrid.Children.Add(chatBoxView);

            var chatHeaderBox = new BoxView
            {
                BackgroundColor = resourceColor("LightBackgroundColor"),
            };
            Grid.SetRow(chatHeaderBox, 0);
            Grid.SetRowSpan(chatHeaderBox, 2);
            chatGrid.Children.Add(chatHeaderBox);

            var closeChatView = new ContentView
            {
                Padding = new Thickness(15, 0, 15, 9),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End,
            };
            Grid.SetRow(closeChatView, 1);
            AutomationProperties.SetIsInAccessibleTree(closeChatView, true);
            closeChatView.SetDynamicResource(AutomationProperties.NameProperty, "closeChatCaption");
            AutomationProperties.SetHelpText(closeChatView, "Knapp");
            var closeChatTap = new TapGestureRecognizer();
            closeChatTap.Tapped += ChatClicked;
            closeChatView.GestureRecognizers.Add(closeChatTap);

            var closeChatLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = resourceColor("LinkTextColor"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
            };
            closeChatLabel.SetDynamicResource(Label.TextProperty, "closeChatCaption");
            closeChatView.Content = closeChatLabel;
            chatGrid.Children.Add(closeChatView);

            var chatSeparator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = resourceColor("MediumEdgeColor"),
            };
            Grid.SetRow(chatSeparator, 2);
            chatGrid.Children.Add(chatSeparator);

            chatViewContainer = new Grid();
            Grid.SetRow(chatViewContainer, 3);
            chatGrid.Children.Add(chatViewContainer);

            topAbsoluteLayout.Children.Add(chatGrid);

            Content = topAbsoluteLayout;
        }
    }
}
