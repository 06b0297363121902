using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// ListView whose rows the user reorders by dragging; the Android renderer registers its
    /// ItemsSource list and the drag listener moves the IDraggable items in it.
    /// </summary>
    public class DragDropListView : ListView
    {
        public DragDropListView()
        {
        }

        public DragDropListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }
    }

    /// <summary>
    /// Row of a DragDropListView; the platform starts a drag of its item from it.
    /// </summary>
    public class DragDropViewCell : ViewCell
    {
    }
}
