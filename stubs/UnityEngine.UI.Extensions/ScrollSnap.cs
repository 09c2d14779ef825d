// Stand-in for Unity UI Extensions' ScrollSnap: a carousel of pages; ChangePage picks a page
// within the page count and raises onPageChange.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnap : MonoBehaviour
    {
        public delegate void PageSnapChange(int page);

        public event PageSnapChange onPageChange;

        /// <summary>
        /// Holds one child per page; when unset, this object's own children are the pages.
        /// </summary>
        public Transform PageContainer;

        private int _currentPage;

        private int PageCount
        {
            get { return (PageContainer != null ? PageContainer : transform).childCount; }
        }

        public int CurrentPage()
        {
            return _currentPage;
        }

        /// <summary>
        /// Out of [0, page count) nothing happens.
        /// </summary>
        public void ChangePage(int page)
        {
            if (page < 0 || page >= PageCount)
                return;
            _currentPage = page;
            if (onPageChange != null)
                onPageChange(page);
        }
    }
}
