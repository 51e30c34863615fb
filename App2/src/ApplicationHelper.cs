/*
 * Maps a result colour style to a fixed colour. TechErrorColor and any value outside the enum fall
 * to the default branch and share the same colour.
 */
using Xamarin.Forms;

namespace App2
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// The colour styles a result can be shown in.
        /// </summary>
        public enum ColorStyleID
        {
            OKColor,
            NoKColor,
            TechErrorColor
        }

        public static Color GetColor(ColorStyleID colorStyleID)
        {
            switch (colorStyleID)
            {
                case ColorStyleID.OKColor:
                    return Color.FromHex("#2E7D32");
                case ColorStyleID.NoKColor:
                    return Color.FromHex("#C62828");
                // The default branch also catches values cast from numbers outside the enum, so no
                // input throws.
                default:
                    return Color.FromHex("#757575");
            }
        }
    }
}
