/*
 * Places a cartoon face made of five instantiated parts on tracked face landmarks and plays two
 * short timed gags over it. UpdateMask builds the parts on its first call and eases them on later
 * calls, and RemoveMask tears them down. PrepareAnimation picks the gag and schedules
 * StopAnimations 3.5 seconds later. UpdateAnimation, called per frame, builds the gag's objects on
 * its first call and then keeps the gag face on the nose. During a gag the base eyes and mouth are
 * hidden and a replacement face is held in currentAnimation.
 */
using UnityEngine;
using OpenCVForUnity;
using DG.Tweening;

namespace MelneNia.Masks
{
	public sealed class HomerSimpson : CharacterMask, IAnimationSupport
	{
		public Transform Hair;
		public Transform Eyes;
		public Transform Mouth;
		public Transform RightEar;
		public Transform LeftEar;
		public Transform Donut;
		public Transform DonutEaterFace;
		public Transform DohFace;
		public Transform Skate;

		private Transform DonutNode;
		private Transform SkateNode;

		private Transform hairNode;
		private Transform eyesNode;
		private Transform mouthNode;
		private Transform rightEarNode;
		private Transform leftEarNode;

		/// <summary>
		/// The face shown in place of the base eyes and mouth during a gag; the update methods
		/// treat null as their first call.
		/// </summary>
		private Transform currentAnimation;

		/// <summary>
		/// Set only by PrepareAnimation; HideDoh clears the skate flag once the skate has passed.
		/// </summary>
		private bool isSkateAnimation;
		private bool isDonutAnimation;

		public override Roster Identifier { get { return Roster.HomerSimpson; } }

		public override void UpdateMask(Point[] points)
		{
			float scale = points.ScaleBasedOnEyes();
			var maskScale = new Vector3(scale, scale, 1);

			// hairNode stands for all five parts, which are created, destroyed and nulled
			// together; the first call places them directly so nothing eases in from where it was
			// instantiated.
			if (hairNode == null)
			{
				hairNode = Instantiate(Hair);
				leftEarNode = Instantiate(LeftEar);
				rightEarNode = Instantiate(RightEar);
				mouthNode = Instantiate(Mouth);
				eyesNode = Instantiate(Eyes);

				hairNode.position = MakeVector(points.Forehead());
				leftEarNode.position = MakeVector(points.LeftEar());
				rightEarNode.position = MakeVector(points.RightEar());
				mouthNode.position = MakeVector(points.Nose());
				eyesNode.position = MakeVector(points.Nose());

				hairNode.localScale = maskScale;
				leftEarNode.localScale = maskScale;
				rightEarNode.localScale = maskScale;
				mouthNode.localScale = maskScale;
				eyesNode.localScale = maskScale;

				return;
			}

			CharacterEasing.MoveTo(hairNode, MakeVector(points.Forehead()));
			CharacterEasing.MoveTo(leftEarNode, MakeVector(points.LeftEar()));
			CharacterEasing.MoveTo(rightEarNode, MakeVector(points.RightEar()));
			CharacterEasing.MoveTo(mouthNode, MakeVector(points.Nose()));
			CharacterEasing.MoveTo(eyesNode, MakeVector(points.Nose()));

			CharacterEasing.ScaleTo(hairNode, maskScale);
			CharacterEasing.ScaleTo(leftEarNode, maskScale);
			CharacterEasing.ScaleTo(rightEarNode, maskScale);
			CharacterEasing.ScaleTo(mouthNode, maskScale);
			CharacterEasing.ScaleTo(eyesNode, maskScale);
		}

		protected override void RemoveMask()
		{
			// Without parts, from a second call or one before any UpdateMask, there is nothing to
			// destroy.
			if (hairNode == null)
			{
				return;
			}

			Destroy(hairNode.gameObject);
			Destroy(rightEarNode.gameObject);
			Destroy(leftEarNode.gameObject);
			Destroy(mouthNode.gameObject);
			Destroy(eyesNode.gameObject);

			hairNode = null;
			mouthNode = null;
			eyesNode = null;
			rightEarNode = null;
			leftEarNode = null;

			// Runs last so a running gag's face and props go too; its re-showing of eyes and mouth
			// is skipped because those fields are already null.
			StopAnimations();
		}

