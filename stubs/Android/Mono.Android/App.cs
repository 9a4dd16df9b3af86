// Stand-in for Mono.Android's Android.App: activities (run by the stand-in phone in StandIn.Phone),
// the application, dialogs and toasts' host. Lifecycle calls come from the phone as on Android.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;
using Android.App;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Immersive { get; set; }
        public bool ResizeableActivity { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        internal View contentView;
        internal Window window;
        internal Menu menu;
        internal bool resumed, finished, created;
        internal Result resultCode;
        string title;

        public Intent Intent { get; set; }
        public Application Application => (Application)Application.Context;
        public string Title
        {
            get => title ?? Phone.LabelOf(GetType());
            set => title = value;
        }
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; } = Android.Content.PM.ScreenOrientation.Unspecified;
        public Window Window => window ??= new Window(this);
        public View CurrentFocus => Window.focus;
        public MenuInflater MenuInflater => new MenuInflater();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>Keys reach the focused view: Back goes back, Del deletes in an edit field.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.Action != KeyEventActions.Down) return false;
            if (e.KeyCode == Keycode.Back) { OnBackPressed(); return true; }
            return CurrentFocus != null && CurrentFocus.DispatchKeyEvent(e);
        }

        /// <summary>
        /// Applies no theme in this stub, unlike Android, where the theme sets how the activity's
        /// views look.
        /// </summary>
        public virtual void SetTheme(int resId) { }
        public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(this, layoutResId, null));
        public void SetContentView(View view)
        {
            contentView = view;
            Window.SetContent(view);
        }
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => UiThread.Run(action);
        public void Finish() => Phone.Finish(this);
        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode);
        /// <summary>
        /// The data intent is dropped in this stub, while Android hands it back to the calling
        /// activity's OnActivityResult along with the code.
        /// </summary>
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; }
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags flags) { }
        /// <summary>
        /// No permission prompt appears in this stub. The result is posted to the UI thread with
        /// the phone's current state for each permission, whereas Android asks the user before
        /// answering.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
            => UiThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, Phone.CheckPermission)));

        public void InvalidateOptionsMenu() => menu = null;
        public void OpenOptionsMenu() => Phone.PrepareMenu(this);
        public void CloseOptionsMenu() { }
    }

    /// <summary>The activity's window: its decor view holds the content and, above it, dialogs' windows are the phone's.</summary>
    public class Window : IBinder
    {
        internal readonly Context owner;
        internal View focus;
        public Window(Context owner)
        {
            this.owner = owner;
            DecorView = new Android.Widget.FrameLayout(owner) { window = this, IsDecor = true };
        }
        public View DecorView { get; }
        internal void SetContent(View content)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            decor.AddView(content, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }
        /// <summary>
        /// Ignored in this stub, so a dialog window keeps the same placement whatever gravity is
        /// asked for.
        /// </summary>
        public void SetGravity(GravityFlags gravity) { }
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Context context;
        internal string title, message;
        internal View view;
        internal readonly Dictionary<DialogButton, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<DialogButton, (string, EventHandler<DialogClickEventArgs>)>();
        internal bool cancelable = true;
        Window window;

        public Dialog(Context context) { this.context = context; }
        public event EventHandler DismissEvent;
        public bool IsShowing { get; private set; }
        public Window Window => window ??= new Window(context);

        public void Show()
        {
            if (view != null && ((ViewGroup)Window.DecorView).ChildCount == 0) Window.SetContent(view);
            IsShowing = true;
            Phone.ShowDialog(this);
        }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Phone.DismissDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raises no cancel event in this stub, only the dismiss event, whereas Android's
        /// Dialog.Cancel notifies a cancel listener before dismissing.
        /// </summary>
        public void Cancel() => Dismiss();
        public void SetCancelable(bool flag) => cancelable = flag;

        /// <summary>Runs the button's handler, then dismisses the dialog, as Android's alert dialog does.</summary>
        internal void Press(DialogButton which)
        {
            var b = buttons[which];
            b.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
        }
    }

    public enum DialogButton { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(new AlertDialog(context)) { }
        }
    }
}

namespace StandIn
{
    /// <summary>The builder both alert dialog kinds (Android.App and the support one) share.</summary>
    public abstract class AlertBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertBuilder<TBuilder, TDialog> where TDialog : Dialog
    {
        readonly TDialog dialog;
        protected AlertBuilder(TDialog dialog) { this.dialog = dialog; }
        TBuilder Set(Action<Dialog> set) { set(dialog); return (TBuilder)this; }
        public TBuilder SetTitle(string title) => Set(d => d.title = title);
        public TBuilder SetMessage(string message) => Set(d => d.message = message);
        public TBuilder SetView(View view) => Set(d => d.view = view);
        public TBuilder SetCancelable(bool cancelable) => Set(d => d.cancelable = cancelable);
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d.buttons[DialogButton.Positive] = (text, handler));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d.buttons[DialogButton.Negative] = (text, handler));
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(d => d.buttons[DialogButton.Neutral] = (text, handler));
        public TDialog Create() => dialog;
        public TDialog Show() { dialog.Show(); return dialog; }
    }
}
