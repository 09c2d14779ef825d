/*
 * Places a hair overlay at the nose and a star overlay at the right cheek, both sized from the
 * distance between the eyes. The overlays are created on the first update and tweened to new
 * positions and scales on later updates. For the eye-open animation it plays one video. For the
 * mouth-open animation, the next UpdateAnimation call flies a mic to just below the lower lip,
 * plays a second video and sends the mic back. Every PrepareAnimation call schedules
 * StopAnimations after 3.5 seconds, which clears the running flag and destroys whatever video and
 * mic exist.
 */
using System;
using OpenCVForUnity;
using UnityEngine;
using DG.Tweening;
using Point = OpenCVForUnity.Point;
using Object = UnityEngine.Object;

namespace MelneNia.Masks
{
    public sealed class TwilightSparkle : CharacterMask, IAnimationSupport
    {
        public Transform Hair;
        public Transform Star;
        public Transform SourceAnimation1;
        public Transform SourceAnimation2;

        public Transform MicFromLeft;
        public Transform MicFromRight;

        private bool isVoiceAnimation;

        private Transform video;
        private Transform mic;

        private Transform hairNode;
        private Transform rightCheekNode;

        private bool animationStarted;

        public override void UpdateMask(Point[] points)
        {
            // 240 at an eye distance of 280, scaling linearly: an eye distance of 140 gives 120,
            // and the hair gets 126.
            float size = 240f * (points.DistanceBetweenEyes() / 280f);
            Vector3 scale = new Vector3(size, size, 1f);
            Vector3 hairScale = new Vector3(size * 1.05f, size * 1.05f, 1f);

            // Both nodes are created and destroyed together, so a null hairNode means neither
            // exists, either on the first call or after RemoveMask.
            if (hairNode == null)
            {
                hairNode = Object.Instantiate(Hair);
                rightCheekNode = Object.Instantiate(Star);

                hairNode.position = MakeVector(points.Nose());
                rightCheekNode.position = MakeVector(points.RightCheek());

                hairNode.localScale = hairScale;
                rightCheekNode.localScale = scale;
            }
            else
            {
                hairNode.MoveTo(MakeVector(points.Nose()));
                rightCheekNode.MoveTo(MakeVector(points.RightCheek()));

                hairNode.ScaleTo(hairScale);
                rightCheekNode.ScaleTo(scale);
            }
        }

        protected override void RemoveMask()
        {
            // The cheek node shares the hair node's lifetime, so this single check guards both.
            if (hairNode == null)
                return;

            Object.Destroy(hairNode.gameObject);
            Object.Destroy(rightCheekNode.gameObject);

            hairNode = null;
            rightCheekNode = null;
        }

        public override Roster Identifier
        {
            get { return Roster.TwilightSparkle; }
        }

        public void PrepareAnimation(CharacterAnimationType animation)
        {
            if (animation == CharacterAnimationType.EyeOpenAnimation)
            {
                // Kept so StopAnimations can destroy it when the timer fires.
                video = this.PlayVideo(SourceAnimation1);                
                isVoiceAnimation = false;
            }

            else if (animation == CharacterAnimationType.MouthOpenAnimation)
            {
                isVoiceAnimation = true;
                // Cleared so the next UpdateAnimation builds the mic sequence once.
                animationStarted = false;
            }

            IsAnimationRunning = true;

            // The 3.5-second timer starts here, not when the mic sequence starts.
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(3.5f);
            sequence.AppendCallback(StopAnimations);
            sequence.SetAutoKill(true);
        }

        public void UpdateAnimation(Point[] points)
        {
            if (!isVoiceAnimation)
                return;

            // Only the first call after a mouth-open prepare builds the sequence; later calls
            // ignore new face points.
            if (animationStarted)
                return;

            animationStarted = true;

            float size = 240f * (points.DistanceBetweenEyes() / 280f) * 0.8f;

            var pos = MakeVector(points.LowerLip());

            var lowerLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 10f));
            var upperRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 10f));
            // Negative one tenth of the visible world height: for a height of 10 this is -1, and
            // Min then keeps the mic at or below that line even if the lip is higher.
            var max = -Mathf.Abs(upperRight.y - lowerLeft.y) * 0.1f;
            var min = Mathf.Min(max, pos.y);

            Debug.LogFormat("Mic Pos : {0} / {1}", min, max);

            pos.y = min;
            pos.z = 10f;

            var sequence = DOTween.Sequence();

            mic = Object.Instantiate(MicFromLeft);
            // A scale of 75 at 216 dpi, growing linearly: 432 dpi gives 150.
            float micScale = (Screen.dpi / 216f) * 75f;
            mic.position = lowerLeft;
            mic.localScale = new Vector3(micScale, micScale, micScale);

            sequence.Append(
                this.mic.DOMove(pos, 1f)
                    .SetEase(Ease.InBounce));

            // Runs after the 1-second move, once the mic has reached the lip.
            sequence.AppendCallback(() =>
            {
                video = this.PlayVideo(SourceAnimation2);
                Debug.Log("Playing video");
            });
            sequence.AppendInterval(1.2f);

            sequence.Append(
                this.mic.DOMove(lowerLeft, 0.5f)
                    .SetEase(Ease.OutCubic));

            sequence.SetAutoKill(true);
        }

        public bool IsAnimationRunning { get; private set; }

        /// <summary>
        /// The null checks cover eye-open runs, which have no mic, and runs where the video has not
        /// started yet.
        /// </summary>
        private void StopAnimations()
        {
            IsAnimationRunning = false;

            if (video != null)
                Object.Destroy(video.gameObject);

            if (mic != null)
                Object.Destroy(mic.gameObject);

            video = null;
            mic = null;
        }
    }
}
