// Stand-in for Mono.Android's Android.Widget: the widgets the app's layouts and code use, each
// keeping its state and raising its events as Android's do; lists show their adapter's rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The duration is ignored, and Show only writes the text to the log. Android shows the
        /// toast on screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Phone.Log("toast: " + text);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }
        internal override bool StacksChildren(bool width) => width == (Orientation == Orientation.Horizontal);
        protected internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
        protected internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
        public bool FillViewport { get; set; }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }
        public int ImageResource { get; private set; }
        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        public bool Indeterminate { get; set; }
        /// <summary>
        /// Lowering Max here leaves a larger Progress as it is. Android's setMax brings the
        /// progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        int progress;
        public int Progress
        {
            get => progress;
            set
            {
                int v = Math.Max(0, Math.Min(Max, value));
                if (v == progress) return;
                progress = v;
                OnProgressChanged(v);
            }
        }
        internal virtual void OnProgressChanged(int progress) { }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal bool fromUser;
        internal override void OnProgressChanged(int progress)
            => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class TextView : View
    {
        string text = string.Empty;
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? string.Empty);
        }

        /// <summary>Replaces count characters at start, raising TextChanged with the whole new text.</summary>
        internal void Replace(int start, int count, string with)
        {
            var newText = text.Substring(0, start) + with + text.Substring(start + count);
            // Setting the same text raises no TextChanged here. Android's TextView calls its text
            // watchers on every SetText, even when the text is unchanged.
            if (newText == text) return;
            text = newText;
            SelectionEnd = start + with.Length;
            TextChanged?.Invoke(this, new TextChangedEventArgs(text, start, count, with.Length));
        }

        internal int SelectionEnd { get; set; }
        public float TextSize { get; private set; } = 42f;
        public Typeface Typeface { get; private set; } = Typeface.Default;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.Null;
        public Android.Text.Method.ScrollingMovementMethod MovementMethod { get; set; }
        public Color TextColor { get; private set; }
        public virtual bool IsSuggestionsEnabled => true;
        public bool SingleLine { get; private set; }

        public void Append(string more) => Replace(text.Length, 0, more ?? string.Empty);
        /// <summary>
        /// The unit is ignored and the size is stored as given. Android converts the size by its
        /// unit, so its TextSize reads back in pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTextColor(Color color) => TextColor = color;
        /// <summary>
        /// The style argument is dropped here. Android applies bold or italic by choosing the
        /// matching face of the typeface.
        /// </summary>
        public void SetTypeface(Typeface typeface, TypefaceStyle style) => Typeface = typeface;
        /// <summary>
        /// This setter and the ones below it, through SetCursorVisible, store nothing in the stub.
        /// Android's change the view's selectability, size limits, capitals and cursor.
        /// </summary>
        public void SetTextIsSelectable(bool selectable) { }
        public void SetSingleLine(bool singleLine) => SingleLine = singleLine;
        public void SetMinHeight(int pixels) { }
        public void SetMaxHeight(int pixels) { }
        public void SetMinWidth(int pixels) { }
        public void SetAllCaps(bool allCaps) { }
        public void SetCursorVisible(bool visible) { }
        internal override int WrapSize(bool width) => width ? (int)(Text.Length * TextSize / 2) : (int)(TextSize * 1.5f);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Init(); }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

        void Init()
        {
            Focusable = true;
            FocusableInTouchMode = true;
            InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
        }

        public void SetSelection(int index) => SelectionEnd = Math.Max(0, Math.Min(index, Text.Length));

        internal void Insert(string more)
        {
            int at = Math.Max(0, Math.Min(SelectionEnd, Text.Length));
            Replace(at, 0, more);
        }

        internal void DeleteBefore(int count)
        {
            int at = Math.Max(0, Math.Min(SelectionEnd, Text.Length));
            count = Math.Min(count, at);
            if (count > 0) Replace(at - count, count, string.Empty);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.Action != KeyEventActions.Down) return false;
            if (e.KeyCode == Keycode.Del) { DeleteBefore(1); return true; }
            if (e.KeyCode == Keycode.Enter) { Insert("\n"); return true; }
            return false;
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            outAttrs.InputType = InputType;
            return new BaseInputConnection(this, true);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value && Parent is RadioGroup group) group.CheckedOne(this);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
        internal virtual void Toggle() => Checked = !Checked;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>A checked radio button stays checked when tapped.</summary>
        internal override void Toggle() => Checked = true;
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public RadioGroup(Context context, IAttributeSet attrs) : this(context) { }
        internal void CheckedOne(CompoundButton chosen)
        {
            foreach (var other in Children.OfType<RadioButton>().Where(r => r != chosen)) other.Checked = false;
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        T adapter;
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context) { }
        public T Adapter
        {
            get => adapter;
            // Every row is made at once with a null convertView. Android's lists make rows only as
            // they come on screen and pass recycled rows back as convertView.
            set { adapter = value; Rows(); }
        }

        /// <summary>The adapter's rows, as its GetView makes them (the list shows them as children).</summary>
        internal List<View> Rows()
        {
            RemoveAllViews();
            var rows = new List<View>();
            if (adapter == null) return rows;
            for (int i = 0; i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, null, this);
                rows.Add(row);
                AddView(row);
            }
            return rows;
        }
    }

    public class ListView : AdapterView<IListAdapter>
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position), position, position));
        internal void PerformItemLongClick(int position) => ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(true, this, GetChildAt(position), position, position));
        internal override bool StacksChildren(bool width) => !width;
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        int selection = -1;
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context) { }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public int SelectedItemPosition => selection < 0 && Adapter != null && Adapter.Count > 0 ? 0 : selection;

        /// <summary>Selecting another row raises ItemSelected (after the current work, as Android's layout pass does).</summary>
        public void SetSelection(int position)
        {
            if (position == selection) return;
            selection = position;
            UiThread.Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position)));
        }
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public virtual int Count => 0;
        public virtual View GetView(int position, View convertView, ViewGroup parent) => null;
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly IList items;

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            this.context = context; this.resource = resource; items = objects;
        }

        public override int Count => items.Count;
        public object GetItem(int position) => items[position];
        /// <summary>
        /// The drop-down layout is ignored here. Android uses it for the rows of a spinner's open
        /// list.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        /// <summary>A framework row layout is one text view holding the item's text.</summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The resource layout is never inflated here, and each row is a plain TextView holding
            // Convert.ToString of the item. Android's ArrayAdapter inflates the resource and fills
            // its text view with the item's ToString.
            var text = convertView as TextView ?? new TextView(context);
            text.Text = Convert.ToString(items[position]);
            return text;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, (IList)objects) { }
    }
}
