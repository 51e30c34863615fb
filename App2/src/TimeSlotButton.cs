/*
 * A Button that carries the TimeSlot it stands for.
 */
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;

namespace App2
{
    public class TimeSlotButton : Button
    {
        public TimeSlot TimeSlot { get; set; }
    }
}