		public void PrepareAnimation(CharacterAnimationType animationType)
		{
			// Eyes-open triggers the skate gag and mouth-open the donut gag; any other type leaves
			// both flags as they were but still starts the timer.
			if (animationType == CharacterAnimationType.EyesOpenAnimation)
			{
				isSkateAnimation = true;
				isDonutAnimation = false;
			}

			if (animationType == CharacterAnimationType.MouthOpenAnimation)
			{
				isSkateAnimation = false;
				isDonutAnimation = true;
			}

			IsAnimationRunning = true;

			// Ends the gag 3.5 seconds from now, whatever point the gag's own sequence has
			// reached.
			var animation = DOTween.Sequence();
			animation.AppendInterval(3.5f);
			animation.AppendCallback(StopAnimations);
			animation.SetAutoKill(true);
		}

		public bool IsAnimationRunning { get; private set; }

		void StopAnimations()
		{
			IsAnimationRunning = false;

			if (currentAnimation != null)
			{
				Destroy(currentAnimation.gameObject);

				if (eyesNode != null)
				{
					eyesNode.gameObject.SetActive(true);
				}

				if (mouthNode != null)
				{
					mouthNode.gameObject.SetActive(true);
				}
			}

			if (DonutNode != null)
			{
				Destroy(DonutNode.gameObject);
				DonutNode = null;
			}

			if (SkateNode != null)
			{
				Destroy(SkateNode.gameObject);
				SkateNode = null;
			}

			currentAnimation = null;
		}

		public void UpdateAnimation(Point[] points)
		{
			if (!isSkateAnimation && !isDonutAnimation)
			{
				return;
			}

			if (isSkateAnimation) { updateSkate(points); }
			if (isDonutAnimation) { updateDonut(points); }
		}

		private void updateFace(Point[] points, Transform sourceAnimationForFace, bool useSmallerScale = false)
		{
			float scale = points.ScaleBasedOnEyes();

			// The smaller scale ignores ScaleBasedOnEyes: with eyes 140 apart it gives 240 × 0.5 ×
			// 0.65 = 78.
			if (useSmallerScale) { scale = (240f * (points.DistanceBetweenEyes() / 280f) * .65f); }

			var maskScale = new Vector3(scale, scale, 1);

			// The first call swaps the base eyes and mouth for a copy of the given face, and later
			// calls ease that copy to the nose; needs UpdateMask to have run, since eyesNode and
			// mouthNode are used without a null check.
			if (currentAnimation == null)
			{
				Transform animation = Instantiate(sourceAnimationForFace);
				animation.localScale = maskScale;
				animation.position = MakeVector(points.Nose());

				eyesNode.gameObject.SetActive(false);
				mouthNode.gameObject.SetActive(false);

				currentAnimation = animation;
			}
			else
			{
				CharacterEasing.ScaleTo(currentAnimation, maskScale);
				CharacterEasing.MoveTo(currentAnimation, MakeVector(points.Nose()));
			}
		}

