/*
 * Puts a static toy at the lower-left corner and overlays eyes and a mouth on the tracked face,
 * with two timed gags that replace some of these parts. UpdateMask creates the three parts on its
 * first call and eases eyes and mouth afterwards. PrepareAnimation picks the trick or kiss gag and
 * schedules StopAnimations 3.5 seconds later. UpdateAnimation builds the gag's alternate parts on
 * its first call and routes later frames through UpdateMouthAndEyes.
 */
using DG.Tweening;
using OpenCVForUnity;
using UnityEngine;

namespace MelneNia.Masks
{
	public sealed class MonicaToy : CharacterMask, IAnimationSupport
	{
		public Transform Toy;
		public Transform Eyes;
		public Transform Mouth;
		public Transform SurprisedEyes;
		public Transform Cebolinha;

		private Transform toyNode;
		private Transform eyesNode;
		private Transform mouthNode;
		private Transform animatedToyNode;

		public Transform AnimatedToy;
		public Transform AlternateMouth;
		public Transform AlternateEyes;

		private Transform AnimatedToyNode;
		private Transform AlternateMouthNode;
		private Transform AlternateEyesNode;
		private Transform CebolinhaNode;

		private bool isKissAnimation;
		private bool isTrickAnimation;

		public override Roster Identifier { get { return Roster.MonicaToy; } }

		public Transform MaskAnimation;

		public override void UpdateMask(Point[] points)
		{
			float faceScale = points.ScaleBasedOnEyes();

			var maskScale = new Vector3(faceScale, faceScale, 1);

			// False on the first call, so the new parts are placed directly instead of easing in.
			bool isUpdatingScale = true;

			if (toyNode == null)
			{
				toyNode = Instantiate(Toy);
				mouthNode = Instantiate(Mouth);
				eyesNode = Instantiate(Eyes);

				toyNode.position = new Vector3(-halfWidth, -halfHeight, 0);
				// The toy is set once here and never moved by later calls.
				toyNode.localScale = new Vector3(halfWidth / 2, halfWidth / 2, 1);

				isUpdatingScale = false;
			}

			// Eyes and mouth are drawn 15% larger than the eye-based scale: a face scale of 100
			// gives 115.
			var recalculatedMaskScale = new Vector3(faceScale * 1.15f, faceScale * 1.15f, 1);

			if (isUpdatingScale)
			{
				CharacterEasing.ScaleTo(mouthNode, recalculatedMaskScale);
				CharacterEasing.ScaleTo(eyesNode, recalculatedMaskScale);

				CharacterEasing.MoveTo(mouthNode, MakeVector(points.MouthTop()));
				CharacterEasing.MoveTo(eyesNode, MakeVector(points.EyeCenter()));

				return;
			}

			mouthNode.localScale = recalculatedMaskScale;
			eyesNode.localScale = recalculatedMaskScale;

			mouthNode.position = MakeVector(points.MouthTop());
			eyesNode.position = MakeVector(points.EyeCenter());
		}

		protected override void RemoveMask()
		{
			// Runs first so the gag parts go too; the base parts it reactivates are destroyed just
			// after.
			StopAnimations();

			if (toyNode != null)
			{
				Destroy(toyNode.gameObject);
			}

			if (mouthNode != null)
			{
				Destroy(mouthNode.gameObject);
			}

			if (eyesNode != null)
			{
				Destroy(eyesNode.gameObject);
			}

			toyNode = null;
			mouthNode = null;
			eyesNode = null;
		}

		public void PrepareAnimation(CharacterAnimationType animationType)
		{
			// Eyes-open runs the trick gag and mouth-open the kiss gag; other types keep the
			// previous flags but still start the timer.
			if (animationType == CharacterAnimationType.EyesOpenAnimation)
			{
				isKissAnimation = false;
				isTrickAnimation = true;
			}

			if (animationType == CharacterAnimationType.MouthOpenAnimation)
			{
				isKissAnimation = true;
				isTrickAnimation = false;
			}

			IsAnimationRunning = true;

			var animation = DOTween.Sequence();
			animation.AppendInterval(3.5f);
			animation.AppendCallback(StopAnimations);
			animation.SetAutoKill(true);
		}

		public bool IsAnimationRunning { get; private set; }

