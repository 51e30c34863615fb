/*
 * Displays one named picture entry as a Xamarin.Forms view. The two-argument constructor binds the
 * view to itself so its XAML can read Name and FileGUID, and each private setter announces the
 * change through both the base view and the class's own PropertyChanged event.
 */
using App2.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System.ComponentModel;
using System.Net.Http;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormPagePictureItem : ContentView, INotifyPropertyChanged
    {
        private string name;
        public string Name
        {
            get => name;
            private set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string fileGUID;
        public string FileGUID
        {
            get => fileGUID;
            private set
            {
                fileGUID = value;
                OnPropertyChanged(nameof(FileGUID));
            }
        }

        /// <summary>
        /// Leaves BindingContext unset, so Name and FileGUID stay null and the XAML bindings
        /// resolve against any inherited context.
        /// </summary>
        public FormPagePictureItem()
        {
            InitializeComponent();
        }

        public FormPagePictureItem(string name, string fileGUID)
        {
            InitializeComponent();
            // Set before the properties, so their change notifications reach bindings already
            // targeting this view.
            BindingContext = this;
            Name = name;
            FileGUID = fileGUID;
        }

        /// <summary>
        /// Raises the inherited notification and the event declared below, which this class maps to INotifyPropertyChanged.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
