// Stand-in for the Android support libraries (Xamarin.Android.Support.*): AppCompatActivity and its
// action bar, the support alert dialog, Toolbar, AppCompatEditText, RecyclerView and its layout
// manager, ActivityCompat, ContextCompat and DocumentFile.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }
        public Android.Support.V7.Widget.Toolbar Toolbar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
            SupportActionBar = new ActionBar();
        }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Widget.FrameLayout
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class AppCompatEditText : Android.Widget.EditText
    {
        public AppCompatEditText(Context context) : base(context) { }
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AppCompatEditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RecyclerView : Android.Widget.FrameLayout
    {
        public RecyclerView(Context context) : base(context) { }
        public LayoutManager Manager { get; private set; }
        public void SetLayoutManager(LayoutManager layout) => Manager = layout;

        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager() { }
            protected LayoutManager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
            /// <summary>
            /// Every layout manager says it scrolls vertically in this stub. The real base class
            /// returns false, and LinearLayoutManager answers by its orientation.
            /// </summary>
            public virtual bool CanScrollVertically() => true;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// Orientation and reverse layout are ignored here, unlike the real LinearLayoutManager,
        /// which lays out by them.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) { }
        protected LinearLayoutManager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity { }

    public class ActivityCompat : Android.Support.V4.Content.ContextCompat { }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>A permission the manifest declares is granted; others are denied.</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Phone.CheckPermission(permission);
    }
}

namespace Android.Support.V4.Provider
{
    public class DocumentFile : Java.Lang.Object
    {
        /// <summary>
        /// The tree URI is ignored and a bare object comes back, unlike the real method, which
        /// wraps the given tree.
        /// </summary>
        public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri) => new DocumentFile();
    }
}
