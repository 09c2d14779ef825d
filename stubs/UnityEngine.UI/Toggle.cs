// Stand-in for uGUI (UnityEngine.UI): Toggle, an on/off switch.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : UIBehaviour
    {
        public bool isOn;
    }
}