		private void updateSkate(Point[] points)
		{
			// Eyes 280 apart give 240 × 1 × 0.65 = 156.
			float scale = (240f * (points.DistanceBetweenEyes() / 280f) * .65f);
			var maskScale = new Vector3(scale, scale, 1);

			// Only true on the first call; later frames just keep the doh face on the nose until
			// HideDoh clears it and ends the skate run.
			if (currentAnimation == null)
			{
				Transform doh = Instantiate(DohFace);
				doh.localScale = maskScale;
				doh.position = MakeVector(points.Nose());
				// Created hidden; DisplayDoh shows it when the skate reaches the nose.
				doh.gameObject.SetActive(false);
				currentAnimation = doh;

				SkateNode = Instantiate(Skate);
				SkateNode.localScale = maskScale;

				// Starts at -1.5 × width and 1.25 × halfHeight; the exit point mirrors it on the
				// positive side.
				Vector3 originPosition = new Vector3(-(width * 1.5f), (halfHeight * 1.25f), 10);

				SkateNode.position = originPosition;
				SkateNode.rotation = new Quaternion(0f, 0f, 1.5707964f, 0f);

				var sequence = DOTween.Sequence();

				// One second in while rotating upright, swap to the doh face, one second out while
				// rotating to -180 degrees, then restore the face; the nose target is read once
				// here, so the skate does not follow later head movement.
				sequence
					.Append(SkateNode.DOMove(MakeVector(points.Nose()), 1f).SetEase(Ease.OutCubic))
					.Join(SkateNode.DORotate(new Vector3(0f, 0f, 0f), 1f).SetEase(Ease.OutCubic))
					.AppendCallback(DisplayDoh)
					.Append(SkateNode.DOMove(new Vector3((width * 1.5f), (halfHeight * 1.25f), 10), 1f).SetEase(Ease.InCubic))
					.Join(SkateNode.DORotate(new Vector3(0f, 0f, -180f), 1f).SetEase(Ease.InCubic))
					.AppendCallback(HideDoh)
					.AppendInterval(1.5f)
					.SetAutoKill(true);
			}
			else
			{
				CharacterEasing.ScaleTo(currentAnimation, maskScale);
				CharacterEasing.MoveTo(currentAnimation, MakeVector(points.Nose()));
			}
		}

		private void DisplayDoh()
		{
			// Null checks cover the mask having been removed before this sequence callback fires.
			if (eyesNode != null)
			{
				eyesNode.gameObject.SetActive(false);
			}

			if (mouthNode != null)
			{
				mouthNode.gameObject.SetActive(false);
			}

			if (currentAnimation != null)
			{
				currentAnimation.gameObject.SetActive(true);
			}
		}

		private void HideDoh()
		{
			if (eyesNode != null)
			{
				eyesNode.gameObject.SetActive(true);
			}

			if (mouthNode != null)
			{
				mouthNode.gameObject.SetActive(true);
			}

			if (currentAnimation != null)
			{
				currentAnimation.gameObject.SetActive(false);
				Destroy(currentAnimation.gameObject);
				currentAnimation = null;
			}

			// The skate has passed: the frames left until StopAnimations start no second one.
			isSkateAnimation = false;
		}

		private void updateDonut(Point[] points)
		{
			float scale = (240f * (points.DistanceBetweenEyes() / 280f) * .65f);
			var maskScale = new Vector3(scale, scale, 1);

			// Keyed on DonutNode; the donut-eater face goes into currentAnimation so
			// StopAnimations removes it with the donut. Needs UpdateMask to have run first.
			if (DonutNode == null)
			{
				Transform face = Instantiate(DonutEaterFace);
				face.localScale = maskScale;
				face.position = MakeVector(points.Nose());

				eyesNode.gameObject.SetActive(false);
				mouthNode.gameObject.SetActive(false);

				currentAnimation = face;

				DonutNode = Instantiate(Donut);
				DonutNode.localScale = maskScale;

				Vector3 originPosition = new Vector3((width * 1.5f), (halfHeight * .25f), 10);
				DonutNode.position = originPosition;

				var sequence = DOTween.Sequence();

				// One second in, half a second at the nose, one second back out: 2.5 seconds,
				// inside the 3.5 seconds PrepareAnimation allows.
				sequence
					.Append(DonutNode.DOMove(MakeVector(points.Nose()), 1f).SetEase(Ease.OutCubic))
					.AppendInterval(.5f)
					.Append(DonutNode.DOMove(originPosition, 1f).SetEase(Ease.InCubic))
					.SetAutoKill(true);
			}
			else
			{
				CharacterEasing.ScaleTo(currentAnimation, maskScale);
				CharacterEasing.MoveTo(currentAnimation, MakeVector(points.Nose()));
			}
		}
	}
}
