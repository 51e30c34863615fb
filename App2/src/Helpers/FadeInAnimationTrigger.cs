using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// Fades the element in when its trigger is entered.
    /// </summary>
    public class FadeInAnimationTrigger : TriggerAction<VisualElement>
    {
        protected override async void Invoke(VisualElement sender)
        {
            await sender.FadeTo(1, 250);
        }
    }
}
