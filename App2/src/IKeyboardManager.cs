using System.Collections.Generic;
using Xamarin.Forms;

namespace App2
{
    /// <summary>
    /// Moves or resizes the given elements while the keyboard is shown, until Clear.
    /// </summary>
    public interface IKeyboardManager
    {
        void Init(List<VisualElement> visualElementList, Adjustment adjustment, double? collapsedHeight = null);
        void Clear();
    }
}
