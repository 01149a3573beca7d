using System.Threading.Tasks;
using NortaTro.Animations.Base;
using Xamarin.Forms;

namespace NortaTro.Animations
{
    /// <summary>
    /// Fades the target in while it slides into place: from below for Up, from above for Down.
    /// </summary>
    public class FadeInAnimation : AnimationBase
    {
        public enum FadeDirection
        {
            Up,
            Down
        }

        public FadeDirection Direction { get; set; }

        protected override Task BeginAnimation()
        {
            Target.Opacity = 0;
            Target.TranslationY = Direction == FadeDirection.Up ? 50 : -50;

            return Task.WhenAll(
                Target.FadeTo(1, Duration, Easing.CubicOut),
                Target.TranslateTo(Target.TranslationX, 0, Duration, Easing.CubicOut));
        }
    }
}
