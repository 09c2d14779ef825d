// Stand-in for DOTween (DG.Tweening): creates sequences and plays every tween that is not inside a
// sequence, advanced by the engine stand-in's frames (UnityEngine.Engine.Tick, by Time.deltaTime).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private sealed class Playing
        {
            public Tween tween;
            public float elapsed;
            public int createdFrame;
        }

        private static readonly List<Playing> _playing = new List<Playing>();

        /// <summary>
        /// Time summed frame by frame drifts a little; this close to a moment counts as reaching it.
        /// </summary>
        internal const float Epsilon = 1e-4f;

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween tween)
        {
            // Subscribed anew each time, as Engine.Reset drops the Tick handlers.
            Engine.Tick -= Update;
            Engine.Tick += Update;
            _playing.Add(new Playing { tween = tween, createdFrame = Time.frameCount });
        }

        /// <summary>
        /// The tween is played by a sequence from now on, not by itself.
        /// </summary>
        internal static void Nest(Tween tween)
        {
            _playing.RemoveAll(p => p.tween == tween);
        }

        private static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var p in _playing.ToArray())
            {
                // A tween made during this frame starts on the next one: this frame's time
                // passed before it existed.
                if (p.createdFrame == Time.frameCount)
                    continue;
                p.elapsed += dt;
                bool finished = p.elapsed + Epsilon >= p.tween.Duration;
                if (finished)
                    p.elapsed = Mathf.Max(p.elapsed, p.tween.Duration);
                bool alive = SafeGoTo(p.tween, p.elapsed);
                if (!alive || finished)
                    _playing.Remove(p);
            }
        }

        /// <summary>
        /// False when the tween must stop: its target was destroyed, or it threw (logged).
        /// </summary>
        internal static bool SafeGoTo(Tween tween, float time)
        {
            try
            {
                return tween.GoTo(time);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        internal static void SafeCall(TweenCallback callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
