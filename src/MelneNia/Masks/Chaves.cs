/*
 * Overlays Chaves mask items on tracked face points and plays one of two timed animations on top.
 * UpdateMask creates the hat and cheek instances on its first call and eases them toward new
 * landmark positions on later calls. RemoveMask destroys them and then tears down any animation.
 * PrepareAnimation picks an animation from the requested type, marks it running and schedules
 * StopAnimations. UpdateAnimation, called each frame with the same points, creates or moves the
 * overlay nodes for whichever flag is set. A null node field means that item does not exist yet.
 */
using OpenCVForUnity;
using UnityEngine;
using DG.Tweening;

namespace MelneNia.Masks
{
    /// <summary> 
    /// Chaves mask, supports two animations by default
    /// </summary>
    public sealed class Chaves : CharacterMask, IAnimationSupport
    {
        /// <summary> 
        /// Prefabs for mask 
        /// </summary>
        public Transform Hat;
        public Transform LeftCheek;
        public Transform RightCheek;
        public Transform Suspender;
        // These are prefabs for mouth animation
        public Transform LeftEye;
        public Transform RightEye;
        public Transform Hearts;

        /// <summary> 
        /// Pooling transforms of main character items
        /// </summary>
        private Transform hatNode;
        private Transform leftCheekNode;
        private Transform rightCheekNode;
        private Transform suspenderNode;

        // Animation nodes
        private Transform LeftEyeNode;
        private Transform RightEyeNode;
        private Transform HeartsNode;

        /// <summary> 
        /// Animation prefabs
        /// </summary>        
        public Transform FloatingText;

        /// <summary> 
        /// Pooling transforms of animation objects
        /// </summary>        
        private Transform floatingTextNode;

        /// <summary> 
        /// Which animation type is currently shown - default do nothing
        /// </summary>
        private bool isIssoIssoIssoAnimation;
        private bool isKissAnimation;

        #region Implementing Abstract Classes

        public override Roster Identifier
        {
            get { return Roster.Chaves; }
        }

        /// <summary>
        /// A null hatNode means nothing has been created yet. The first call instantiates the items
        /// and snaps them into place. Later calls hand targets to CharacterEasing, so the items
        /// glide after the face instead of jumping.
        /// </summary>
        public override void UpdateMask(Point[] points)
        {
            float faceScale = points.ScaleBasedOnEyes();

            // Example: Modify position of a mask item
            if (hatNode == null) {
                hatNode = Instantiate (Hat);
                rightCheekNode = Instantiate (RightCheek);
                leftCheekNode = Instantiate (LeftCheek);

                hatNode.position = MakeVector (points.Nose ());
                rightCheekNode.position = MakeVector (points.RightCheek ());
                leftCheekNode.position = MakeVector (points.LeftCheek ());

                // Scaling is uniform in x and y from ScaleBasedOnEyes, and z stays 1.
                var scale = new Vector3 (faceScale, faceScale, 1);

                hatNode.localScale = scale;
                rightCheekNode.localScale = scale;
                leftCheekNode.localScale = scale;
            } else {
                CharacterEasing.MoveTo (hatNode, MakeVector (points.Nose ()));
                CharacterEasing.MoveTo (rightCheekNode, MakeVector (points.RightCheek ()));
                CharacterEasing.MoveTo (leftCheekNode, MakeVector (points.LeftCheek ()));

                var scale = new Vector3 (faceScale, faceScale, 1);
                CharacterEasing.ScaleTo (hatNode, scale);
                CharacterEasing.ScaleTo (rightCheekNode, scale);
                CharacterEasing.ScaleTo (leftCheekNode, scale);
            }
        }

        protected override void RemoveMask()
        {
            // The items are created together in UpdateMask, so hatNode stands for the whole set.
            if (hatNode == null) {
                return;
            }
            Destroy (hatNode.gameObject);
            Destroy (leftCheekNode.gameObject);
            Destroy (rightCheekNode.gameObject);

            hatNode = null;
            leftCheekNode = null;
            suspenderNode = null;
            rightCheekNode = null;

            StopAnimations ();
        }

        #endregion

