// Stand-in for uGUI (UnityEngine.UI): Image, a tinted picture that can be partly filled.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : UIBehaviour
    {
        public Color color = Color.white;

        private float _fillAmount = 1f;

        /// <summary>
        /// The shown part, 0..1 (clamped).
        /// </summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}
