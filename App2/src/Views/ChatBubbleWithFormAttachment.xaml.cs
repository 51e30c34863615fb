/*
 * Shows a form attachment as a chat bubble whose text, date, time and spoken label come from the
 * bound FormManager, while colours, alignment and margins follow isOutbound. The view is its own
 * binding context, so the XAML binds to these computed properties. Setting FormManager raises a
 * change notification that refreshes them all, and tapping the bubble opens a FormPage for that
 * FormManager.
 */
using App2.Managers;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatBubbleWithFormAttachment : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Its change callback sends the new value through the FormManager setter so that the
        /// refresh notification fires.
        /// </summary>
        public static BindableProperty FormManagerProperty = BindableProperty.Create("FormManager", typeof(FormManager), typeof(ChatBubbleWithFormAttachment), null, BindingMode.OneWay, propertyChanged: HandleFormManagerPropertyChanged);
        
        /// <summary>
        /// True selects the right-aligned, Primary-coloured bubble with white text.
        /// </summary>
        private bool isOutbound = true;
        public ChatBubbleWithFormAttachment()
        {
            InitializeComponent();

            BindingContext = this;
        }

        public FormManager FormManager
        {
            get => (FormManager)GetValue(FormManagerProperty);
            set
            {
                SetValue(FormManagerProperty, value);
                // A null property name tells listeners that every property changed, which is
                // needed because the computed properties raise no notifications of their own.
                OnPropertyChanged(null);
            }
        }

        public string MessageText
        {
            get
            {
                if (FormManager == null)
                {
                    // Stays empty until a FormManager is set, so the bubble renders blank instead
                    // of throwing.
                    return "";
                }
                return FormManager.Form.Name;
            }
        }

        public Color TextColor
        {
            get
            {
                if(isOutbound == false)
                {
                    return Color.Black;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        public string DateText
        {
            get
            {
                if (FormManager == null)
                {
                    return "";
                }
                return AppHelper.FormatDateTimeChat(FormManager.IssueItemForm.SavedTimestamp, false);
            }
        }

        public string TimeText
        {
            get
            {
                if (FormManager == null)
                {
                    return "";
                }
                // 24-hour clock, e.g. 14:05.
                return FormManager.IssueItemForm.SavedTimestamp.ToString("HH:mm");
            }
        }

        public Color BubbleColor
        {
            get
            {
                if (isOutbound == false)
                {
                    return (Color)Application.Current.Resources["MediumBackgroundColor"];
                }
                else
                {
                    return (Color)Application.Current.Resources["Primary"];
                }
            }
        }

        public LayoutOptions BubbleHorizontalOptions
        {
            get
            {
                if (isOutbound == false)
                {
                    return LayoutOptions.Start;
                }
                else
                {
                    return LayoutOptions.End;
                }
            }
        }

        public Thickness BubbleMargin
        {
            get
            {
                if (isOutbound == false)
                {
                    // Left, top, right, bottom: an inbound bubble keeps 60 free on the right and
                    // 22 below, and the outbound one mirrors this.
                    return new Thickness(0, 0, 60, 22);
                }
                else
                {
                    return new Thickness(60, 0, 0, 22);
                }
            }
        }

        public string VoiceOverText
        {
            get
            {
                // With no FormManager this yields "Bilaga" followed by two spaces.
                return "Bilaga " + MessageText
                    + " " + TimeText;
            }
        }

        private static void HandleFormManagerPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ChatBubbleWithFormAttachment chatBubbleWithFormAttachment = (ChatBubbleWithFormAttachment)bindable;
            // The setter stores a value equal to the current one, so this callback is not
            // re-entered; its effect is the refresh notification.
            chatBubbleWithFormAttachment.FormManager = (FormManager)newValue;
        }

        public new event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Notifies both the base class's subscribers and those of the hiding event above.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        async void Tapped(object sender, EventArgs e)
        {
            // FormManager may still be null if the bubble is tapped before one is bound.
            await Navigation.PushAsyncSingle(new FormPage(FormManager));
        }
    }
}
