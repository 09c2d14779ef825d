// Stand-in for Unity UI Extensions' ScrollSnap: a carousel of pages; ChangePage picks a page
// within the page count and raises onPageChange.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public delegate void PageSnapChange(int page);

        public event PageSnapChange onPageChange;

        /// <summary>
        /// The pages are this object's children; out of [0, page count) nothing happens.
        /// </summary>
        public void ChangePage(int page)
        {
            if (page < 0 || page >= transform.childCount)
                return;
            if (onPageChange != null)
                onPageChange(page);
        }
    }
}
