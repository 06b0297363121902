namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// An item of a DragDropListView; the Android drag listener moves only items that can be
    /// dragged, and drops nothing on one that cannot.
    /// </summary>
    public interface IDraggable
    {
        bool CanBeDragged { get; }
    }
}
