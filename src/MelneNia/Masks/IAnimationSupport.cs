using OpenCVForUnity;

namespace MelneNia.Masks
{
    /// <summary>
    /// A mask that plays animations when NorbenoApp recognises a gesture.
    /// </summary>
    public interface IAnimationSupport
    {
        /// <summary>
        /// Starts the animation of the given type.
        /// </summary>
        void PrepareAnimation(CharacterAnimationType animation);

        /// <summary>
        /// Called with each frame's landmarks while the animation runs.
        /// </summary>
        void UpdateAnimation(Point[] points);

        bool IsAnimationRunning { get; }
    }
}
