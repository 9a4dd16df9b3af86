/*
 * Exposes a view's click callback as a .NET Click event; a click with no subscriber is ignored.
 */
using System;
using Android.Views;

namespace WebShell.Common
{
    public class OnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        public event EventHandler Click;

        public void OnClick(View v)
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
