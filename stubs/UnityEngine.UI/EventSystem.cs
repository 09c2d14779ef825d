// Stand-in for uGUI (UnityEngine.EventSystems): EventSystem, which keeps the selected object and
// tells it it was selected. One is made on demand, so EventSystem.current is never null.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;
        private GameObject _selected;

        public static EventSystem current
        {
            get
            {
                if (_current == null)
                    _current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return _current;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _selected; }
        }

        /// <summary>
        /// Selects the object (null for none): the input field losing the selection loses focus,
        /// and the enabled ISelectHandlers on the new object get OnSelect.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == _selected)
                return;
            GameObject previous = _selected;
            _selected = selected;
            if (previous != null)
            {
                var field = previous.GetComponent<UnityEngine.UI.InputField>();
                if (field != null)
                    field.DeactivateInputField();
            }
            if (selected == null)
                return;
            foreach (var handler in selected.GetComponentsInChildren<ISelectHandler>())
            {
                var behaviour = handler as Behaviour;
                if (behaviour != null && behaviour.gameObject == selected && behaviour.enabled)
                    handler.OnSelect(new BaseEventData(this));
            }
        }

        private void OnEnable()
        {
            _current = this;
        }

        private void OnDisable()
        {
            if (_current == this)
                _current = null;
        }
    }
}
