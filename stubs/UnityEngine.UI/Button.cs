// Stand-in for uGUI (UnityEngine.UI): Button; its image is the Image on the same object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : UIBehaviour
    {
        public Image image
        {
            get { return GetComponent<Image>(); }
        }
    }
}
