/*
 * Shows a text answer field, using the iOS editor and frame on iOS and the enhanced editor and
 * frame elsewhere. Value reads and writes whichever editor was chosen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionTextItem : ContentView
    {
        public string Value
        {
            get
            {
                return Editor.Text;
            }
            set
            {
                Editor.Text = value;
            }
        }

        public Editor Editor { get; }

        public Label CountLabel
        {
            get
            {
                return countLabel;
            }
        }
        public FormQuestionTextItem(string value, int maxCharacterCount)
        {
            var isIos = (Device.RuntimePlatform == Device.iOS);


            // The frames and editors exist only after this call, so it must come first.
            InitializeComponent();
            frameiOS.IsVisible = isIos;
            frameAndroid.IsVisible = !isIos;

            Editor = isIos ? editoriOS : editorEnhancedAndroid as Editor;
            // A null value is stored as an empty string.
            Value = value ?? "";

            if (!isIos)
            {
                Editor.TextChanged += ValueEditor_TextChanged;
            }
        }

        /// <summary>
        /// This handler is attached only off iOS, where Editor is the enhanced editor, so the cast
        /// holds. Each text change redoes its layout.
        /// </summary>
        private void ValueEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            (Editor as EditorEnhanced).InvalidateLayout();
        }
    }
}
