using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferSelectResourceItem : ContentView
    {
        /// <summary>
        /// Gives code outside this view read-only access to the dropper grid defined in XAML.
        /// </summary>
        public Grid publicdropper { get { return dropper; } }

        public OfferSelectResourceItem()
        {
            InitializeComponent();
        }
        public OfferSelectResourceItem(String name)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates the resourcename element that
            // this line writes to.
            resourcename.Text = name;

        }

    }
}
