/*
 * Overlays a chin piece and two eye pieces on face landmarks and swaps in a prefab video for 3.5
 * seconds when an animation is triggered. UpdateMask creates the parts on its first call and eases
 * them afterwards. PrepareAnimation starts the video held in currentAnimation and schedules
 * StopAnimations to destroy it, and RemoveMask clears both the parts and any running video.
 */
using DG.Tweening;
using OpenCVForUnity;
using UnityEngine;

namespace MelneNia.Masks
{
	public class Kratos : CharacterMask, IAnimationSupport
	{
		public Transform RightEye;
		public Transform LeftEye;
		public Transform Chin;
		public Transform PrefabAnimation01;
		public Transform PrefabAnimation02;

		private Transform rightEyeNode;
		private Transform leftEyeNode;
		private Transform chinNode;

		private Transform currentAnimation;

		public override void UpdateMask(Point[] points)
		{
			// Scale grows with eye distance: eyes 140 apart give 240 × 140 / 280 = 120.
			float faceScale = (240f * (points.DistanceBetweenEyes() / 280f));

			var maskScale = new Vector3(faceScale, faceScale, 1);

			// chinNode stands for all three parts: the first call places them directly and
			// returns, and later calls ease them.
			if (chinNode == null)
			{
				chinNode = Instantiate(Chin);
				// leftEyeNode holds a copy of the RightEye prefab and rightEyeNode one of LeftEye;
				// they sit on points 27 and 34.
				leftEyeNode = Instantiate(RightEye);
				rightEyeNode = Instantiate(LeftEye);

				chinNode.position = MakeVector(points.MedianPoint(6, 8));
				leftEyeNode.position = MakeVector(points[27]);
				rightEyeNode.position = MakeVector(points[34]);

				chinNode.localScale = maskScale;
				leftEyeNode.localScale = maskScale;
				rightEyeNode.localScale = maskScale;

				return;
			}

			CharacterEasing.MoveTo(chinNode, MakeVector(points.MedianPoint(6, 8)));

			CharacterEasing.MoveTo(leftEyeNode, MakeVector(points[27]));
			CharacterEasing.MoveTo(rightEyeNode, MakeVector(points[34]));

			CharacterEasing.ScaleTo(chinNode, maskScale);
			CharacterEasing.ScaleTo(leftEyeNode, maskScale);
			CharacterEasing.ScaleTo(rightEyeNode, maskScale);
		}

		protected override void RemoveMask()
		{
			if (chinNode == null)
			{
				return;
			}

			Destroy(chinNode.gameObject);
			Destroy(rightEyeNode.gameObject);
			Destroy(leftEyeNode.gameObject);

			chinNode = null;
			rightEyeNode = null;
			leftEyeNode = null;

			// Also removes a video still playing before the timed StopAnimations runs.
			if (currentAnimation != null)
			{
				Destroy(currentAnimation.gameObject);
			}

			currentAnimation = null;
		}

		public override Roster Identifier { get { return Roster.Kratos; } }

		public void PrepareAnimation(CharacterAnimationType animation)
		{
			if (animation == CharacterAnimationType.EyesOpenAnimation)
			{
				// Both videos get the same "CenterCenter" argument; any other type plays nothing
				// but still marks the animation running.
				currentAnimation = this.PlayVideo(PrefabAnimation01, "CenterCenter");
			}

			if (animation == CharacterAnimationType.MouthOpenAnimation)
			{
				currentAnimation = this.PlayVideo(PrefabAnimation02, "CenterCenter");
			}

			IsAnimationRunning = true;

			var animationSequence = DOTween.Sequence();
			animationSequence.AppendInterval(3.5f);
			animationSequence.AppendCallback(StopAnimations);
			animationSequence.SetAutoKill(true);
		}

		public void UpdateAnimation(Point[] points)
		{
			//Those videos will insert them own face so we don't need to worry :)
		}

		public bool IsAnimationRunning { get; private set; }

		private void StopAnimations()
		{
			IsAnimationRunning = false;

			if (currentAnimation != null)
			{
				Destroy(currentAnimation.gameObject);
			}

			currentAnimation = null;
		}
	}
}
