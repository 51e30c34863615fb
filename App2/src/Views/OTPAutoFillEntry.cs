/*
 * Declares an OTP entry that reuses BorderlessEntry without adding any behavior.
 */
using Xamarin.Forms;
using App2.ViewModels;
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    public class OTPAutoFillEntry : BorderlessEntry
    {
        public OTPAutoFillEntry()
        {

        }
    }
}