        #region Animation Support
        /// <summary>
        /// ExplodesAnimation selects the floating text and MouthOpenAnimation the eyes-and-hearts
        /// overlay. Any other type leaves the flags as they were. StopAnimations never clears these
        /// flags, so UpdateAnimation keeps acting on the last chosen type whenever it is called.
        /// </summary>
        public void PrepareAnimation (CharacterAnimationType animationType)
        {
            // reset flags
            if (animationType == CharacterAnimationType.ExplodesAnimation) {
                isIssoIssoIssoAnimation = true;
                isKissAnimation = false;
            }

            if (animationType == CharacterAnimationType.MouthOpenAnimation) {
                isIssoIssoIssoAnimation = false;
                isKissAnimation = true;
            }

            IsAnimationRunning = true;

            // The sequence calls StopAnimations after 3.5 s for the text or 4.0 s for the kiss.
            // SetAutoKill frees the tween once it completes. Each call starts its own timer, so an
            // earlier timer still fires StopAnimations during a later run.
            Sequence s = DOTween.Sequence ();
            // AppendInterval to play the animation for some time. 
            // if isKissAnimtion, delay some more for the screen to appear again.
            s.AppendInterval (3.5f + (isKissAnimation ? 0.5f : 0));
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

        /// <summary>
        /// Destroys whichever overlay nodes exist and nulls every field, so the next
        /// UpdateAnimation builds fresh instances. The null checks let it run when nothing was
        /// created.
        /// </summary>
        private void StopAnimations ()
        {
            IsAnimationRunning = false;

            //Stop current animations
            if (LeftEyeNode != null) {
                Destroy (LeftEyeNode.gameObject);
            }

            if (RightEyeNode != null) {
                Destroy (RightEyeNode.gameObject);
            }

            if (HeartsNode != null) {
                Destroy (HeartsNode.gameObject);
            }

            if (floatingTextNode != null) {
                Destroy (floatingTextNode.gameObject);
            }
                
            LeftEyeNode = null;
            RightEyeNode = null;
            HeartsNode = null;
            floatingTextNode = null;
        }

        /// <summary>
        /// Update SOME character based on points
        /// Animations are known to last ~30FPS , update only on update calls.
        /// </summary>
        public void UpdateAnimation (Point[] points)
        {
            if (!isIssoIssoIssoAnimation && !isKissAnimation) {
                return;
            }

            if (isIssoIssoIssoAnimation) {
                UpdateIssoIssoIsso (points);
            }

            if (isKissAnimation) {
                UpdateKiss (points);
            }
        }

        private void UpdateIssoIssoIsso (Point[] points)
        {
            // PlayVideo runs once per run. Its transform is kept only so StopAnimations can
            // destroy it, and the points never move it.
            if (floatingTextNode == null) {
                floatingTextNode = this.PlayVideo (FloatingText, "CenterCenter");
            }
        }
        private void UpdateKiss (Point[] points)
        {
            // Grows linearly with eye distance: at 280 the scale is 240 × 1 × 0.6 = 144, at 350 it
            // is 180.
            float animationScale = 240 * (points.DistanceBetweenEyes () / 280) * 0.6f;
            Vector3 scale = new Vector3 (animationScale, animationScale, 1);

            Vector3 leftEyeNodePosition = MakeVector (points.LeftEye ());
            Vector3 rightEyeNodePosition = MakeVector (points.RightEye ());

            // Both eye overlays take the larger y so they sit on one line when the head tilts; for
            // example, ys of 100 and 108 both become 108.
            leftEyeNodePosition.y = Mathf.Max (leftEyeNodePosition.y, rightEyeNodePosition.y);
            rightEyeNodePosition.y = leftEyeNodePosition.y;

            // LeftEyeNode stands for the kiss set. The hearts video starts once here, and only the
            // eye nodes follow later frames.
            if (LeftEyeNode == null) {
                HeartsNode = this.PlayVideo (Hearts, "TopCenter");

                LeftEyeNode = Instantiate (LeftEye);
                RightEyeNode = Instantiate (RightEye);

                LeftEyeNode.position = leftEyeNodePosition;
                RightEyeNode.position = rightEyeNodePosition;

                LeftEyeNode.localScale = scale;
                RightEyeNode.localScale = scale;
            } else {
                CharacterEasing.MoveTo (LeftEyeNode, leftEyeNodePosition);
                CharacterEasing.MoveTo (RightEyeNode, rightEyeNodePosition);

                CharacterEasing.ScaleTo (LeftEyeNode, scale);
                CharacterEasing.ScaleTo (RightEyeNode, scale);
            }
        }
        #endregion
    }
}
