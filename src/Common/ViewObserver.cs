/*
 * Reports on-screen keyboard visibility on each global layout pass by comparing the root view's
 * height with the visible window frame. It raises OnKeyboardStateChanged with the result every
 * time, whether or not the state changed since the last pass.
 */
using Android.Views;
using Android.Graphics;
using System;
using Android.Widget;

namespace WebShell.Common
{
    public class ViewObserver : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private RelativeLayout contentView;
        public event OnKeyboardStateChangedEventHandler OnKeyboardStateChanged;

        public class KeyboardState : EventArgs
        {
            public bool Shown { get; set; }
            public int Height { get; set; }
        }
        
        public delegate void OnKeyboardStateChangedEventHandler(object source, KeyboardState e);

        public ViewObserver(RelativeLayout lay)
        {
            contentView = lay;
        }

        public void OnGlobalLayout()
        {
            Rect r = new Rect();
            contentView.GetWindowVisibleDisplayFrame(r); //r will be populated with the coordinates of your view that area still visible.
            // For example, a 2000-pixel root whose visible frame ends at 1400 gives 600, which is
            // above the 300-pixel (15%) threshold, so Shown is true.
            var heightDiff = contentView.RootView.Height - r.Bottom;
            if (heightDiff > contentView.RootView.Height * 0.15)
            {
                //Shown
                if (OnKeyboardStateChanged != null)
                    OnKeyboardStateChanged(this, new KeyboardState() { Shown = true, Height = heightDiff });
            }
            else
            {
                //hidden
                if (OnKeyboardStateChanged != null)
                    OnKeyboardStateChanged(this,new KeyboardState() { Shown = false, Height = heightDiff });
            }
        }
    }
}
