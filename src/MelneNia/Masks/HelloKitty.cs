/*
 * Places Hello Kitty nose, cheek and ear items over tracked face points and shows one of two timed
 * overlays. UpdateMask derives each item's position from averages and offsets of landmarks; it
 * instantiates the items on the first call and eases them afterwards. PrepareAnimation sets a type
 * flag, marks the animation running and schedules StopAnimations after 3.5 s. UpdateAnimation,
 * called per frame, builds either the hand-and-eyes overlay or the hearts overlay. RemoveMask runs
 * StopAnimations first, then destroys the face items.
 */
using OpenCVForUnity;
using UnityEngine;
using DG.Tweening;

namespace MelneNia.Masks
{
    /// <summary> 
    /// HelloKitty-Mask, supports two animations by default
    /// </summary>
    public sealed class HelloKitty : CharacterMask, IAnimationSupport
    {
        /// <summary> 
        /// Prefabs for mask 
        /// </summary>
        public Transform Nose;
        public Transform LeftEar;
        public Transform RightEar;
        public Transform RightCheek;
        public Transform LeftCheek;
        public Transform RightEye;
        public Transform LeftEye;
        public Transform Hearts;
        public Transform Hand;
        public Transform MaskAnimation;
        public ParticleSystem HeartsParticleSystem;

        /// <summary> 
        /// Pooling transforms of main character items
        /// </summary>
        private Transform noseNode;
        private Transform leftEarNode;
        private Transform rightEarNode;
        private Transform rightCheekNode;
        private Transform leftCheekNode;
        private Transform rightEyeNode;
        private Transform leftEyeNode;
        private Transform heartsNode;
        private Transform handNode;
        /// <summary>
        /// Particle instance created with the hearts overlay and destroyed in StopAnimations.
        /// </summary>
        private ParticleSystem ParticlesOfHeart;

        /// <summary> 
        /// Which animation type is currently shown - default do nothing
        /// </summary>
        private bool isHeartsAnimation;
        private bool isHandAnimation;

        #region Implementing Abstract Classes

        public override Roster Identifier {
            get { return Roster.HelloKitty; }
        }

        public override void UpdateMask (Point[] points)
        {
            var rotation = Quaternion.identity;

            float faceScale = points.ScaleBasedOnEyes ();

            // The nose and both cheeks share the mean y of landmarks 46 and 47, so they sit in one
            // row. Each cheek's x is a midpoint; for example, x values of 300 and 400 give 350.
            float yPosition = (float)(points[46].y + points[47].y) / 2;
            Vector3 nosePosition = MakeVector ((points[46].x + points[47].x) / 2, yPosition);
            Vector3 rightCheekPosition = MakeVector ((points[43].x + points [13].x) / 2, yPosition);
            Vector3 leftCheekPosition = MakeVector ((points[39].x + points[1].x) / 2, yPosition);

            // Each ear is lifted above its anchor (landmark 18 or 24) by a separate landmark
            // distance, 17–37 on one side and 31–23 on the other, so the two ears can sit at
            // different heights.
            var eyebrowDistance = Vector3.Distance(new Vector3 ((float)points[17].x, (float)points[17].y, 0), new Vector3 ((float)points[37].x, (float)points[37].y, 0));
            var eyebrowDistanceRight = Vector3.Distance(new Vector3 ((float)points[31].x, (float)points[31].y, 0), new Vector3 ((float)points[23].x, (float)points[23].y, 0));
            Vector3 leftEarPosition = MakeVector (points [18].x, points [18].y - eyebrowDistance);
            Vector3 rightEarPosition = MakeVector (points [24].x, points [24].y - eyebrowDistanceRight);

            Vector3 scale = new Vector3 (faceScale, faceScale, 1);

            // Example: Modify position of a mask item
            if (noseNode == null) {
                // Field names do not match prefab names. leftCheekNode and leftEarNode hold the
                // RightCheek and RightEar prefabs, and the cheek nodes start at the opposite-named
                // positions. The else branch eases each field to the same position it was created
                // at, so the pairing holds on every frame.
                noseNode = (Transform)Instantiate (Nose, nosePosition, rotation);
                leftCheekNode = (Transform)Instantiate (RightCheek, rightCheekPosition, rotation);
                rightCheekNode = (Transform)Instantiate (LeftCheek, leftCheekPosition, rotation);
                leftEarNode = (Transform)Instantiate (RightEar, leftEarPosition, rotation);
                rightEarNode = (Transform)Instantiate (LeftEar, rightEarPosition, rotation);

                noseNode.localScale = scale;
                leftEarNode.localScale = scale;
                leftCheekNode.localScale = scale;
                rightCheekNode.localScale = scale;
                rightEarNode.localScale = scale;
            } else {
                CharacterEasing.MoveTo (noseNode, nosePosition);
                CharacterEasing.MoveTo (rightCheekNode, leftCheekPosition);
                CharacterEasing.MoveTo (leftCheekNode, rightCheekPosition);
                CharacterEasing.MoveTo (leftEarNode, leftEarPosition);
                CharacterEasing.MoveTo (rightEarNode, rightEarPosition);

                CharacterEasing.ScaleTo (noseNode, scale);
                CharacterEasing.ScaleTo (leftEarNode, scale);
                CharacterEasing.ScaleTo (leftCheekNode, scale);
                CharacterEasing.ScaleTo (rightCheekNode, scale);
                CharacterEasing.ScaleTo (rightEarNode, scale);
            }
        }

