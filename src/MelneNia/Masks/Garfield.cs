/*
 * Draws a Garfield face over tracked face points and shows one of two timed overlays. UpdateMask
 * instantiates faceEyesOpenNode at landmark 41 on its first call and eases its position and scale
 * afterwards. RemoveMask destroys the face along with any overlay. PrepareAnimation sets a type
 * flag, marks the animation running and schedules StopAnimations after 3.5 s. UpdateAnimation,
 * called per frame, creates or moves the single overlay kept in currentAnimation, a field that
 * both animation types share.
 */
using OpenCVForUnity;
using UnityEngine;
using DG.Tweening;

namespace MelneNia.Masks
{
    /// <summary> 
    /// Garfield-Mask, supports two animations by default
    /// </summary>
    public sealed class Garfield : CharacterMask, IAnimationSupport
    {

        /// <summary> 
        /// Prefabs for mask 
        /// </summary>
        public Transform FaceEyesOpen;
        private Transform faceEyesOpenNode;

        /// <summary> 
        /// Animation prefabs
        /// </summary>        
        public Transform TextBalloon;
        public Transform MouthAnimation;

        /// <summary> 
        /// Pooling transforms of animation objects
        /// </summary>        
        private Transform currentAnimation;

        /// <summary> 
        /// Which animation type is currently shown - default do nothing
        /// </summary>
        private bool isIHateMondaysAnimation;
        private bool isIAmHungryAnimation;

        #region Implementing Abstract Classes

        public override Roster Identifier {
            get { return Roster.Garfield; }
        }

        public override void UpdateMask (Point[] points)
        {
            Quaternion rotation = Quaternion.identity;
            // Landmark 41 anchors both the face here and the hungry overlay in updateIAmHungry.
            Vector3 position = MakeVector (points [41].x, points [41].y);
            float faceScale = points.ScaleBasedOnEyes ();
            Vector3 scale = new Vector3 (faceScale, faceScale, 1);

            // Example: Modify position of a mask item
            if (faceEyesOpenNode == null) {
                // Passing position and rotation to Instantiate places the face in one step.
                // SetActive(true) shows it even if the prefab is stored inactive.
                faceEyesOpenNode = (Transform)Object.Instantiate (FaceEyesOpen, position, rotation);
                faceEyesOpenNode.gameObject.SetActive (true);
                faceEyesOpenNode.localScale = scale;
            } else {
                CharacterEasing.MoveTo (faceEyesOpenNode, position);
                CharacterEasing.ScaleTo (faceEyesOpenNode, scale);
            }
        }

        protected override void RemoveMask ()
        {
            Debug.Log ("Removing");
            // A null face node means UpdateMask has not run since the last removal, so the rest of
            // the method is skipped.
            if (faceEyesOpenNode == null) {
                return;
            }	

            Destroy (faceEyesOpenNode.gameObject);

            // maybe the remove function is called while the animation is running, 
            // so stop, cleanup, so that it will be removed on not used
            if (currentAnimation != null) {
                Destroy (currentAnimation.gameObject);
            }

            // Clearing both fields makes the next UpdateMask and UpdateAnimation build new
            // instances.
            faceEyesOpenNode = null; 
            currentAnimation = null;
        }

        #endregion

        #region Animation Support

        /// <summary>
        /// ExplodesAnimation selects the text balloon and MouthOpenAnimation the mouth overlay, and
        /// any other type keeps the old flags. Both overlays live in currentAnimation. If the type
        /// changes while an overlay still exists, that instance is kept and only repositioned, not
        /// replaced by the other prefab.
        /// </summary>
        public void PrepareAnimation (CharacterAnimationType animationType)
        {
            if (animationType == CharacterAnimationType.ExplodesAnimation) {
                isIHateMondaysAnimation = true;
                isIAmHungryAnimation = false;
            }

            if (animationType == CharacterAnimationType.MouthOpenAnimation) {
                isIHateMondaysAnimation = false;
                isIAmHungryAnimation = true;
            }

            IsAnimationRunning = true;

            // Both types run 3.5 s before StopAnimations. SetAutoKill frees the sequence once it
            // completes.
            Sequence s = DOTween.Sequence ();
            // AppendInterval to play the animation for some time. 
            s.AppendInterval (3.5f);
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
        /// Removes only the overlay. The face node and the type flags are left untouched.
        /// </summary>
        private void StopAnimations ()
        {
            IsAnimationRunning = false;

            if (currentAnimation != null) {
                Destroy (currentAnimation.gameObject);
            }

            currentAnimation = null;
        }

        /// <summary>
        /// Update SOME character based on points
        /// Animations are known to last ~30FPS , update only on update calls.
        /// </summary>
        public void UpdateAnimation (Point[] points)
        {
            if (!isIAmHungryAnimation && !isIHateMondaysAnimation) {
                return;
            }

            if (isIHateMondaysAnimation) {
                updateIHateMondays (points);
            }

            if (isIAmHungryAnimation) {
                updateIAmHungry (points);
            }
        }

        private void updateIHateMondays (Point[] points)
        {
            // The 17–37 distance is subtracted from landmark 18's y; for example, y 200 with a
            // distance of 30 gives 170. The screen direction of that shift depends on MakeVector.
            var eyebrowDistance = Vector3.Distance (new Vector3 ((float)points [17].x, (float)points [17].y, 0), new Vector3 ((float)points [37].x, (float)points [37].y, 0));
            var position = MakeVector(points[18].x, points[18].y - eyebrowDistance);

            float faceScale = points.ScaleBasedOnEyes ();
            Vector3 scale = new Vector3 (faceScale, faceScale, 1);


            // The balloon is created on the first frame of a run, then eased to follow the face.
            if (currentAnimation == null) {
                currentAnimation = Instantiate (TextBalloon);
                currentAnimation.localScale = scale;
                currentAnimation.position = position;
            } else {
                CharacterEasing.ScaleTo (currentAnimation, scale);
                CharacterEasing.MoveTo (currentAnimation, position);
            }
        }

        private void updateIAmHungry (Point[] points)
        {
            // Scale is linear in eye distance: 350 gives 240 × 1.25 × 0.8 = 240.
            float animationScale = 240 * (points.DistanceBetweenEyes () / 280) * 0.8f;
            Vector3 scale = new Vector3 (animationScale, animationScale, 1);
            Vector3 position = MakeVector (points [41]);

            if (currentAnimation == null) {
                Transform animation = Instantiate (MouthAnimation);
                animation.position = position;
                animation.localScale = scale;
                currentAnimation = animation;
            } else {
                CharacterEasing.MoveTo (currentAnimation, position);
                CharacterEasing.ScaleTo (currentAnimation, scale);
            }
        }

        #endregion
    }
}
