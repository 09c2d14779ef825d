/*
 * Places Olivia's face props (hair, two eyes, right cheek) as prefab instances on detected face
 * landmarks and adds two timed effects: a crown that slides in over the hair and back out, and a
 * cat that crosses the bottom of the view below a meow image. UpdateMask creates the four prop
 * nodes on its first call and moves and rescales them on later calls, and RemoveMask destroys
 * them. PrepareAnimation picks the effect from the animation type, marks the animation running and
 * schedules StopAnimations 3.5 s later. UpdateAnimation builds the chosen effect's nodes when none
 * are held.
 */
using System;
using System.Linq;
using DG.Tweening;

using OpenCVForUnity;

using UnityEngine;

namespace MelneNia.Masks
{
    public sealed class Olivia : CharacterMask, IAnimationSupport
    {
        public Transform Hair;
        public Transform RightEye;
        public Transform LeftEye;
        public Transform RightCheek;

        public Transform Cat;
        public Transform Meow;

        /// <summary>
        /// CatNode and MeowNode are created together in UpdateAnimation and destroyed together in
        /// StopAnimations, so a null CatNode means neither exists.
        /// </summary>
        Transform CatNode;
        Transform MeowNode;

        Transform hairNode;
        Transform rightEyeNode;
        Transform leftEyeNode;
        Transform rightCheekNode;
        /// <summary>
        /// Holds the crown instance while it exists; a non-null value stops UpdateAnimation from
        /// creating a second crown.
        /// </summary>
        Transform currentAnimation;

        public Transform Crown;

        bool isCrownAnimation;
        bool isCatAnimation;

        public override Roster Identifier
        {
            get
            {
                return Roster.Olivia;
            }
        }

        public override void UpdateMask(Point[] points)
        {
            // Sizes grow linearly with the distance between landmarks 27 and 32: a distance of 280
            // gives 240 and 140 gives 120, so the hair, at 0.81 of that, gets 97.2.
            var eyeScale = 240.0f * (points.DistanceBetweenEyes() / 280.0f);
            var scaleEye = new Vector3(eyeScale, eyeScale, 1.0f);
            var hairScale = 240.0f * (points.DistanceBetweenEyes() / 280.0f) * 0.81f;

            // All four nodes are created together here and cleared together in RemoveMask, so
            // hairNode alone tells whether the props exist; the first frame assigns position and
            // scale directly, and later frames go through MoveTo and ScaleTo.
            if (hairNode == null)
            {
                this.hairNode = GameObject.Instantiate<Transform>(this.Hair);
                this.leftEyeNode = GameObject.Instantiate<Transform>(this.LeftEye);
                this.rightEyeNode = GameObject.Instantiate<Transform>(this.RightEye);
                this.rightCheekNode = GameObject.Instantiate<Transform>(this.RightCheek);

                hairNode.position = MakeVector(points.Nose());
                leftEyeNode.position = MakeVector(points[29]);
                rightEyeNode.position = MakeVector(points[34]);
                rightCheekNode.position = MakeVector(points.RightCheek());
                
                hairNode.localScale = new Vector3(hairScale, hairScale, hairScale);
                
                leftEyeNode.localScale = scaleEye;
                rightEyeNode.localScale = scaleEye;
                rightCheekNode.localScale = scaleEye;
            }
            else
            {
                hairNode.MoveTo(MakeVector(points.Nose()));
                leftEyeNode.MoveTo(MakeVector(points[29]));
                rightEyeNode.MoveTo(MakeVector(points[34]));                
                rightCheekNode.MoveTo(MakeVector(points.RightCheek()));
                hairNode.ScaleTo(new Vector3(hairScale, hairScale, hairScale));
                
                leftEyeNode.ScaleTo(scaleEye);
                rightEyeNode.ScaleTo(scaleEye);
                rightCheekNode.ScaleTo(scaleEye);
            }
        }

        protected override void RemoveMask()
        {
            // Nothing to destroy when UpdateMask has not run since the last removal; the four
            // nodes are only ever created as a set, so checking one covers all.
            if (hairNode == null)
            {
                return;
            }

            UnityEngine.Object.Destroy(hairNode.gameObject);
            UnityEngine.Object.Destroy(rightEyeNode.gameObject);
            UnityEngine.Object.Destroy(leftEyeNode.gameObject);
            UnityEngine.Object.Destroy(rightCheekNode.gameObject);

            hairNode = null;
            rightCheekNode = null;
            rightEyeNode = null;
            leftEyeNode = null;
        }

