/*
 * Relays the start and finish of each page load to .NET events that carry only the URL, and
 * refuses pages with certificate errors. Subscribers attach to OnPageStartedEvent and
 * OnPageFinishedEvent; when none are attached, these callbacks do nothing.
 */
using Android.Graphics;
using Android.Net.Http;
using Android.Webkit;
using System;

namespace WebShell.Common
{
    public class MyWebViewClient : WebViewClient
    {
        public class LoadingEventArgs : EventArgs
        {
            public string Url { get; set; }
        }

        public delegate void OnPageStartedEventHandler(object source, LoadingEventArgs e);
        public event OnPageStartedEventHandler OnPageStartedEvent;

        public delegate void OnPageFinishedEventHandler(object source, LoadingEventArgs e);
        public event OnPageFinishedEventHandler OnPageFinishedEvent;


        public override void OnPageFinished(WebView view, string url)
        {
            if (OnPageFinishedEvent != null)
            {
                OnPageFinishedEvent(this, new LoadingEventArgs() { Url = url });
            }
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            if (OnPageStartedEvent != null)
            {
                OnPageStartedEvent(this, new LoadingEventArgs() { Url = url });
            }
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            // Cancelling the handler stops the load on every SSL error, without offering a way to
            // proceed.
            handler.Cancel();
        }
    }
}
