/*
 * Names the easing curves an animation can choose; the members are numbered 0 to 10 in declaration
 * order, so inserting one shifts the later numbers.
 */
namespace NortaTro.Animations.Base
{
    /// <summary>
    /// Easing of an animation.
    /// </summary>
    public enum EasingType
    {
        Linear,
        SinOut,
        SinIn,
        SinInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        BounceIn,
        BounceOut,
        SpringIn,
        SpringOut
    }
}
