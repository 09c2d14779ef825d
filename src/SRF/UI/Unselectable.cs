using System;
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine.EventSystems;

namespace SRF.UI
{
    /// <summary>
    ///   <para>A component that strips away the selected-ness of the holding object. Useful for when elements are selected and need to be reverted after use like when a button's clicked or a mouse's dragging stopped</para>
    /// </summary>
    [AddComponentMenu("SRF/UI/Unselectable")]
    public sealed class Unselectable : SRMonoBehaviour, ISelectHandler
    {
        private bool _suspectedSelected;

        public void OnSelect(BaseEventData eventData)
        {
            // Only flag here; deselection waits for Update, after the event system has finished
            // selecting this object.
            _suspectedSelected = true;
        }

        private void Update()
        {
            if (!_suspectedSelected)
                return;

            // Left alone if selection has already moved elsewhere.
            if (EventSystem.current.currentSelectedGameObject == this.CachedGameObject)
                EventSystem.current.SetSelectedGameObject(null);

            // Cleared either way, so each select event triggers one check.
            _suspectedSelected = false;
        }
    }
}
