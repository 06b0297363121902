/*
 * Drag-and-drop reordering for list rows, with one listener attached to each row view. A DragState
 * set as the drag's local state carries the dragged row view and its item. On drop, the item is
 * removed from one list and inserted into another; both lists are found in
 * DragDropListViewRenderer.ListMap by ListView id. Listeners coordinate through MessagingCenter: a
 * row that takes the drop highlight sends NewDropTargetTrigger so the others clear theirs. Scroll
 * state is static and shared by every listener. ScrollUpdate autoscrolls the list while the
 * pointer is within the top or bottom third.
 */
using MobileDiagnosticApp.Controls;
using Java.Lang;
using Android.Views;
using Android.Widget;

namespace MobileDiagnosticApp.Droid.Renderers
{
    public class DragListener : Object, View.IOnDragListener
    {
        private readonly IDraggable _associatedItem;
        private View _associatedView;
        /// <summary>
        /// Static, so one autoscroll state is shared by all rows during a drag.
        /// </summary>
        private static bool _isScrolling;
        private static int _scrollBy;
        /// <summary>
        /// True while this row shows the drop-target highlight; it keeps the trigger from being
        /// re-sent on every move.
        /// </summary>
        private bool _isDropTarget;

        public DragListener(View view, IDraggable draggableObject)
        {
            // While an autoscroll is running, the view's current alpha is left as is, such as the
            // dragged row's 0.01 fade.
            if (!_isScrolling)
            {
                view.Alpha = 1.0f;
            }
            _associatedItem = draggableObject;
            _associatedView = view;
            _isDropTarget = false;
        }

