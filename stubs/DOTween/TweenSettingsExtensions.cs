// Stand-in for DOTween (DG.Tweening): the chainable settings SetEase and SetAutoKill.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static Tweener SetEase(this Tweener tweener, Ease ease)
        {
            tweener.ease = ease;
            return tweener;
        }

        /// <summary>
        /// Whether the tween is killed when it completes (the default).
        /// </summary>
        public static T SetAutoKill<T>(this T tween, bool autoKillOnCompletion) where T : Tween
        {
            tween.autoKill = autoKillOnCompletion;
            return tween;
        }
    }
}
