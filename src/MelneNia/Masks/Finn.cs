using OpenCVForUnity;
using UnityEngine;
using DG.Tweening;

namespace MelneNia.Masks
{
    /// <summary> 
    /// Finn-Mask, supports two animations by default
    /// </summary>
    public sealed class Finn : CharacterMask, IAnimationSupport
    {

        /// <summary> 
        /// Prefabs for mask 
        /// </summary>
        public Transform Hat;

        /// <summary> 
        /// Animation prefabs
        /// </summary>        
        public Transform Mouth;
        public Transform AlternateHat;
        public Transform Jake;

        /// <summary> 
        /// Pooling transforms of main character items
        /// </summary>
        private Transform hatNode;

        /// <summary> 
        /// Pooling transforms of animation objects
        /// </summary>        
        private Transform currentAnimation;
        private Transform jakeAnimation;

        /// <summary> 
        /// Which animation type is currently shown - default do nothing
        /// </summary>
        private bool isMouthAnimation;
        private bool isJakeAnimation;
        private Transform Arm;

        #region Implementing Abstract Classes

        public override Roster Identifier {
            get { return Roster.Finn; }
        }

        public override void UpdateMask (Point[] points)
        {
            // Eye-based scaling is used for the hat rather than ear distance.
            float faceScale = points.ScaleBasedOnEyes ();
            Vector3 scale = new Vector3 (faceScale, faceScale, 1);

            // Example: Modify position of a mask item
            if (hatNode == null) {
                hatNode = Instantiate (Hat);
                hatNode.position = MakeVector (points.Nose ());
                hatNode.localScale = scale;
            } else {
                CharacterEasing.MoveTo (hatNode, MakeVector (points.Nose ()));
                CharacterEasing.ScaleTo (hatNode, scale);
            }
        }

        protected override void RemoveMask ()
        {
            // If the hat was never created, this returns before StopAnimations runs.
            if (hatNode == null) {
                return;
            }	

            Destroy (hatNode.gameObject);
            hatNode = null;

            // maybe the remove function is called while the animation is running, 
            // so stop, cleanup, so that it will be removed on not used
            StopAnimations ();
        }

        #endregion

        #region Animation Support

        public void PrepareAnimation (CharacterAnimationType animationType)
        {
            if (animationType == CharacterAnimationType.ExplodesAnimation) {
                isMouthAnimation = false;
                isJakeAnimation = true;
            }

            if (animationType == CharacterAnimationType.MouthOpenAnimation) {
                isMouthAnimation = true;
                isJakeAnimation = false;
            }

            IsAnimationRunning = true;

            Sequence s = DOTween.Sequence ();
            // AppendInterval to play the animation for some time. 
            s.AppendInterval (3.5f + (isJakeAnimation ? 1.0f : 0));
            s.AppendCallback (StopAnimations);
            s.SetAutoKill (true);
        }

        /// <summary>
        ///  How to turn off animation - Needs extra scene for other characters
        /// </summary>
        public bool IsAnimationRunning {
            get;
            private set;
        }

        private void StopAnimations ()
        {
            IsAnimationRunning = false;

            if (currentAnimation != null) {
                Destroy (currentAnimation.gameObject);
            }

            if (jakeAnimation != null) {
                Destroy (jakeAnimation.gameObject);
            }

            // The Jake animation hides the hat, so stopping shows it again whenever it still
            // exists.
            if (hatNode != null) {
                hatNode.gameObject.SetActive (true);
            }

            // Both fields are cleared so the next animation spawns fresh objects.
            currentAnimation = null;
            jakeAnimation = null;
        }

        /// <summary>
        /// Update SOME character based on points
        /// Animations are known to last ~30FPS , update only on update calls.
        /// </summary>
        public void UpdateAnimation (Point[] points)
        {
            if (!isMouthAnimation && !isJakeAnimation) {
                return;
            }

            if (isMouthAnimation) {
                UpdateMouth (points);
            }

            if (isJakeAnimation) {
                UpdateJake (points);
            }
        }

        private void UpdateMouth (Point[] points)
        {

            // Example: Modify scale of a mask item
            float animationScale = points.ScaleBasedOnEyes ();
            Vector3 s = new Vector3 (animationScale, animationScale, 1);

            // The mouth is spawned once and its animator triggered once; later frames only ease
            // position and scale.
            if (currentAnimation == null) {
                currentAnimation = Instantiate (Mouth);
                currentAnimation.GetComponent<Animator> ().SetTrigger ("babble");
                // Landmark 66 anchors the mouth item.
                currentAnimation.position = MakeVector (points [66]);
                currentAnimation.localScale = s;
            } else {
                CharacterEasing.MoveTo (currentAnimation, MakeVector (points [66]));
                CharacterEasing.ScaleTo (currentAnimation, s);
            }
        }

        private void UpdateJake (Point[] points)
        {

            // Example: Modify scale of a mask item
            float animationScale = 240 * (points.DistanceBetweenEyes () / 280) * 0.7f;
            Vector3 s = new Vector3 (animationScale, animationScale, 1);

            // Jake's transform marks whether this animation has started; the alternate hat is kept
            // in currentAnimation so StopAnimations removes it too.
            if (jakeAnimation == null) {
                currentAnimation = Instantiate (AlternateHat);

                Transform t = Instantiate (Jake);
                t.localScale = s;

                currentAnimation.localScale = s;
                currentAnimation.position = MakeVector (points.Nose ());
                // The regular hat is hidden while the alternate hat shows, and StopAnimations
                // makes it visible again.
                hatNode.gameObject.SetActive (false);

                // Jake starts off-screen to the left at z = 10 and returns to the same point.
                var initial = new Vector3 (width * -1.5f, halfHeight * 0.25f, 10);
                t.position = initial;

                Sequence sequence = DOTween.Sequence ();
                // The flight moves in for 1 s, waits 0.7 s in total, then leaves for 1 s, which is
                // 2.7 s and ends before the 4.5 s stop.
                sequence.Append (t.DOMove (MakeVector (points.Nose ()), 1).SetEase (Ease.OutCubic));
                sequence.AppendInterval (0.5f);
                sequence.AppendInterval (0.2f);
                sequence.Append (t.DOMove (initial, 1).SetEase (Ease.InCubic));
                sequence.SetAutoKill (true);
                jakeAnimation = t;
            } else if (currentAnimation != null) {
                // The alternate hat jumps straight to the nose without easing, keeping it pinned
                // under the flying sidekick.
                currentAnimation.position = MakeVector (points.Nose ());
            }
        }

        #endregion
    }
}