		private void StopAnimations()
		{
			IsAnimationRunning = false;

			if (AlternateEyesNode != null)
			{
				Destroy(AlternateEyesNode.gameObject);
			}

			if (AlternateMouthNode != null)
			{
				Destroy(AlternateMouthNode.gameObject);
			}

			if (CebolinhaNode != null)
			{
				Destroy(CebolinhaNode.gameObject);
			}

			if (animatedToyNode != null)
			{
				Destroy(animatedToyNode.gameObject);
			}

			AlternateEyesNode = null;
			AlternateMouthNode = null;
			CebolinhaNode = null;
			animatedToyNode = null;

			// All three base parts are shown again, whichever gag hid them; the kiss gag hides
			// only the eyes.
			if(eyesNode != null)
			{
				eyesNode.gameObject.SetActive(true);
			}

			if(mouthNode != null)
			{
				mouthNode.gameObject.SetActive(true);
			}

			if(toyNode != null)
			{
				toyNode.gameObject.SetActive(true);
			}
		}

		public void UpdateAnimation(Point[] points)
		{
			if (!isKissAnimation && !isTrickAnimation)
			{
				return;
			}

			if (isKissAnimation) { UpdateKisses(points); }
			if (isTrickAnimation) { UpdateTrick(points); }
		}

		private void UpdateTrick(Point[] points)
		{
			// The first call swaps the toy, eyes and mouth for alternate versions; needs
			// UpdateMask to have run, since the base parts are used without null checks.
			if (animatedToyNode == null)
			{
				animatedToyNode = Instantiate(AnimatedToy);
				animatedToyNode.position = new Vector3(-halfWidth, -halfHeight, 0);
				animatedToyNode.localScale = new Vector3(halfWidth / 2, halfWidth / 2, 1);

				AlternateMouthNode = Instantiate(AlternateMouth);
				AlternateEyesNode = Instantiate(AlternateEyes);

				mouthNode.gameObject.SetActive(false);
				eyesNode.gameObject.SetActive(false);
				toyNode.gameObject.SetActive(false);

				UpdateMouthAndEyes(points, false);
				return;
			}

			UpdateMouthAndEyes(points, true);
		}

		private void UpdateMouthAndEyes(Point[] points, bool animated, bool useSmallEyes = false)
		{
			float faceScale = points.ScaleBasedOnEyes();

			// Small eyes shrink the scale before the 1.15 factor: 100 becomes 70, then 80.5.
			if(useSmallEyes)
			{
				faceScale *= .7f;
			}

			var recalculatedMaskScale = new Vector3(faceScale * 1.15f, faceScale * 1.15f, 1);

			if (animated)
			{				
				// Only the trick gag creates an alternate mouth, so the kiss gag keeps the base
				// mouth; both callers create AlternateEyesNode first.
				if (AlternateMouthNode != null)
				{
					CharacterEasing.ScaleTo(AlternateMouthNode, recalculatedMaskScale);
					CharacterEasing.MoveTo(AlternateMouthNode, MakeVector(points.MouthTop()));
				}

				CharacterEasing.ScaleTo(AlternateEyesNode, recalculatedMaskScale);
				CharacterEasing.MoveTo(AlternateEyesNode, MakeVector(points.EyeCenter()));

				return;
			}

			if (AlternateMouthNode != null)
			{
				AlternateMouthNode.localScale = recalculatedMaskScale;
				AlternateMouthNode.position = MakeVector(points.MouthTop());
			}

			AlternateEyesNode.localScale = recalculatedMaskScale;
			AlternateEyesNode.position = MakeVector(points.EyeCenter());
		}

		private void UpdateKisses(Point[] points)
		{
			float faceScale = points.ScaleBasedOnEyes();
			Vector3 maskScale = new Vector3(faceScale, faceScale, 1);

			if (CebolinhaNode == null)
			{
				CebolinhaNode = Instantiate(Cebolinha);

				Vector3 leftEarPosition = MakeVector(points.LeftEar());
				// An ear at x = -200 gives halfWidth + 100, and any ear at x ≥ 0 gives halfWidth;
				// the node is placed once and not moved on later frames.
				Vector3 cebolinhaPosition = new Vector3(halfWidth - Mathf.Min(leftEarPosition.x / 2f, 0), leftEarPosition.y, 10);

				CebolinhaNode.position = cebolinhaPosition;
				CebolinhaNode.localScale = maskScale;

				// Surprised eyes take the alternate-eyes slot, so UpdateMouthAndEyes and
				// StopAnimations handle them like the trick gag's eyes.
				AlternateEyesNode = Instantiate(SurprisedEyes);

				eyesNode.gameObject.SetActive(false);

				UpdateMouthAndEyes(points, false, true);
				return;
			}

			UpdateMouthAndEyes(points, true, true);
		}
	}
}
