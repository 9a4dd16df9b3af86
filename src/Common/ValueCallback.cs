/*
 * Adapts the WebView value callback to a .NET event, handing each received value to subscribers in
 * its string form.
 */
using System;
using Android.Webkit;
using Java.Lang;

namespace WebShell.Common
{
    public class ValueCallback : Java.Lang.Object, IValueCallback
    {
        public event EventHandler<string> OnValueReceived;

        public void OnReceiveValue(Java.Lang.Object value)
        {
            if(OnValueReceived != null)
            {
                OnValueReceived(this, value.ToString());
            }
        }
    }
}
