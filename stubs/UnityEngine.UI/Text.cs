// Stand-in for uGUI (UnityEngine.UI): Text, a label.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : UIBehaviour
    {
        private string _text = string.Empty;

        /// <summary>
        /// True from a change that needs a new layout until a layout pass; the stand-in has no
        /// layout pass, so it stays set.
        /// </summary>
        protected bool layoutDirty;

        public string text
        {
            get { return _text; }
            set
            {
                string newText = value ?? string.Empty;
                if (newText == _text)
                    return;
                _text = newText;
                SetLayoutDirty();
            }
        }

        /// <summary>
        /// Marks the label's layout for rebuilding; called when its text changes.
        /// </summary>
        public virtual void SetLayoutDirty()
        {
            layoutDirty = true;
        }
    }
}