        #region implementação IAnimationSupport
        /// <summary>
        /// Only HeadAnimation and MouthOpenAnimation change the effect flags; any other type keeps
        /// the flags set before, yet still marks the animation running and schedules the stop.
        /// </summary>
        public void PrepareAnimation(CharacterAnimationType animationType)
        {
            if (animationType == CharacterAnimationType.HeadAnimation)
            {
                this.isCrownAnimation = true;
                this.isCatAnimation = false;
            }

            if (animationType == CharacterAnimationType.MouthOpenAnimation)
            {
                this.isCrownAnimation = false;
                this.isCatAnimation = true;
            }

            IsAnimationRunning = true;

            // The sequence only waits 3.5 s and then calls StopAnimations; auto-kill frees the
            // tween once it has completed.
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(3.5f);
            sequence.AppendCallback(this.StopAnimations);
            sequence.SetAutoKill(true);
        }

        public bool IsAnimationRunning { get; private set; }

        private void StopAnimations()
        {
            this.IsAnimationRunning = false;

            // StopAnimations runs 3.5 s after PrepareAnimation and destroys the crown whether or
            // not the crown's own tween, 4.2 s in total, has finished.
            if (currentAnimation != null)
            {
                UnityEngine.Object.Destroy(currentAnimation.gameObject);                
            }
            this.currentAnimation = null;

            if (CatNode != null)
            {
                UnityEngine.Object.Destroy(CatNode.gameObject);
                UnityEngine.Object.Destroy(MeowNode.gameObject);
            }

            CatNode = null;
            MeowNode = null;
        }

        public void UpdateAnimation(Point[] points)
        {
            // The crown target is computed in the hair node's local space, so no effect is built
            // until UpdateMask has created the props.
            if (hairNode == null)
            {
                return;
            }

            // A crown is built only when none is held; it is placed once and then driven only by
            // its tween, not by later landmarks.
            if (currentAnimation == null && this.isCrownAnimation)
            {
                var scale = 240.0f * (points.DistanceBetweenEyes() / 280.0f) * 0.8f;
                var desiredScale = new Vector3(scale, scale, 1.0f);

                // Converted from the hair node's local space, so the target follows the hair's
                // position, rotation and scale; it is read once, when the crown is created.
                var desiredPosition = hairNode.TransformPoint(0, 1.2f, 10);

                var crownNode = GameObject.Instantiate<Transform>(this.Crown);

                // Starts at x = −1.5 × width, slides to the target in 1 s, holds 1.2 s, leaves to
                // x = +1.5 × width in 1 s, then idles 1 s.
                crownNode.position = new Vector3(-this.width * 1.5f, this.halfHeight, 10);
                crownNode.localScale = desiredScale;
                
                var sequence = DOTween.Sequence();
                sequence.Append(crownNode.DOMove(desiredPosition, 1.0f).SetEase(Ease.OutQuint));
                sequence.AppendInterval(1.2f);
                sequence.Append(crownNode.DOMove(new Vector3(this.width * 1.5f, this.halfHeight, 10), 1.0f).SetEase(Ease.InQuint));
                sequence.AppendInterval(1.0f);
                sequence.SetAutoKill(true);

                currentAnimation = crownNode;
            }

            if (isCatAnimation) 
            {
                // Cat and meow are created once while the cat flag is set and no cat exists; their
                // positions come from the view size, not the face, and only their scale (0.65 of
                // the base eye scale) uses landmarks.
                if (CatNode == null)
                {
                    this.CatNode = GameObject.Instantiate<Transform>(this.Cat);
                    this.MeowNode = GameObject.Instantiate<Transform>(this.Meow);

                    var scale =  240.0f * (points.DistanceBetweenEyes() / 280.0f) * 0.65f;
                    var desiredScale = new Vector3(scale, scale, 1.0f);

                    CatNode.localScale = desiredScale;
                    MeowNode.localScale = desiredScale;

                    var bottomCentre = new Vector3(0, -this.halfHeight, 10);

                    var offScreenLeft = new Vector3(-this.halfWidth * 1.5f, 0, 10);
                    var offScreenRight = new Vector3(this.halfWidth * 1.5f, 0, 10);

                    MeowNode.position = bottomCentre;
                    CatNode.position = offScreenLeft;

                    // Enters over 1 s, waits 1.5 s, leaves over 1 s: 3.5 s in all, the same delay
                    // after which StopAnimations removes both nodes.
                    var sequence = DOTween.Sequence();
                    sequence.Append(CatNode.DOMove(bottomCentre, 1.0f).SetEase(Ease.OutCubic));
                    sequence.AppendInterval(1.5f);
                    sequence.Append(CatNode.DOMove(offScreenRight, 1.0f).SetEase(Ease.InCubic));
                    sequence.SetAutoKill(true);
                }
            }
        }
        #endregion
    }
}
