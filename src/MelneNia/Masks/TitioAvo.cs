/*
 * Places TitioAvo's props (eyes, hat, a nose-beard-teeth piece and two ears) on face landmarks and
 * adds two timed effects chosen by animation type. UpdateMask builds the five prop nodes on its
 * first call and moves and rescales them afterwards. PrepareAnimation selects the tiger effect for
 * HeadAnimation or the BomDia video for MouthOpenAnimation, marks the animation running and
 * schedules StopAnimations 3.5 s later. UpdateAnimation starts the selected effect; the tiger
 * effect hides the eyes node behind a closed-eyes image that tracks the face until StopAnimations
 * destroys the effect nodes and shows the eyes again.
 */
using System;
using OpenCVForUnity;
using MelneNia.Masks;
using UnityEngine;
using DG.Tweening;

namespace MelneNia.Masks
{
    public sealed class TitioAvo : CharacterMask, IAnimationSupport
    {
        public Transform Eyes;
        public Transform Hat;
        public Transform NoseBeardAndTooth;
        public Transform LeftEar;
        public Transform RightEar;

        public Transform BomDia;
        public Transform ClosedEyes;
        public Transform Tiger;

        Transform eyesNode;
        Transform hatNode;
        Transform noseBeardAndToothNode;
        Transform leftEarNode;
        Transform rightEarNode;
        Transform bomDiaNode;
        Transform tigerNode;
        /// <summary>
        /// closedEyesNode exists only while the tiger effect runs, and the eyes node is hidden for
        /// exactly that time.
        /// </summary>
        Transform closedEyesNode;

        /// <summary>
        /// PrepareAnimation sets these so that at most one is true; UpdateAnimation reads them
        /// every frame.
        /// </summary>
        private bool isBomDiaAnimation;
        private bool isTigerAnimation;

        public override Roster Identifier
        {
            get
            {
                return Roster.TitioAvo;
            }
        }

        public override void UpdateMask(Point[] points)
        {
            // ScaleBasedOnEyes gives 210 × distance / 280, e.g. 105 for a distance of 140; the
            // eyes sit midway between landmarks 27 and 32, the same pair that distance is measured
            // on.
            var faceScale = points.ScaleBasedOnEyes();
            var eyesCentre = points.MedianPoint(27, 32);

            // All five nodes are created together here and cleared together in RemoveMask, so
            // eyesNode stands for the whole set.
            if (eyesNode == null)
            {
                this.eyesNode = GameObject.Instantiate<Transform>(this.Eyes);
                this.noseBeardAndToothNode = GameObject.Instantiate<Transform>(this.NoseBeardAndTooth);
                this.leftEarNode = GameObject.Instantiate<Transform>(this.RightEar);
                this.rightEarNode = GameObject.Instantiate<Transform>(this.LeftEar);
                this.hatNode = GameObject.Instantiate<Transform>(this.Hat);

                eyesNode.position = MakeVector(eyesCentre);
                // Landmark 67 is the highest index read here, so the array needs at least 68
                // points.
                noseBeardAndToothNode.position = MakeVector(points[67]);
                leftEarNode.position = MakeVector(points[13]);
                rightEarNode.position = MakeVector(points[1]);
                hatNode.position = MakeVector(points.Forehead());

                var scaleVector = new Vector3(faceScale, faceScale, 1.0f);
                // eyesScale holds the same value as scaleVector; a change to it would affect only
                // the eyes.
                var eyesScale = new Vector3(faceScale, faceScale, 1.0f);

                this.eyesNode.localScale = eyesScale;
                this.noseBeardAndToothNode.localScale = scaleVector;
                this.leftEarNode.localScale = scaleVector;
                this.rightEarNode.localScale = scaleVector;
                this.hatNode.localScale = scaleVector;
            }
            else
            {
                eyesNode.MoveTo(MakeVector(eyesCentre));
                noseBeardAndToothNode.MoveTo(MakeVector(points[67]));
                leftEarNode.MoveTo(MakeVector(points[13]));
                rightEarNode.MoveTo(MakeVector(points[1]));
                hatNode.MoveTo(MakeVector(points.Forehead()));

                var scaleVector = new Vector3(faceScale, faceScale, 1.0f);
                var eyesScale = new Vector3(faceScale, faceScale, 1.0f);

                eyesNode.ScaleTo(eyesScale);
                noseBeardAndToothNode.ScaleTo(scaleVector);
                leftEarNode.ScaleTo(scaleVector);
                rightEarNode.ScaleTo(scaleVector);
                hatNode.ScaleTo(scaleVector);
            }
        }

