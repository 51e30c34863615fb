/*
 * Exposes the editor's protected InvalidateMeasure so other code can request a re-measure.
 */
using Xamarin.Forms;

namespace App2.Views
{
    public  class EditorEnhanced : Editor
    {
        public EditorEnhanced() : base()
        { }

        public void InvalidateLayout()
        {
            InvalidateMeasure();
        }
    }
}
