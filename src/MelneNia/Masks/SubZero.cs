/*
 * Shows one SubZero mask between the nose and the centre of the eyes, sized from eye distance,
 * plus two animations: a video for HeadAnimation and a face-following overlay for
 * MouthOpenAnimation. UpdateMask creates the mask on its first call and afterwards moves, scales
 * and, depending on static switches, rotates it. PrepareAnimation starts the chosen animation and
 * schedules StopAnimations 3.5 s later. UpdateAnimation builds and then tracks the overlay only in
 * the mouth case, and RemoveMask destroys both the mask and any animation node.
 */
using System;
using OpenCVForUnity;
using MelneNia.Masks;
using UnityEngine;
using DG.Tweening;

namespace MelneNia.Masks
{
    public sealed class SubZero : CharacterMask, IAnimationSupport
    {
        /// <summary>
        /// These tuning fields are static, so a change applies to every SubZero instance at once.
        /// </summary>
        public static float Scale = 1.5f;
        public static float zIndex = 500.0f;

        public Transform SourceMask;
        public Transform SourceAnimation1;
        public Transform SourceAnimation2;

        Transform Mask;
        Transform currentAnimation;

        bool isMouthAnimation;

        public static bool useRotation = false;
        public static bool useLocalRotation = false;
        public static bool useTweenRotation = false;

        Quaternion originalRotation;

        public override void UpdateMask(Point[] points)
        {
            // With an eye distance of 280, ScaleBasedOnEyes gives 210 and the mask scale becomes
            // 315.
            var scale = points.ScaleBasedOnEyes() * Scale;
            var scaleVector = new Vector3(scale, scale, scale);

            var point = SubZero.MedianPoint(points.Nose(), points.EyeCenter());
            var position = MakeVector(point);

            // The depth is fixed at zIndex (500 by default) in place of whatever MakeVector
            // produced.
            position.z = zIndex;

            if (Mask == null)
            {
                this.Mask = GameObject.Instantiate<Transform>(this.SourceMask);
                this.Mask.position = position;
                this.Mask.localScale = scaleVector;

                // The rotation at creation is kept so that turning useRotation off snaps the mask
                // back to it.
                originalRotation = this.Mask.rotation;
            }
            else
            {
                // Rotation handling only runs on later frames; the first frame keeps the prefab's
                // rotation.
                Mask.MoveTo(position);
                Mask.ScaleTo(scaleVector);

                // Without tweening the rotation is set at once; tweened rotation uses local or world
                // space depending on useLocalRotation.
                if (useRotation)
                {
                    if(!useTweenRotation)
                    {
                        Mask.eulerAngles = SimplePositioner.rotation;
                    }
                    else
                    if(useLocalRotation)
                    {
                        Mask.DOLocalRotate(SimplePositioner.rotation, DefaultFrameSize).SetEase(Ease.InOutSine);
                    }
                    else
                    {
                        Mask.DORotate(SimplePositioner.rotation, DefaultFrameSize).SetEase(Ease.InOutSine);
                    }   
                }
                else
                {
                    Mask.rotation = originalRotation;
                }
            }
        }

        /// <summary>
        /// Midpoint of two points, whereas PointExtensions.MedianPoint works on array indices.
        /// </summary>
        private static Point MedianPoint(Point a, Point b)
        {
            var x = (float)(a.x + b.x) / 2.0f;
            var y = (float)(a.y + b.y) / 2.0f;
            return new Point(x, y);
        }

        protected override void RemoveMask()
        {
            // Mask and animation node are created at different times, so each needs its own null
            // check.
            if (Mask != null)
            {
                UnityEngine.Object.Destroy(Mask.gameObject);
            }

            if(this.currentAnimation != null)
            {
                UnityEngine.Object.Destroy(currentAnimation.gameObject);
            }
            currentAnimation = null;

            Mask = null;
        }

        public override Roster Identifier
        {
            get
            {
                return Roster.SubZero;
            }
        }

        public void PrepareAnimation(CharacterAnimationType animation)
        {
            // The head video starts at once through PlayVideo; clearing isMouthAnimation makes
            // UpdateAnimation return without touching it.
            if(animation == CharacterAnimationType.HeadAnimation)
            {
                this.currentAnimation = this.PlayVideo(this.SourceAnimation1, "CenterCenter");
                isMouthAnimation = false;
            }

            // The mouth case creates nothing here; UpdateAnimation builds its node on the next
            // frame that has landmarks.
            if (animation == CharacterAnimationType.MouthOpenAnimation)
            {
                isMouthAnimation = true;
            }

            IsAnimationRunning = true;

            // Waits 3.5 s, then StopAnimations destroys whichever animation node is held.
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(3.5f);
            sequence.AppendCallback(this.StopAnimations);
            sequence.SetAutoKill(true);
        }
               
        public void UpdateAnimation(Point[] points)
        {
            if (!isMouthAnimation)
            {
                return;
            }

            // An eye distance of 280 gives 240 × 0.8 = 192; the overlay is centred on EyeCenter.
            var scale = 240.0f * (points.DistanceBetweenEyes() / 280.0f) * 0.8f;
            var desiredScale = new Vector3(scale, scale, 1.0f);

            var point = points.EyeCenter();
            var desiredPosition = MakeVector(point);

            // The first mouth frame instantiates SourceAnimation2 with direct position and scale;
            // later frames pass through MoveTo and ScaleTo.
            if (currentAnimation == null)
            {

                var animationNode = GameObject.Instantiate<Transform>(this.SourceAnimation2);

                animationNode.position = desiredPosition;
                animationNode.localScale = desiredScale;

                currentAnimation = animationNode;
            }
            else
            {
                this.currentAnimation.MoveTo(desiredPosition);
                this.currentAnimation.ScaleTo(desiredScale);
            }
        }
        public bool IsAnimationRunning { get; private set; }

        private void StopAnimations()
        {
            this.IsAnimationRunning = false;

            if (currentAnimation != null)
            {
                UnityEngine.Object.Destroy(currentAnimation.gameObject);
            }

            this.currentAnimation = null;
        }
    }
}
