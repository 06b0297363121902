// Stand-in for Android.Views of Mono.Android: views with their place in the tree, size and layout
// events, and drag events. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        static int s_nextGeneratedId;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public float Alpha { get; set; } = 1f;
        public int BackgroundResource { get; private set; }
        public IViewParent Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public void SetBackgroundResource(int resid) => BackgroundResource = resid;

        /// <summary>A view id not used before in this process (from 1 on, as on Android).</summary>
        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref s_nextGeneratedId);

        /// <summary>Places the view in its parent; a change of bounds raises LayoutChange.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            var args = new LayoutChangeEventArgs(l, t, r, b, Left, Top, Right, Bottom);
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            if (changed)
                LayoutChange?.Invoke(this, args);
        }

        protected virtual void OnDetachedFromWindow() { }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility) { }

        public interface IOnDragListener
        {
            bool OnDrag(View v, DragEvent e);
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left; Top = top; Right = right; Bottom = bottom;
                OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        internal int IndexOfChild(View child) => _children.IndexOf(child);
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4,
        Entered = 5,
        Exited = 6
    }

    public class DragEvent : Java.Lang.Object
    {
        readonly float _y;

        public DragEvent(DragAction action, Java.Lang.Object localState, float y)
        {
            Action = action;
            LocalState = localState;
            _y = y;
        }

        public DragAction Action { get; }
        public Java.Lang.Object LocalState { get; }

        public float GetY() => _y;
    }
}
