using DG.Tweening;
using MelneNia.Masks;
using UnityEngine;

namespace MelneNia
{
    /// <summary>
    /// Eases a transform towards a new position or scale over one camera frame, so the masks
    /// follow the face smoothly between tracked frames.
    /// </summary>
    public static class CharacterEasing
    {
        public static void MoveTo(this Transform t, Vector3 position)
        {
            t.DOMove(position, CharacterMask.DefaultFrameSize);
        }

        public static void ScaleTo(this Transform t, Vector3 scale)
        {
            t.DOScale(scale, CharacterMask.DefaultFrameSize);
        }
    }
}
