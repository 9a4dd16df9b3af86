/*
 * Shows a credits page in a WebView, built as HTML text in a StringBuilder field and loaded with
 * the app's asset folder as base URL. The back key steps through the WebView's history and reloads
 * the built page when it lands on a blank or empty URL. It falls back to the activity's default
 * back behaviour once there is no history.
 */
using Android.Webkit;
using Android.OS;
using Android.Graphics;
using System.Text;
using WebShell.Common;
using Android.App;
using System.Linq;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Java.Lang;
using System.Diagnostics;
using Android.Graphics.Drawables;

namespace WebShell.Activities
{
    [Activity(Label = "About")]
    public class AboutActivity : SharpCompatActivity
    {
        WebView webview;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.WebView);

            webview = FindViewById<WebView>(Resource.Id.webview);
            // With a WebViewClient set, tapped links load inside this WebView instead of being
            // handed to another app.
            webview.SetWebViewClient(new WebViewClient());
            webview.SetWebChromeClient(new WebChromeClient());
            // Transparent, so the semi-transparent rgba background in the page's style is what
            // shows.
            webview.SetBackgroundColor(Color.Transparent);

            html.Clear();
            html.AppendLine("<div>Icons made by <a href=\"https://www.flaticon.com/authors/smashicons\" title=\"Smashicons\">Smashicons</a> from <a href=\"https://www.flaticon.com/\" title=\"Flaticon\">www.flaticon.com</a> is licensed by <a href=\"http://creativecommons.org/licenses/by/3.0/\" title=\"Creative Commons BY 3.0\" target=\"_blank\">CC 3.0 BY</a></div>");
            html.AppendLine(@"<head><style>body, html { background-color:  rgba(0, 0, 0, 0.8); color: rgb(255, 255, 255) }</style></head><html>");

            html.AppendLine("<br><div><a href='https://github.com/Microsoft/monaco-editor'>Monaco Editor</a></div>");

            webview.LoadDataWithBaseURL("file:///android_asset/", html.ToString(), "text/html", "UTF-8", null);
        }

        public override void OnBackPressed()
        {
            if (webview.CanGoBack())
            {
                webview.GoBack();
                // A blank or empty URL after stepping back means the built page is no longer
                // showing, so it is loaded again from the html field.
                if (webview.Url == "about:blank" || webview.OriginalUrl == "about:blank" || string.IsNullOrWhiteSpace(webview.Url) || string.IsNullOrWhiteSpace(webview.OriginalUrl))
                {
                    webview.LoadDataWithBaseURL("file:///android_asset/", html.ToString(), "text/html", "UTF-8", null);
                }
            }
            else
            {
                base.OnBackPressed();
            }
        }


        StringBuilder html = new StringBuilder();
    }
}
