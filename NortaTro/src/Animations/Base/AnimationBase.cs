using System.Threading.Tasks;
using Xamarin.Forms;

namespace NortaTro.Animations.Base
{
    /// <summary>
    /// An animation declared in XAML: what it moves (Target) and how long it takes in milliseconds.
    /// </summary>
    public abstract class AnimationBase : BindableObject
    {
        public VisualElement Target { get; set; }

        public uint Duration { get; set; } = 1000;

        /// <summary>
        /// Runs the animation on its target; without a target nothing happens.
        /// </summary>
        public Task Begin()
        {
            return Target == null ? Task.CompletedTask : BeginAnimation();
        }

        protected abstract Task BeginAnimation();
    }
}
