// Stand-in machinery behind Android.Webkit.WebView: the page a web view shows.
using System.Collections.Generic;
using Android.Views;
using Android.Webkit;

namespace StandIn
{
    public class BrowserPage
    {
        readonly WebView view;
        readonly List<string> history = new List<string>();

        public BrowserPage(WebView view) { this.view = view; }

        public string Url { get; private set; }
        public string OriginalUrl { get; private set; }
        public string Data { get; private set; }
        public bool CanGoBack => history.Count > 1;

        void Navigate(string url, string data)
        {
            Url = OriginalUrl = url;
            Data = data;
            history.Add(url);
            UiThread.Post(() =>
            {
                view.Client.OnPageStarted(view, url, null);
                view.Client.OnPageFinished(view, url);
            });
        }

        public void LoadData(string baseUrl, string data) => Navigate(baseUrl, data);
        public void LoadUrl(string url) => Navigate(url, null);
        public void Reload() => Navigate(Url, Data);
        public void GoBack()
        {
            history.RemoveAt(history.Count - 1);
            Url = OriginalUrl = history[history.Count - 1];
        }
        public void ClearHistory()
        {
            history.Clear();
            if (Url != null) history.Add(Url);
        }
        public void AddInterface(Java.Lang.Object obj, string name) { }
        public void Evaluate(string script, IValueCallback callback) { }
        public bool Key(KeyEvent e) => false;
        public void Type(string text) { }
    }
}
