// Stand-in for Mono.Android's Android.Views.InputMethods: the soft keyboard of the stand-in phone.
// Showing it for a view asks that view for its input connection as an IME does, and takes 40% of
// the screen off the window.
using System;
using StandIn;

namespace Android.Views.InputMethods
{
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
    [Flags] public enum ImeFlags { None = 0, NoFullscreen = 0x2000000, NoExtractUi = 0x10000000, NoEnterAction = 0x40000000 }

    public class EditorInfo : Java.Lang.Object
    {
        public Android.Text.InputTypes InputType { get; set; }
        public ImeFlags ImeOptions { get; set; }
    }

    public interface IInputConnection
    {
        bool SendKeyEvent(KeyEvent e);
        bool DeleteSurroundingText(int beforeLength, int afterLength);
    }

    public class BaseInputConnection : Java.Lang.Object, IInputConnection
    {
        readonly View target;
        public BaseInputConnection(View targetView, bool fullEditor) { target = targetView; }
        protected BaseInputConnection(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public virtual bool SendKeyEvent(KeyEvent e) => target != null && target.DispatchKeyEvent(e);
        /// <summary>
        /// Only beforeLength is used, and only for an EditText target; Android's
        /// BaseInputConnection also deletes afterLength characters after the cursor.
        /// </summary>
        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            if (target is Android.Widget.EditText edit) { edit.DeleteBefore(beforeLength); return true; }
            return false;
        }
    }

    public class InputConnectionWrapper : Java.Lang.Object, IInputConnection
    {
        readonly IInputConnection target;
        public InputConnectionWrapper(IInputConnection target, bool mutable) { this.target = target; }
        protected InputConnectionWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public virtual bool SendKeyEvent(KeyEvent e) => target.SendKeyEvent(e);
        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength) => target.DeleteSurroundingText(beforeLength, afterLength);
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (view == null || view.OwnerWindow == null || !view.IsShown) return false;
            Keyboard.Show(view);
            return true;
        }

        /// <summary>
        /// The flags are ignored, so ImplicitOnly still hides the keyboard in this stub, where
        /// Android would keep a keyboard that was shown explicitly.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            if (windowToken == null) return false;
            Keyboard.Hide();
            return true;
        }
    }
}
