// Stand-in for Android.Views (+ .Animations): views, inflater, window, touch events, gestures, context menus.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum TextDirection { Inherit = 0, RtlLocale = 5 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public class View : Java.Lang.Object
    {
        internal string IdName;
        internal ViewGroup ParentGroup;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool IsShown => Visibility == ViewStates.Visible && (ParentGroup == null || ParentGroup.IsShown);
        public bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public TextDirection TextDirection { get; set; }
        public Animations.Animation Animation { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int MeasuredWidth => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : Display.Width;
        /// <summary>
        /// Here only visibility decides the result, while Android also returns false for a view
        /// that cannot take focus.
        /// </summary>
        public bool RequestFocus() => IsShown;
        /// <summary>
        /// Padding is dropped here, while Android stores it and shrinks the view's content area.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        public event EventHandler Click;
        internal bool HasClick => Click != null;
        internal virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        internal void AddView(View child)
        {
            child.ParentGroup = this;
            if (child.LayoutParameters == null) child.LayoutParameters = NewLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            Children.Add(child);
        }

        internal virtual LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children) { var v = c.FindViewById(id); if (v != null) return v; }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }
        public View Inflate(int resource, ViewGroup root) => Device.Inflate(context, resource, root);
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// This always returns true here, while Android throws when a feature is requested after
        /// content has been added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
    }

    public interface IWindowManager { Display DefaultDisplay { get; } }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Every display is 720 by 1280 here, while Android reports the size of the real screen.
        /// </summary>
        internal const int Width = 720, Height = 1280;
        internal static readonly IWindowManager Manager = new WindowManagerImpl();
        public void GetSize(Android.Graphics.Point outSize) { outSize.X = Width; outSize.Y = Height; }
        class WindowManagerImpl : IWindowManager { public Display DefaultDisplay { get; } = new Display(); }
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        internal MotionEvent(MotionEventActions action, float x, float y, long eventTime) { Action = action; this.x = x; this.y = y; EventTime = eventTime; }
        public MotionEventActions Action { get; }
        public long EventTime { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        const float TouchSlop = 16, MinFlingVelocity = 50;
        const long LongPressTimeout = 500;
        readonly IOnGestureListener listener;
        MotionEvent down, last;
        bool moved;

        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }

        // Down -> OnDown; moves past the slop -> OnScroll; up -> OnSingleTapUp (no move), OnLongPress
        // (held still past the timeout) or OnFling with the velocity from down to up.
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = last = e; moved = false;
                    return listener.OnDown(e);
                case MotionEventActions.Move:
                    if (down == null) return false;
                    moved |= Math.Abs(e.GetX() - down.GetX()) > TouchSlop || Math.Abs(e.GetY() - down.GetY()) > TouchSlop;
                    bool r = moved && listener.OnScroll(down, e, last.GetX() - e.GetX(), last.GetY() - e.GetY());
                    last = e;
                    return r;
                case MotionEventActions.Up:
                    if (down == null) return false;
                    var d = down; down = null;
                    if (!moved)
                    {
                        if (e.EventTime - d.EventTime < LongPressTimeout) return listener.OnSingleTapUp(e);
                        // These two fire only once the finger lifts here, while Android fires them
                        // from timers while the finger is still down.
                        listener.OnShowPress(d); listener.OnLongPress(d);
                        return false;
                    }
                    // Here the velocity is the average from down to up, while Android works it out
                    // from the most recent movements.
                    float seconds = Math.Max(1, e.EventTime - d.EventTime) / 1000f;
                    float vx = (e.GetX() - d.GetX()) / seconds, vy = (e.GetY() - d.GetY()) / seconds;
                    return (Math.Abs(vx) > MinFlingVelocity || Math.Abs(vy) > MinFlingVelocity) && listener.OnFling(d, e, vx, vy);
            }
            return false;
        }
    }

    public interface IContextMenuContextMenuInfo { }

    public interface IMenuItem
    {
        int ItemId { get; }
        IContextMenuContextMenuInfo MenuInfo { get; }
    }

    public interface IContextMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    sealed class ContextMenu : Java.Lang.Object, IContextMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal IContextMenuContextMenuInfo Info;
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { ItemId = itemId, Title = title, Order = order, MenuInfo = Info };
            int at = Items.FindIndex(i => i.Order > order);
            Items.Insert(at < 0 ? Items.Count : at, item);
            return item;
        }
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Title;
        internal int Order;
        public int ItemId { get; set; }
        public IContextMenuContextMenuInfo MenuInfo { get; set; }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
    }

    public class TranslateAnimation : Animation
    {
        /// <summary>
        /// The deltas are ignored here, so nothing moves.
        /// </summary>
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }
}
