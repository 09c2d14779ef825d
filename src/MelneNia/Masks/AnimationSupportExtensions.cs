using UnityEngine;

namespace MelneNia.Masks
{
    /// <summary>
    /// Helpers shared by the animated masks.
    /// </summary>
    public static class AnimationSupportExtensions
    {
        /// <summary>
        /// Scale of every video prefab on each axis; the debug panel edits it.
        /// </summary>
        public static float VideoScale = 100f;

        /// <summary>
        /// Instantiates a video prefab at an anchor of the view ("CenterCenter" the centre of the
        /// screen, "TopCenter" the middle of its top edge), scaled by VideoScale, and returns it.
        /// </summary>
        public static Transform PlayVideo(this IAnimationSupport support, Transform prefab, string anchor = "CenterCenter")
        {
            float screenY;
            switch (anchor)
            {
                case "TopCenter":
                    screenY = Screen.height;
                    break;
                case "CenterCenter":
                    screenY = Screen.height / 2f;
                    break;
                default:
                    Debug.LogWarningFormat("Unknown video anchor {0}; using CenterCenter", anchor);
                    screenY = Screen.height / 2f;
                    break;
            }

            var video = Object.Instantiate(prefab);
            video.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, screenY, 10));
            video.localScale = new Vector3(VideoScale, VideoScale, VideoScale);

            return video;
        }
    }
}
