/*
 * A Xamarin.Forms content view that shows a participant's name, with optional raised-hand,
 * muted-mic and moderator indicators. Each of the five bindable properties registers a static
 * change handler. The handler casts the bindable back to this view and copies the new value onto
 * the view. Four of the handlers also update a named child label from the XAML, setting either its
 * visibility or its text. ModeratorTitle has no label of its own; it is read when the badge is
 * tapped, together with NameText, to show an alert for moderators only.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoNameBadge : ContentView
    {
        public VideoNameBadge()
        {
            // Creates the child labels the change handlers write to. Handlers run only when a
            // value differs from the previous one, and the defaults are false or null, so each
            // label keeps its XAML state until a binding supplies a different value.
            InitializeComponent();
        }

        public static BindableProperty RaisedHandProperty =
        BindableProperty.Create(
            "RaisedHand",
            typeof(bool),
            typeof(VideoNameBadge),
            propertyChanged: HandleRaisedHandPropertyChanged);
        public bool RaisedHand
        {
            get { return (bool)GetValue(RaisedHandProperty); }
            set { SetValue(RaisedHandProperty, value); }
        }

        public static BindableProperty IsMutedProperty =
        BindableProperty.Create(
            "IsMuted",
            typeof(bool),
            typeof(VideoNameBadge),
            propertyChanged: HandleIsMutedPropertyChanged);
        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public static BindableProperty NameTextProperty =
        BindableProperty.Create(
            "NameText",
            typeof(string),
            typeof(VideoNameBadge),
            propertyChanged: HandleNameTextPropertyChanged);
        public string NameText
        {
            get { return (string)GetValue(NameTextProperty); }
            set { SetValue(NameTextProperty, value); }
        }


        public static BindableProperty IsModeratorProperty =
        BindableProperty.Create(
            "IsModerator",
            typeof(bool),
            typeof(VideoNameBadge),
            propertyChanged: HandleIsModeratorPropertyChanged);
        public bool IsModerator
        {
            get { return (bool)GetValue(IsModeratorProperty); }
            set { SetValue(IsModeratorProperty, value); }
        }

        public static BindableProperty ModeratorTitleProperty =
        BindableProperty.Create(
            "ModeratorTitle",
            typeof(string),
            typeof(VideoNameBadge),
            propertyChanged: HandleModeratorTitlePropertyChanged);
        public string ModeratorTitle
        {
            get { return (string)GetValue(ModeratorTitleProperty); }
            set { SetValue(ModeratorTitleProperty, value); }
        }

        static void HandleRaisedHandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (VideoNameBadge)bindable;
            // Writing back the value the property already holds does not recurse, because a
            // bindable property raises its change callback only when the value actually changes.
            control.RaisedHand = (bool)newValue;
            // The indicator's visibility follows the flag directly: true shows the hand label and
            // false hides it.
            control.handLabel.IsVisible = (bool)newValue;
        }
        static void HandleIsMutedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (VideoNameBadge)bindable;
            control.IsMuted = (bool)newValue;
            control.micLabel.IsVisible = (bool)newValue;
        }
        static void HandleNameTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (VideoNameBadge)bindable;
            control.NameText = (string)newValue;
            // The name label's text mirrors NameText exactly, including null.
            control.nameLabel.Text = (string)newValue;
        }
        static void HandleIsModeratorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (VideoNameBadge)bindable;
            control.IsModerator = (bool)newValue;
            control.isModeratorLabel.IsVisible = (bool)newValue;
        }
        static void HandleModeratorTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (VideoNameBadge)bindable;
            // No label is updated here; the stored title is shown only through the tap alert.
            control.ModeratorTitle = (string)newValue;
        }

        /// <summary>
        /// For a moderator, this shows a modal alert on the app's main page, with the name as the
        /// title, the moderator title as the message and a single OK button. For anyone else the
        /// tap does nothing.
        /// </summary>
        private async void BadgeTapped(object sender, EventArgs e)
        {
            if (IsModerator)
            {
                await App.Current.MainPage.DisplayAlert(NameText, ModeratorTitle, "OK");
            }
        }
    }
}
