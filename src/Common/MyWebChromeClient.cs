/*
 * Routes a WebView's browser-side events into native UI. Console messages are copied into the
 * debug screen's console text, but only when the client was created for that screen. Geolocation
 * requests and JavaScript alerts become native dialogs built on the activity that the
 * CurrentActivity plugin currently tracks. Whoever creates the client must set CreationContext, or
 * console messages are never copied.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Android.Support.V7.App;
using Java.Interop;
using WebShell.Activities;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace WebShell.Common
{
    public class MyWebChromeClient : WebChromeClient
    {
        public Context CreationContext;

        public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
        {
            // Tests the type of the creation context, not only the static instance, so a client
            // made for another screen never writes into the debug console.
            if (CreationContext is DebugActivity)
            {
                if (DebugActivity.debugActivity != null && DebugActivity.debugActivity.txtConsole != null)
                {
                    DebugActivity.debugActivity.txtConsole.Append(consoleMessage.Message() + "\n");
                }
            }

            return base.OnConsoleMessage(consoleMessage);
        }

        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            // The last argument, false, hands the choice to the WebView without asking it to
            // retain the decision.
            new AlertDialog.Builder(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity)
            .SetMessage(origin + " wants to use your location")
            .SetPositiveButton("Allow", (dlg, which) => callback.Invoke(origin, true, false))
            .SetNegativeButton("Deny", (dlg, which) => callback.Invoke(origin, false, false))
            .SetCancelable(false).Show();
        }

        public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
        {
            // Returning true tells the WebView the alert is handled here; returning false when
            // there is no code screen or the dialog throws leaves the alert to the WebView.
            if (CodeActivity.codeActivity != null)
            {
                try
                {
                    AlertDialog ad = null;
                    {
                        ad = new AlertDialog.Builder(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity)
                        .SetMessage(message)
                        .SetPositiveButton("OK", (dlg, which) =>
                        {
                            // ad is read inside the click handler, which can only run after Show
                            // has returned and ad has been assigned.
                            ad.Dismiss();
                            result.Cancel();
                        })
                        .SetCancelable(false).Show();
                    };
                    return true;
                }
                catch
                {

                }
            }
            return false;
        }
    }
}
