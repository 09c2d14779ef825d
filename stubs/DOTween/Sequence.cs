// Stand-in for DOTween (DG.Tweening): Sequence, a timeline of tweens, intervals and callbacks.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        // Kept in order of start time (stable), so that within one frame earlier entries act first.
        private readonly List<Entry> _entries = new List<Entry>();
        private float _duration;
        private float _lastAppendStart;

        internal Sequence()
        {
        }

        internal override float Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// Plays the tween at the end of the timeline.
        /// </summary>
        public Sequence Append(Tween tween)
        {
            _lastAppendStart = _duration;
            Insert(_duration, tween);
            return this;
        }

        /// <summary>
        /// Plays the tween alongside the last appended one.
        /// </summary>
        public Sequence Join(Tween tween)
        {
            Insert(_lastAppendStart, tween);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            _duration += Mathf.Max(0f, interval);
            return this;
        }

        /// <summary>
        /// Calls the callback when the timeline reaches its current end.
        /// </summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(new Entry { start = _duration, callback = callback });
            return this;
        }

        private void Insert(float start, Tween tween)
        {
            DOTween.Nest(tween);
            Add(new Entry { start = start, tween = tween });
            _duration = Mathf.Max(_duration, start + tween.Duration);
        }

        private void Add(Entry entry)
        {
            int index = _entries.Count;
            while (index > 0 && _entries[index - 1].start > entry.start)
                index--;
            _entries.Insert(index, entry);
        }

        internal override bool GoTo(float time)
        {
            for (int i = 0; i < _entries.Count; i++)
            {
                var entry = _entries[i];
                if (entry.done || time + DOTween.Epsilon < entry.start)
                    continue;
                if (entry.callback != null)
                {
                    entry.done = true;
                    DOTween.SafeCall(entry.callback);
                    continue;
                }
                float local = time - entry.start;
                bool finished = local + DOTween.Epsilon >= entry.tween.Duration;
                if (finished)
                    local = Mathf.Max(local, entry.tween.Duration);
                // A nested tween whose target is gone stops; the rest of the timeline goes on.
                bool alive = DOTween.SafeGoTo(entry.tween, local);
                if (!alive || finished)
                    entry.done = true;
            }
            return true;
        }
    }
}
