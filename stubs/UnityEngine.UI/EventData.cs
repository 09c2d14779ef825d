// Stand-in for uGUI (UnityEngine.EventSystems): the event data and handler interfaces the scripts use.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <param name="eventSystem">the event system sending the event (kept for Unity's signature)</param>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Clicks in quick succession: 2 for a double tap.
        /// </summary>
        public int clickCount;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
