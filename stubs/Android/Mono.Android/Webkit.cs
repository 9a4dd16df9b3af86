// Stand-in for Mono.Android's Android.Webkit. Each WebView is one page of a shared headless
// Chromium (StandIn.Browser); the clients get their callbacks on the UI thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public enum CacheModes { Default = -1, LoadDefault = -1 }

    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

    public class WebSettings : Java.Lang.Object
    {
        public CacheModes CacheMode { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool NeedInitialFocus { get; private set; } = true;
        public bool GeolocationEnabled { get; private set; }
        public bool AppCacheEnabled { get; private set; }
        public string GeolocationDatabasePath { get; private set; }
        public void SetNeedInitialFocus(bool flag) => NeedInitialFocus = flag;
        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;
        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;
        public void SetGeolocationDatabasePath(string path) => GeolocationDatabasePath = path;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedSslError(WebView view, Android.Net.Http.SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        readonly string message;
        public ConsoleMessage(string message) { this.message = message; }
        public string Message() => message;
    }

    public class JsResult : Java.Lang.Object
    {
        readonly Action done;
        internal JsResult(Action done) { this.done = done; }
        public void Cancel() => done();
    }

    public static class GeolocationPermissions
    {
        public interface ICallback { void Invoke(string origin, bool allow, bool retain); }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
    }

    public class WebView : Android.Widget.FrameLayout
    {
        internal readonly BrowserPage page;

        public WebView(Context context) : base(context) { page = new BrowserPage(this); Focusable = true; FocusableInTouchMode = true; }
        public WebView(Context context, IAttributeSet attrs) : this(context) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected WebView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(null) { }

        public WebSettings Settings { get; } = new WebSettings();
        internal WebViewClient Client { get; private set; } = new WebViewClient();
        internal WebChromeClient ChromeClient { get; private set; } = new WebChromeClient();

        public string Url => page.Url;
        public string OriginalUrl => page.OriginalUrl;

        public void SetWebViewClient(WebViewClient client) => Client = client ?? new WebViewClient();
        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client ?? new WebChromeClient();
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => page.AddInterface(obj, name);
        /// <summary>
        /// The MIME type, encoding and history URL are ignored here, and the page gets only the
        /// base URL and the data. Android's WebView uses all of them.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => page.LoadData(baseUrl ?? "about:blank", data);
        public void LoadUrl(string url) => page.LoadUrl(url);
        /// <summary>
        /// The extra HTTP headers are dropped in this stub. Android sends them with the request.
        /// </summary>
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) => page.LoadUrl(url);
        public void Reload() => page.Reload();
        public bool CanGoBack() => page.CanGoBack;
        public void GoBack() => page.GoBack();
        public void ClearHistory() => page.ClearHistory();
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => page.Evaluate(script, resultCallback);

        protected internal override void OnSizeChanged(int w, int h, int oldw, int oldh) => page.Resize(w, h);

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            outAttrs.InputType = Android.Text.InputTypes.ClassText;
            return new BaseInputConnection(this, false);
        }

        /// <summary>Keys on a focused web view go to its page.</summary>
        public override bool DispatchKeyEvent(KeyEvent e) => page.Key(e);
    }
}
