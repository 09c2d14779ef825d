// Stand-in for uGUI (UnityEngine.UI): Toggle, an on/off switch that tells its listeners of a change.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : UIBehaviour
    {
        public class ToggleEvent
        {
            internal Action<bool> listeners;

            public void AddListener(Action<bool> call)
            {
                listeners += call;
            }
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.listeners?.Invoke(value);
            }
        }
    }
}
