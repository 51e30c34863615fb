// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that shows a Forms
// application. LoadApplication puts the app's pages on the stand-in screen (StandIn.Screen), and the
// activity's lifecycle becomes the app's start, sleep and resume.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application application;
        private bool started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            StandIn.Screen.Show(this, application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application == null)
            {
                return;
            }
            if (started)
            {
                application.SendResume();
            }
            else
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        /// <summary>Back goes to the app's pages first; only when they don't take it does the activity close.</summary>
        public override void OnBackPressed()
        {
            var modals = StandIn.Screen.ModalStack;
            if (application != null && modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                {
                    application.NavigationProxy.PopModalAsync();
                }
                return;
            }
            if (application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }
    }
}
