// Stand-in for DOTween (DG.Tweening): Tween, the base of tweens and sequences, and Tweener, a
// tween of one value of a target.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        // Whether the tween is dropped when it completes. Nothing here rewinds or restarts a
        // tween, so a completed one is dropped either way.
        internal bool autoKill = true;

        protected Tween()
        {
            DOTween.Add(this);
        }

        internal abstract float Duration { get; }

        /// <summary>
        /// Brings the tween to 'time' seconds after its start. False when it must stop early (its
        /// target was destroyed).
        /// </summary>
        internal abstract bool GoTo(float time);
    }

    public sealed class Tweener : Tween
    {
        private readonly UnityEngine.Object _target;
        private readonly float _duration;
        private readonly Action _readStart;
        private readonly Action<float> _apply;
        private bool _started;
        internal Ease ease = Ease.OutQuad;

        /// <param name="readStart">reads the start value; called once, when the tween starts playing</param>
        /// <param name="apply">sets the value for an eased progress (0 start, 1 end)</param>
        internal Tweener(UnityEngine.Object target, float duration, Action readStart, Action<float> apply)
        {
            _target = target;
            _duration = Mathf.Max(0f, duration);
            _readStart = readStart;
            _apply = apply;
        }

        internal override float Duration
        {
            get { return _duration; }
        }

        internal override bool GoTo(float time)
        {
            if (_target == null)
                return false;
            if (!_started)
            {
                _started = true;
                _readStart();
            }
            float t = _duration <= 0f ? 1f : Mathf.Clamp01(time / _duration);
            _apply(EaseCurves.Evaluate(ease, t));
            return true;
        }
    }
}
