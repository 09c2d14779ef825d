// Stand-in for uGUI (UnityEngine.UI): RawImage, a texture shown on the UI.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RawImage : UIBehaviour
    {
        public Texture texture;

        /// <summary>
        /// Sizes the object's RectTransform to the texture's pixels, around its centre. A plain
        /// Transform has no size to set.
        /// </summary>
        public void SetNativeSize()
        {
            var rectTransform = transform as RectTransform;
            if (texture == null || rectTransform == null)
                return;
            rectTransform.rect = new Rect(-texture.width / 2f, -texture.height / 2f, texture.width, texture.height);
        }
    }
}