        protected override void RemoveMask()
        {
            // Without props there is nothing to destroy, and StopAnimations is skipped as well.
            if (eyesNode == null)
            {
                return;
            }

            UnityEngine.Object.Destroy(eyesNode.gameObject);
            UnityEngine.Object.Destroy(hatNode.gameObject);
            UnityEngine.Object.Destroy(noseBeardAndToothNode.gameObject);
            UnityEngine.Object.Destroy(leftEarNode.gameObject);
            UnityEngine.Object.Destroy(rightEarNode.gameObject);

            eyesNode = null;
            hatNode = null;
            noseBeardAndToothNode = null;
            leftEarNode = null;
            rightEarNode = null;

            // Runs after eyesNode is cleared, so StopAnimations destroys the effect nodes without
            // reactivating the eyes that were just destroyed.
            StopAnimations();
        }


        public void PrepareAnimation(CharacterAnimationType animationType)
        {
            // HeadAnimation maps to the tiger effect and MouthOpenAnimation to BomDia; other types
            // keep the previous flags but still start the 3.5 s timer.
            if (animationType == CharacterAnimationType.HeadAnimation)
            {
                this.isBomDiaAnimation = false;
                this.isTigerAnimation = true;
            }            

            if (animationType == CharacterAnimationType.MouthOpenAnimation)
            {
                this.isBomDiaAnimation = true;
                this.isTigerAnimation = false;
            }

            IsAnimationRunning = true;

            var sequence = DOTween.Sequence();
            sequence.AppendInterval(3.5f);
            sequence.AppendCallback(this.StopAnimations);
            sequence.SetAutoKill(true);
        }
               
        public bool IsAnimationRunning { get; private set; }

        private void StopAnimations()
        {
            this.IsAnimationRunning = false;

            // Each effect node is checked on its own, since only the nodes of the selected effect
            // exist.
            if (closedEyesNode != null)
            {
                UnityEngine.Object.Destroy(closedEyesNode.gameObject);
            }

            if (tigerNode != null)
            {
                UnityEngine.Object.Destroy(tigerNode.gameObject);
            }

            if (bomDiaNode != null)
            {
                UnityEngine.Object.Destroy(bomDiaNode.gameObject);
            }

            // Undoes the hiding done in UpdateTiger; the null check covers a stop that runs after
            // RemoveMask.
            if (eyesNode != null)
            {
                this.eyesNode.gameObject.SetActive(true);
            }

            closedEyesNode = null;
            bomDiaNode = null;
            tigerNode = null;
        }

        public void UpdateAnimation(Point[] points)
        {
            if(!isBomDiaAnimation && !isTigerAnimation )
            {
                return;
            }

            if(isBomDiaAnimation )
            {
                UpdateBomDia(points);
            }

            if (isTigerAnimation)
            {
                UpdateTiger(points);
            }            
        }

        private void UpdateBomDia(Point[] points)
        {            
            // The video starts once; a held bomDiaNode blocks repeats until StopAnimations clears
            // it.
            if (this.bomDiaNode == null)
            {
                this.bomDiaNode = this.PlayVideo(this.BomDia, "CenterCenter");
            }            
        }

        private void UpdateTiger(Point[] points)
        {
            // Uses the 240 factor where ScaleBasedOnEyes uses 210, so the closed eyes come out
            // larger than the open eyes: 120 against 105 for a distance of 140.
            var faceScale = 240.0f * ((points.DistanceBetweenEyes() / 280.0f));
            var desiredEyesScale = new Vector3(faceScale, faceScale, 1.0f);

            var point = points.EyeCenter();
            var desiredPosition = MakeVector(point);

            // First tiger frame: start the video, place the closed-eyes image over EyeCenter and
            // hide the open eyes, which relies on UpdateMask having created eyesNode; later frames
            // only move and rescale the closed eyes.
            if (tigerNode == null)
            {
                this.tigerNode = this.PlayVideo(this.Tiger, "CenterCenter");

                this.closedEyesNode = GameObject.Instantiate<Transform>(this.ClosedEyes);

                closedEyesNode.position = desiredPosition;
                closedEyesNode.localScale = desiredEyesScale;

                this.eyesNode.gameObject.SetActive(false);
            }
            else
            {
                this.closedEyesNode.MoveTo(desiredPosition);
                this.closedEyesNode.ScaleTo(desiredEyesScale);
            }
        }
    }
}
