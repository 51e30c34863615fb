/*
 * Places the close button in an AbsoluteLayout as a square of side Diameter. It sits at X = 0 as a
 * proportional position and at a Y equal to the app's safe top padding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TopCloseButton : global::Xamarin.Forms.ContentView {
        
        public static int Diameter = 60;

        /// <summary>
        /// Computed once from Diameter when the type initializes, giving 45. Changing Diameter
        /// later does not update it.
        /// </summary>
        public static int SizeToBelowButton = Diameter - 15;
        
        public TopCloseButton () {

            InitializeComponent();

            
            AbsoluteLayout.SetLayoutFlags(this, Xamarin.Forms.AbsoluteLayoutFlags.XProportional);

            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, App.Current.SafeTopPadding, Diameter, Diameter));

            
        }
    }
}