        /// <summary>
        /// Most cases end by jumping to Exited, which returns true so the view keeps getting
        /// events. Started returns false for a locked item, which on Android stops further events
        /// to this view for that drag.
        /// </summary>
        public bool OnDrag(View v, DragEvent e)
        {
            switch (e.Action)
            {
                case DragAction.Drop:
                    v.SetBackgroundResource(0);
                    DragState state = (DragState) e.LocalState;
                    View view = state.View;
                    object item = state.Item;
                    IDraggable draggableItem = item as IDraggable;

                    if (draggableItem != null && _associatedItem != null)
                    {
                        // If either the dragged item or this row's item is locked, the drop is
                        // abandoned.
                        if (!draggableItem.CanBeDragged || !_associatedItem.CanBeDragged) //break if item cannot be dropped
                        {
                            goto case DragAction.Exited;
                        }
                    }
                    // The row view sits inside a cell container, so its grandparent is the
                    // ListView.
                    ListView owner = (ListView)v.Parent.Parent;
                    // A dragged view with no parent falls back to this row's list.
                    ListView droppedOn = (ListView)view.Parent ?? owner;
                    int indexStart = droppedOn.GetPositionForView(view);
                    int indexEnd = owner.GetPositionForView(_associatedView);

                
                    if (DragDropListViewRenderer.ListMap.ContainsKey(droppedOn.Id.ToString()))
                    {
                        if (DragDropListViewRenderer.ListMap.ContainsKey(owner.Id.ToString()))
                        {
                            var targetList = DragDropListViewRenderer.ListMap[droppedOn.Id.ToString()];
                            var associatedList = DragDropListViewRenderer.ListMap[owner.Id.ToString()];

                            if (!droppedOn.Equals(owner) || indexStart != indexEnd)
                            {
                                if (targetList.Contains(item))
                                {
                                    // Trace: list A0 B1 C2 D3 E4 F5, with C dropped on F's lower
                                    // half. indexEnd goes from 5 to 4; after C is removed,
                                    // inserting at 4 gives A B D E C F. On F's upper half it goes
                                    // to 3, giving A B D C E F.
                                    if (droppedOn.Equals(owner) && indexStart < indexEnd)
                                    {
                                        indexEnd--;
                                    }
                                    if (e.GetY() <= v.Bottom / 2d)
                                    {
                                        indexEnd--;
                                    }
                                    targetList.Remove(item);

                                    // Upward drags onto row 0's upper half reach -1, which is
                                    // clamped to the first slot.
                                    if (indexEnd < 0) indexEnd = 0;
                                    associatedList.Insert(indexEnd, item);
                                }
                            }//End of if (droppedOn != owner || indexStart != indexEnd)
                        }
                    }
                    _isDropTarget = false;
                    goto case DragAction.Exited;
                // Every listener gets Ended. Each one restores its alpha, clears its highlight,
                // stops autoscrolling and drops its subscription.
                case DragAction.Ended:
                    var destinationItem = ((DragState) e.LocalState).Item as IDraggable;

                    if (destinationItem != null && !destinationItem.CanBeDragged) //break if item cannot be dropped
                    {
                        goto case DragAction.Exited;
                    }
                    v.Alpha = 1.0f;
                    _isDropTarget = false;
                    v.SetBackgroundResource(0);
                    _isScrolling = false;
                    Xamarin.Forms.MessagingCenter.Unsubscribe<DragListener>(_associatedView, "NewDropTargetTrigger");
                    goto case DragAction.Exited;
                case DragAction.Location:
                    int bottomRange = v.Bottom;
                    var dropY = e.GetY();

                    DragState state1 = (DragState) e.LocalState;
                    View view1 = state1.View;

                    var destinationItem1 = state1.Item as IDraggable;
                    if (destinationItem1 != null && !destinationItem1.CanBeDragged) //This is the item that gets moved.
                    {
                        goto case DragAction.Exited;
                    }

                    // When the row under the pointer is locked, other rows still clear their
                    // highlight, so none stays lit.
                    if (_associatedItem != null && !_associatedItem.CanBeDragged) //This is the item the scroll listener is
                    {                                                           //Attached to (the one you release it over)
                        Xamarin.Forms.MessagingCenter.Send(this, "NewDropTargetTrigger");
                        goto case DragAction.Exited;
                    }

                    var owner1 = (ListView)v.Parent.Parent;
                    int indexStart1 = owner1.GetPositionForView(view1);
                    int indexEnd1 = owner1.GetPositionForView(_associatedView);

                    // This approximates the pointer's y within the ListView, using v.Bottom as the
                    // row height. Example: row 7, first visible row 3, bottom 120 and y 40 give
                    // (7-3-1)*120+40 = 400.
                    float yPos = (indexEnd1 - owner1.FirstVisiblePosition - 1) * bottomRange +
                                 e.GetY();
                    ScrollUpdate(yPos);

                    if (indexStart1 == indexEnd1)
                    {
                        goto case DragAction.Exited;
                    }
                    // Dragging upward lights the target on its upper half and dragging downward on
                    // its lower half. These match the drop-time index adjustments.
                    if (indexEnd1 < indexStart1)
                    {
                        if (!(dropY <= bottomRange / 2.0) || _isDropTarget)
                        {
                            goto case DragAction.Exited;
                        }
                        // Callbacks run during Send, this listener's own included. The trigger is
                        // sent before the flag is set so that its own callback does not clear the
                        // new highlight.
                        Xamarin.Forms.MessagingCenter.Send(this, "NewDropTargetTrigger");
                        _isDropTarget = true;
                        v.SetBackgroundResource(Resource.Drawable.drop_target_effect_reverse);

                    }
                    else
                    {
                        if (!(dropY >= bottomRange / 2.0) || _isDropTarget)
                        {
                            goto case DragAction.Exited;
                        }
                        Xamarin.Forms.MessagingCenter.Send(this, "NewDropTargetTrigger");
                        _isDropTarget = true;
                        v.SetBackgroundResource(Resource.Drawable.drop_target_effect);
                    }
                    goto case DragAction.Exited;
                case DragAction.Started:
                    // Each row subscribes at drag start, with its view as the subscriber key; the
                    // Ended case unsubscribes.
                    Xamarin.Forms.MessagingCenter.Subscribe<DragListener>(_associatedView, "NewDropTargetTrigger", (listener) =>
                    {
                        if (_isDropTarget)
                        {
                            _isDropTarget = false;
                            v.SetBackgroundResource(0);
                        }
                    });

                    DragState state3 = (DragState) e.LocalState;
                    View view3 = state3.View;

                    var destinationItem3 = state3.Item as IDraggable;
                    if (destinationItem3 != null && !destinationItem3.CanBeDragged) //This is the item that gets moved.
                    {
                        return false;
                    }
                    ListView owner3 = (ListView)view3.Parent;
                    ListView droppedOn1 = (ListView) v.Parent.Parent;
                    if (!owner3.Equals(droppedOn1))
                    {
                        goto case DragAction.Exited;
                    }
                    int indexStart3 = owner3.GetPositionForView(view3);
                    int indexEnd3 = droppedOn1.GetPositionForView(_associatedView);
                    if (indexStart3 != indexEnd3)
                    {
                        goto case DragAction.Exited;
                    }
                    // Only the dragged row itself matches (same list, same position); it fades
                    // almost fully to look lifted out.
                    v.Alpha = 0.01f;
                    goto case DragAction.Exited;
                case DragAction.Entered:
                case DragAction.Exited:
                    return true;
            }
            // Drag actions not handled above throw.
            throw new System.ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The view reference is released so this Java-backed listener does not keep the row alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _associatedView = null;
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls auto-scrolling of a ListView while dragging items using a smooth scrolling formula
        /// </summary>
        private void ScrollUpdate(float y)
        {
            // Example: height 900 gives threshold 300 and delta 30. At y 50, scrollBy is -250,
            // then (250/7)^2/30 = 42.5, truncated and negated to -42. At y 850 it is +42, so speed
            // grows with the square of depth into the edge band.
            var self = (ListView)_associatedView.Parent.Parent;

            var height = self.Height;
            var speedFactor = 7d;
            var threshold = height / 3; // px from the edge start autoscroll
            var delta = threshold / 10d;
            var speedPow = 2; // bigger = slower speed change

            var ypos = (int) y;
            _scrollBy = 0;

            if (ypos < threshold)
            {
                _scrollBy = -(threshold - ypos);
            }
            else if (ypos > (height - threshold))
            {
                _scrollBy = (ypos - (height - threshold));
            }
  
            if (_scrollBy == 0)
            {
                _isScrolling = false;
                return;
            }

            _scrollBy = (int)(System.Math.Pow(_scrollBy / speedFactor, speedPow) / delta) * (_scrollBy < 0 ? -1 : 1);

            // The first event inside the band only sets the flag; scrolling starts on the next
            // one, with zero duration.
            if (_isScrolling)
            {
                self.SmoothScrollBy(_scrollBy, 0);
            }

            _isScrolling = true;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can travel as a drag's local state through the Java drag
    /// framework.
    /// </summary>
    public class DragState : Java.Lang.Object
    {
        public object Item { get; }
        public View View { get; }
        public DragState(View view, object item)
        {
            View = view;
            Item = item;
        }
    }
}