        /// <summary>
        /// Stopping first clears the overlays even when the face items were never created and the
        /// early return follows.
        /// </summary>
        protected override void RemoveMask ()
        {
            StopAnimations ();
            if (noseNode == null) {
                return;
            }	

            Destroy (noseNode.gameObject);
            Destroy (leftEarNode.gameObject);
            Destroy (rightEarNode.gameObject);
            Destroy (rightCheekNode.gameObject);
            Destroy (leftCheekNode.gameObject);

            noseNode = null;
            leftEarNode = null;
            rightEarNode = null;
            rightCheekNode = null;
            leftCheekNode = null;

            // StopAnimations has already destroyed and nulled the eye nodes, so these assignments
            // leave the fields as they are.
            rightEyeNode = null;
            leftEyeNode = null;
        }

        #endregion

        #region Animation Support

        /// <summary>
        /// ExplodesAnimation selects the hand with eyes, and MouthOpenAnimation selects the hearts.
        /// Any other type keeps the previous flags, and the 3.5 s timer is scheduled regardless.
        /// </summary>
        public void PrepareAnimation (CharacterAnimationType animationType)
        {
            if (animationType == CharacterAnimationType.ExplodesAnimation) {
                isHeartsAnimation = false;
                isHandAnimation = true;
            }

            if (animationType == CharacterAnimationType.MouthOpenAnimation) {
                isHeartsAnimation = true;
                isHandAnimation = false;
            }

            IsAnimationRunning = true;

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
        /// Destroys each overlay object that exists, including the particle instance, and nulls the
        /// overlay node fields.
        /// </summary>
        private void StopAnimations ()
        {
            IsAnimationRunning = false;

            //Stop current animations
            if (rightEyeNode != null) {
                Destroy (rightEyeNode.gameObject);
            }

            if (leftEyeNode != null) {
                Destroy (leftEyeNode.gameObject);
            }

            if (handNode != null) {
                Destroy (handNode.gameObject);
            }

            if (heartsNode != null) {
                Destroy (heartsNode.gameObject);
            }

            if (ParticlesOfHeart != null) {
                Destroy (ParticlesOfHeart.gameObject);
            }
                
            heartsNode = null;
            handNode = null;
            leftEyeNode = null;
            rightEyeNode = null;
        }

        /// <summary>
        /// Update SOME character based on points
        /// Animations are known to last ~30FPS , update only on update calls.
        /// </summary>
        public void UpdateAnimation (Point[] points)
        {
            if (!isHeartsAnimation && !isHandAnimation) {
                return;
            }

            if (isHeartsAnimation) {
                UpdateHearts (points);
            }

            if (isHandAnimation) {
                UpdateHands (points);
            }
        }

        private void UpdateHands (Point[] points)
        {
            // Scale is linear in eye distance: 280 gives 240 × 1 × 0.8 = 192.
            float animationScale = 240 * (points.DistanceBetweenEyes () / 280) * 0.8f;
            Vector3 scale = new Vector3 (animationScale, animationScale, 1);

            float yPosition = (float)(points[46].y + points[47].y) / 2;
            Vector3 rightCheekPosition = MakeVector ((points[43].x + points [13].x) / 2, yPosition);

            // The hand is offset from the right-cheek point by multiples of the 17–37 distance.
            // With a distance of 20 it sits 22 units left and 60 units lower in y, and its z is 0.
            Vector3 HandPosition = new Vector3(rightCheekPosition.x - points.Distance(17,37)*1.1f, rightCheekPosition.y - points.Distance(17,37)*3, 0);

            // handNode stands for the set: the eyes and the hand are created together and eased
            // together afterwards.
            if (handNode == null) {
                leftEyeNode = Instantiate (LeftEye);
                rightEyeNode = Instantiate (RightEye);
                handNode = Instantiate (Hand);

                leftEyeNode.position = MakeVector (points.LeftEye ());
                rightEyeNode.position = MakeVector (points.RightEye ());
                handNode.position = HandPosition;

                leftEyeNode.localScale = scale;
                rightEyeNode.localScale = scale;
                handNode.localScale = scale;
            } else {
                CharacterEasing.MoveTo (leftEyeNode, MakeVector (points.LeftEye ()));
                CharacterEasing.MoveTo (rightEyeNode, MakeVector (points.RightEye ()));
                CharacterEasing.MoveTo (handNode, HandPosition);

                CharacterEasing.ScaleTo (leftEyeNode, scale);
                CharacterEasing.ScaleTo (rightEyeNode, scale);
                CharacterEasing.ScaleTo (handNode, scale);
            }
        }

        private void UpdateHearts (Point[] points)
        {
            var eyebrowDistance = Vector3.Distance(new Vector3 ((float)points[17].x, (float)points[17].y, 0), new Vector3 ((float)points[37].x, (float)points[37].y, 0));
            var eyebrowDistanceRight = Vector3.Distance(new Vector3 ((float)points[31].x, (float)points[31].y, 0), new Vector3 ((float)points[23].x, (float)points[23].y, 0));

            // Takes the smaller of the two candidate heights. For example, with landmark 18 at y
            // 200 and a distance of 30 the first is 140; with landmark 24 at y 210 and a distance
            // of 25 the second is 185; the result is 140.
            var heartsY = Mathf.Min ((float)(points [18].y - eyebrowDistance*2), (float)(points [24].y - eyebrowDistanceRight));

            Vector3 heartsPosition = MakeVector ((points [46].x + points [47].x) / 2, heartsY);
            // A fixed depth of 11 is set after MakeVector, replacing whatever z it produced.
            heartsPosition.z = 11;

            // The hearts are placed only once per run and never follow later frames. Zoom is the
            // larger screen side divided by 12; for example, 1920 gives 160.
            if (heartsNode == null) {
                Debug.Log ("Displaying / updating nodes");
                float zoom = Mathf.Max (Screen.width, Screen.height) / 12f;

                heartsNode = Instantiate (Hearts);
                heartsNode.position = heartsPosition;
                heartsNode.localScale = new Vector3 (zoom, zoom, zoom);
                // The hearts node is hidden at once, so only the particle system shows. The node
                // is kept because its non-null value stops later frames from creating the hearts
                // again.
                heartsNode.gameObject.SetActive (false);

                ParticlesOfHeart = Instantiate (HeartsParticleSystem);
                ParticlesOfHeart.transform.localScale = new Vector3 (zoom, zoom, zoom);
                ParticlesOfHeart.transform.position = heartsPosition;		
                Debug.Log ("Updated");
            }
        }

        #endregion
    }
}
