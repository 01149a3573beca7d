using NortaTro.Animations.Base;
using Xamarin.Forms;

namespace NortaTro.Triggers
{
    /// <summary>
    /// Trigger action that starts an animation, e.g. when a page appears.
    /// </summary>
    public class BeginAnimation : TriggerAction<VisualElement>
    {
        public AnimationBase Animation { get; set; }

        protected override async void Invoke(VisualElement sender)
        {
            if (Animation != null)
                await Animation.Begin();
        }
    }
}
