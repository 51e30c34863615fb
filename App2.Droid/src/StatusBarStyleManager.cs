/*
 * Sets the main activity's status bar colour and icon contrast per app mode: StartFreja and
 * InFreja use the default colour with dark icons, while InVideo and InAgent use their own colour
 * with light icons. API 30 and above change the icons through the insets controller, and API 21 to
 * 29 through the decor view's LightStatusBar flag.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.StatusBarStyleManager))]
namespace App2.Droid
{
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        // First StatusBar is white on login, so we need to store the default color so we can change back
        // after login and fix navigationbar color again.
        private int? defaultStatusBarColor = null;
        /// <summary>
        /// Each mode uses one of the three hex strings; an unknown mode leaves the bar untouched.
        /// </summary>
        public void SetMode(StatusBarMode statusBarMode, string defaultColorHex, string agentColorHex, string videoColorHex)
        {
            switch (statusBarMode)
            {
                case StatusBarMode.StartFreja:
                    SetDefaultTheme(defaultColorHex);
                    break;
                case StatusBarMode.InVideo:
                    SetThemeWithLightText(videoColorHex);
                    break;
                case StatusBarMode.InFreja:
                    SetDefaultTheme(defaultColorHex);
                    break;
                case StatusBarMode.InAgent:
                    SetThemeWithLightText(agentColorHex);
                    break;
                default:
                    break;
            }
        }

        private void SetLoginTheme()
        {
            var window = GetCurrentWindow();
            if (window is null)
            {
                return;
            }

            if ((int)Build.VERSION.SdkInt >= 30)
            {
                if (!defaultStatusBarColor.HasValue)
                {
                    defaultStatusBarColor = window.StatusBarColor;
                }
                else
                {
                    window.SetStatusBarColor(new Android.Graphics.Color(defaultStatusBarColor.Value));
                }
                    
                window?.InsetsController?.SetSystemBarsAppearance(0, (int)WindowInsetsControllerAppearance.LightStatusBars);
            }
            else if ((int)Build.VERSION.SdkInt >= 21)
            {
                if (!defaultStatusBarColor.HasValue)
                {
                    defaultStatusBarColor = window.StatusBarColor;
                }
                else
                {
                    window.SetStatusBarColor(new Android.Graphics.Color(defaultStatusBarColor.Value));
                }

                var flags = (int)window.DecorView.SystemUiVisibility;

                var lppfMask = (int)SystemUiFlags.LightStatusBar;

                flags &= ~lppfMask;
                window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
            else if ((int)Build.VERSION.SdkInt >= 19)
            {
                window.AddFlags(WindowManagerFlags.TranslucentStatus);
            }
        }

        private void SetDefaultTheme(string notAgentColorHex)
        {
            var window = GetCurrentWindow();
            if (window is null)
            {
                return;
            }

            if ((int)Build.VERSION.SdkInt >= 30)
            {
                // Passing LightStatusBars as both value and mask sets just that flag, giving dark
                // icons for a light bar.
                window?.InsetsController?.SetSystemBarsAppearance((int)WindowInsetsControllerAppearance.LightStatusBars, (int)WindowInsetsControllerAppearance.LightStatusBars);
            }
            else if ((int)Build.VERSION.SdkInt >= 21)
            {
                var flags = (int)window.DecorView.SystemUiVisibility;
                // OR-ing in the bit keeps every other visibility flag as it was.
                flags |= (int)SystemUiFlags.LightStatusBar;
                window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }

            // Color.ParseColor takes forms like #RRGGBB or #AARRGGBB and throws on others, e.g.
            // #1A2B3C works but 1A2B3C does not.
            window.SetStatusBarColor(Color.ParseColor(notAgentColorHex));
        }

        private void SetThemeWithLightText(string colorHex)
        {
            var window = GetCurrentWindow();
            if (window is null)
            {
                return;
            }

            if ((int)Build.VERSION.SdkInt >= 30)
            {
                // Value 0 with the LightStatusBars mask clears only that flag, so the icons turn
                // light.
                window?.InsetsController?.SetSystemBarsAppearance(0, (int)WindowInsetsControllerAppearance.LightStatusBars);
            }
            else if ((int)Build.VERSION.SdkInt >= 21)
            {
                var flags = (int)window.DecorView.SystemUiVisibility;

                var lppfMask = (int)SystemUiFlags.LightStatusBar;

                // AND with the inverted mask clears only the light bit; e.g. flags holding it and
                // one other bit keep just the other bit.
                flags &= ~lppfMask;
                window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }

            window.SetStatusBarColor(Color.ParseColor(colorHex));
        }

        /// <summary>
        /// Returns the main activity's window ready for a custom colour: translucent status is
        /// cleared because it would cover the colour, and DrawsSystemBarBackgrounds is needed for
        /// SetStatusBarColor to show. Each caller runs it before every change.
        /// </summary>
        Android.Views.Window GetCurrentWindow()
        {
            var window = MainActivity.Instance.Window;
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            return window;
        }
    }
}
