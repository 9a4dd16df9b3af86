// Stand-in for Mono.Android's Android.Views: the view tree, layout parameters, focus, touch and
// key events, menus and the layout inflater (which reads the app's Resources/layout files).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    [Flags] public enum GravityFlags { NoGravity = 0, Top = 48, Bottom = 80, Center = 17 }
    [Flags] public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2 }
    [Flags] public enum SystemUiFlags { Visible = 0, LowProfile = 1, HideNavigation = 2, Immersive = 2048 }
    [Flags] public enum StatusBarVisibility { Visible = 0 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    [Flags] public enum MetaKeyStates { None = 0, ShiftOn = 1, ShiftLeftOn = 64, CtrlOn = 4096, CtrlLeftOn = 8192 }

    public enum Keycode
    {
        Unknown = 0, Back = 4, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22,
        A = 29, C = 31, S = 47, V = 50, X = 52, Tab = 61, Space = 62, Enter = 66, Del = 67,
        ShiftLeft = 59, CtrlLeft = 113, F1 = 131, F2 = 132, F5 = 135,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) : this(0, 0, action, code, 0, MetaKeyStates.None) { }
        /// <summary>
        /// This stub keeps only the action, key code and meta state. It drops the down time, event
        /// time and repeat count, which Android's KeyEvent keeps and reports as DownTime, EventTime
        /// and RepeatCount.
        /// </summary>
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState)
        {
            Action = action; KeyCode = code; MetaState = metaState;
        }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public MetaKeyStates MetaState { get; }
        public bool IsShiftPressed => (MetaState & (MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn)) != 0;
        public bool IsCtrlPressed => (MetaState & (MetaKeyStates.CtrlOn | MetaKeyStates.CtrlLeftOn)) != 0;
        public bool Dispatch(View receiver) => receiver.DispatchKeyEvent(this);
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public class View : Java.Lang.Object
    {
        internal Android.App.Window window;
        ViewStates visibility;
        IOnTouchListener touchListener;
        ViewTreeObserver observer;

        // Buttons and text fields take a tap themselves, as does any view given a click handler.
        public View(Context context) { Context = context; Clickable = this is Android.Widget.Button || this is Android.Widget.EditText; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public bool IsDecor { get; internal set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public virtual bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public int ScrollBarFadeDuration { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public int ScrollX { get; protected set; }
        public int ScrollY { get; protected set; }
        public int PaddingLeft { get; private set; }
        public int PaddingRight { get; private set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                visibility = value;
                if (value != ViewStates.Visible && IsFocused) ClearFocus();
            }
        }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        EventHandler click;
        public event EventHandler Click { add { click += value; Clickable = true; } remove => click -= value; }
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        /// <summary>The top of the tree this view is in: the activity's or dialog's decor view.</summary>
        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent != null) v = v.Parent;
                return v;
            }
        }

        internal Android.App.Window OwnerWindow => RootView.window;

        /// <summary>Shown when it and every parent are visible and it hangs in a window.</summary>
        public bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent)
                {
                    if (v.Visibility != ViewStates.Visible) return false;
                    if (v.Parent == null) return v.window != null;
                }
                return false;
            }
        }

        /// <summary>Pixels: a fixed layout size, the parent's room for match_parent, else what the children take.</summary>
        public int Height => Measure(false);
        /// <summary>
        /// Width and Height are worked out from layout parameters and Screen on every read.
        /// Android's report the size from the last layout pass instead, and they are 0 before the
        /// first one.
        /// </summary>
        public int Width => Measure(true);

        int Measure(bool width)
        {
            if (Visibility == ViewStates.Gone) return 0;
            if (Parent == null) return window != null ? (width ? Screen.Width : Screen.Height) : 0;
            int size = Declared(width);
            if (size >= 0) return size;
            return size == ViewGroup.LayoutParams.MatchParent ? Parent.Available(width) : WrapSize(width);
        }

        int Declared(bool width)
        {
            if (Parent == null) return -1;
            var lp = LayoutParameters;
            return lp == null ? ViewGroup.LayoutParams.WrapContent : (width ? lp.Width : lp.Height);
        }

        /// <summary>The room this view gives a match_parent child: its own fixed size, else its parent's room.
        /// A window's root (its decor view) spans the screen and gives its content what the keyboard leaves.</summary>
        internal int Available(bool width)
        {
            if (Parent == null) return window != null ? (width ? Screen.Width : Screen.WindowHeight) : 0;
            int size = Declared(width);
            return size >= 0 ? size : Parent.Available(width);
        }

        internal virtual int WrapSize(bool width) => 0;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        /// <summary>
        /// Id starts at -1 here, so FindViewById(-1) returns the first view that has no id.
        /// Android's findViewById returns null for View.NO_ID (-1).
        /// </summary>
        public virtual View FindViewById(int id) => Id == id ? this : null;

        public void SetBackgroundColor(Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
        /// <summary>
        /// Both arguments are ignored here. On Android the view's layer type changes to the one
        /// given.
        /// </summary>
        public void SetLayerType(LayerType type, Android.Graphics.Paint paint) { }
        /// <summary>
        /// Only the left and right padding are kept, and top and bottom are dropped. Android stores
        /// all four sides and reports them through PaddingTop and PaddingBottom too.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingRight = right; }
        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;
        public ViewTreeObserver ViewTreeObserver => RootView.observer ??= new ViewTreeObserver();
        public IBinder WindowToken => OwnerWindow;

        public bool Post(Action action) { UiThread.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { UiThread.PostDelayed(action, delayMillis); return true; }

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Left = 0; outRect.Top = 0; outRect.Right = Screen.Width; outRect.Bottom = Screen.WindowHeight;
        }

        public virtual void ScrollTo(int x, int y)
        {
            int oldX = ScrollX, oldY = ScrollY;
            ScrollX = x; ScrollY = y;
            if (oldX != x || oldY != y) ScrollChange?.Invoke(this, new ScrollChangeEventArgs(this, x, y, oldX, oldY));
        }

        // Focus
        public bool IsFocused => OwnerWindow != null && OwnerWindow.focus == this;
        public virtual bool HasFocus => IsFocused;
        public bool RequestFocus()
        {
            var w = OwnerWindow;
            if (w == null || !Focusable || !IsShown) return false;
            if (w.focus == this) return true;
            var old = w.focus;
            w.focus = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }
        public void ClearFocus()
        {
            var w = OwnerWindow;
            if (w == null || w.focus != this) return;
            w.focus = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        // Touch
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down && Focusable && FocusableInTouchMode) RequestFocus();
            return Clickable;
        }

        /// <summary>A tap as the phone's user makes it: touch listener, OnTouchEvent, then Click.</summary>
        internal void Tap()
        {
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
            {
                var e = new MotionEvent(action, Width / 2f, Height / 2f);
                if (touchListener != null && touchListener.OnTouch(this, e)) continue;
                OnTouchEvent(e);
            }
            PerformClick();
        }

        public virtual bool PerformClick()
        {
            click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>
        /// This always returns false in the stub. Android's View passes the event to its key
        /// listener and to OnKeyDown or OnKeyUp.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
        protected internal virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => null;

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class ScrollChangeEventArgs : EventArgs
        {
            public ScrollChangeEventArgs(View v, int scrollX, int scrollY, int oldScrollX, int oldScrollY)
            {
                View = v; ScrollX = scrollX; ScrollY = scrollY; OldScrollX = oldScrollX; OldScrollY = oldScrollY;
            }
            public View View { get; }
            public int ScrollX { get; }
            public int ScrollY { get; }
            public int OldScrollX { get; }
            public int OldScrollY { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public int ChildCount => children.Count;
        /// <summary>
        /// An index out of range throws here from the list indexer. Android's getChildAt returns
        /// null in that case.
        /// </summary>
        public View GetChildAt(int index) => children[index];
        internal IEnumerable<View> Children => children;

        public void AddView(View child) => AddView(child, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public void AddView(View child, LayoutParams lp)
        {
            // A child that already has a parent is silently moved to this group. Android throws
            // IllegalStateException when a view with a parent is added again.
            child.Parent?.children.Remove(child);
            child.Parent = this;
            child.LayoutParameters = lp;
            children.Add(child);
        }
        public void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        protected internal virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in children)
            {
                var found = c.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }

        internal override int WrapSize(bool width)
        {
            var sizes = children.Select(c => width ? c.Width : c.Height).DefaultIfEmpty(0);
            return StacksChildren(width) ? sizes.Sum() : sizes.Max();
        }

        internal virtual bool StacksChildren(bool width) => false;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom;
            }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Add(listener);
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => listeners.Remove(listener);
        internal void DispatchOnGlobalLayout()
        {
            foreach (var l in listeners.ToList()) l.OnGlobalLayout();
        }

        public interface IOnGlobalLayoutListener { void OnGlobalLayout(); }
    }

    public class GestureDetector : Java.Lang.Object
    {
        readonly SimpleOnGestureListener listener;
        DateTime lastUp = DateTime.MinValue;
        public GestureDetector(Context context, SimpleOnGestureListener listener) { this.listener = listener; }

        /// <summary>Two taps within 300 ms make a double tap.</summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            // Timing here runs from one Down to the next and ignores where the taps land.
            // Android's detector measures from the first Up to the second Down and also requires
            // the two taps to be close together.
            if (e.Action != MotionEventActions.Down) return false;
            var now = DateTime.UtcNow;
            bool isDouble = (now - lastUp).TotalMilliseconds < 300;
            lastUp = isDouble ? DateTime.MinValue : now;
            return isDouble && listener.OnDoubleTap(e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int resId);
        void SetShowAsAction(ShowAsAction action);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id, string title) { ItemId = id; TitleFormatted = title; }
        public int ItemId { get; }
        public string TitleFormatted { get; }
        public bool IsVisible { get; private set; } = true;
        public int Icon { get; private set; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int resId) { Icon = resId; return this; }
        /// <summary>
        /// The value is dropped here, while Android keeps it for the app bar. In this stub,
        /// FindItem and Inflate work only on the Menu class; the cast throws for any other IMenu.
        /// </summary>
        public void SetShowAsAction(ShowAsAction action) { }
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
    }

    public class MenuInflater : Java.Lang.Object
    {
        /// <summary>Reads Resources/menu/NAME.xml (android:id, android:title) into the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var (id, title) in ResourceFiles.MenuItems(menuRes)) ((Menu)menu).items.Add(new MenuItem(id, title));
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Inflate(context, resource, root);
            // This returns the inflated view even when it is attached. Android's inflate returns
            // root when root is given and attachToRoot is true.
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }
        internal static View Inflate(Context context, int resource, ViewGroup parent) => ResourceFiles.InflateLayout(context, resource, parent);
    }
}
