using System.Collections.Generic;
using System.Threading.Tasks;
using NortaTro.Animations.Base;
using Xamarin.Forms;

namespace NortaTro.Animations
{
    /// <summary>
    /// Runs its animations one after the other; an animation without its own target moves the
    /// story board's target.
    /// </summary>
    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        protected override async Task BeginAnimation()
        {
            foreach (var animation in Animations)
            {
                animation.Target = animation.Target ?? Target;
                await animation.Begin();
            }
        }
    }
}
