// Stand-in for uGUI (UnityEngine.UI): InputField, an editable text field. While it is focused
// (ActivateInputField) the player types into it by setting text.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : UIBehaviour, IPointerClickHandler, ISelectHandler
    {
        private string _text = string.Empty;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        /// <summary>
        /// True from ActivateInputField until the field loses the selection or is disabled.
        /// </summary>
        public bool isFocused { get; private set; }

        /// <summary>
        /// Focuses the field for typing (only while it is active and enabled).
        /// </summary>
        public void ActivateInputField()
        {
            if (enabled && gameObject.activeInHierarchy)
                isFocused = true;
        }

        internal void DeactivateInputField()
        {
            isFocused = false;
        }

        /// <summary>
        /// Makes this the event system's selected object, which sends it OnSelect.
        /// </summary>
        public void Select()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        protected virtual void OnDisable()
        {
            isFocused = false;
        }
    }
}
