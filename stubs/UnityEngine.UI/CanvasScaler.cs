// Stand-in for uGUI (UnityEngine.UI): CanvasScaler, the UI's scale mode and factor.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;

        /// <summary>
        /// How much bigger the UI draws in ConstantPixelSize mode.
        /// </summary>
        public float scaleFactor = 1f;
    }
}
