using OpenCVForUnity;

namespace MelneNia.Masks
{
    /// <summary>
    /// A character's mask as NorbenoApp drives it: added on the first frame with a face, updated
    /// on each later one, destroyed when the face is gone.
    /// </summary>
    public interface ICharacterMask
    {
        /// <summary>
        /// True while the mask is on screen; NorbenoApp sets it after AddMask and DestroyMask.
        /// </summary>
        bool Active { get; set; }

        /// <summary>
        /// Places the mask for the first time. Width and height are the camera's frame size as it
        /// delivers it; scale maps camera pixels to the OpenCV image.
        /// </summary>
        void AddMask(Point[] points, float width, float height, float scale);

        /// <summary>
        /// Moves the mask to the newly tracked landmarks.
        /// </summary>
        void UpdateMask(Point[] points);

        void DestroyMask();

        /// <summary>
        /// The character's display name.
        /// </summary>
        string Name();
    }
}
