// Stand-in machinery behind Android.Webkit.WebView: each web view is one page (tab) of a shared
// headless Chromium (Debian's chromium, or $CHROMIUM), driven through PuppeteerSharp. Requests
// under file:///android_asset/ are answered from the app's Assets/, a LoadDataWithBaseURL
// navigation with its data, and JavaScript interface calls (synchronous XHR posts) by invoking
// the interface's method; the phone has no network, so other hosts are refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Webkit;
using PuppeteerSharp;

namespace StandIn
{
    public class BrowserPage
    {
        const string AssetRoot = "file:///android_asset/";
        const string BridgeRoot = AssetRoot + "__bridge__/";
        static readonly object launchLock = new object();
        static Task<IBrowser> browser;

        readonly WebView view;
        readonly Task<IPage> page;
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        readonly List<(string Url, string Data)> history = new List<(string, string)>();
        readonly object chainLock = new object();
        Task chain;
        volatile string navigationData;
        volatile string requestedUrl;
        bool historyMove;

        public BrowserPage(WebView view)
        {
            this.view = view;
            page = CreatePage();
            chain = page;
        }

        public string Url { get; private set; }
        public string OriginalUrl => Url;
        public bool CanGoBack => history.Count > 1;

        static Task<IBrowser> Browser()
        {
            lock (launchLock)
            {
                return browser ??= Puppeteer.LaunchAsync(new LaunchOptions
                {
                    ExecutablePath = Environment.GetEnvironmentVariable("CHROMIUM") is string c && c.Length > 0 ? c : "/usr/bin/chromium",
                    Headless = true,
                    Args = new[] { "--no-sandbox", "--disable-gpu", "--allow-file-access-from-files", "--disable-background-networking",
                                   "--disable-component-update", "--disable-sync", "--no-first-run",
                                   // Every web view is on screen for its page: no tab is throttled as a background one.
                                   "--disable-background-timer-throttling", "--disable-renderer-backgrounding", "--disable-backgrounding-occluded-windows" },
                });
            }
        }

        /// <summary>Closes the browser when the phone ends.</summary>
        public static void Shutdown()
        {
            var b = browser;
            if (b != null && b.IsCompletedSuccessfully) b.Result.CloseAsync().Wait(5000);
        }

        async Task<IPage> CreatePage()
        {
            var p = await (await Browser()).NewPageAsync();
            await p.SetRequestInterceptionAsync(true);
            p.Request += (s, e) => _ = Answer(p, e.Request);
            p.Load += (s, e) => UiThread.Post(() => view.Client.OnPageFinished(view, Url));
            p.FrameNavigated += (s, e) =>
            {
                if (e.Frame != p.MainFrame) return;
                // A page that failed to load keeps the address it was asked for, as Android's WebView does.
                Url = e.Frame.Url.StartsWith("chrome-error:") ? requestedUrl : e.Frame.Url;
                if (historyMove) { historyMove = false; if (history.Count > 0) history[^1] = (Url, history[^1].Data); }
                else if (history.Count == 0 || history[^1].Url != Url) history.Add((Url, null));
            };
            p.Console += (s, e) => UiThread.Post(() => view.ChromeClient.OnConsoleMessage(new Android.Webkit.ConsoleMessage(e.Message.Text)));
            p.Dialog += (s, e) => UiThread.Post(() =>
            {
                var answered = 0;
                void Answer() { if (Interlocked.Exchange(ref answered, 1) == 0) _ = e.Dialog.Accept(); }
                if (!view.ChromeClient.OnJsAlert(view, Url, e.Dialog.Message, new JsResult(Answer))) Answer();
            });
            return p;
        }

        /// <summary>Runs browser work in call order, after the page exists.</summary>
        void Queue(Func<IPage, Task> work)
        {
            lock (chainLock)
            {
                chain = chain.ContinueWith(async _ => { try { await work(await page); } catch (Exception) { } }).Unwrap();
            }
        }

        async Task Answer(IPage p, IRequest request)
        {
            try
            {
                var url = request.Url;
                if (request.IsNavigationRequest && request.Frame == p.MainFrame)
                {
                    requestedUrl = url;
                    UiThread.Post(() => view.Client.OnPageStarted(view, url, null));
                }
                if (request.IsNavigationRequest && navigationData is string data && request.Frame == p.MainFrame)
                {
                    navigationData = null;
                    await request.RespondAsync(Ok("text/html", Encoding.UTF8.GetBytes(data)));
                }
                else if (url.StartsWith(BridgeRoot))
                    await request.RespondAsync(Ok("application/json", Encoding.UTF8.GetBytes(CallInterface(url.Substring(BridgeRoot.Length), request.PostData?.ToString()))));
                else if (url.StartsWith(AssetRoot))
                {
                    var file = Path.Combine(Phone.AppDirectory, "Assets", Uri.UnescapeDataString(url.Substring(AssetRoot.Length).Split('?', '#')[0]));
                    if (File.Exists(file)) await request.RespondAsync(Ok(MimeType(file), await File.ReadAllBytesAsync(file)));
                    else await request.RespondAsync(new ResponseData { Status = HttpStatusCode.NotFound, Body = "" });
                }
                else if (url.StartsWith("file:") || url.StartsWith("data:") || url.StartsWith("about:")) await request.ContinueAsync();
                else await request.AbortAsync(RequestAbortErrorCode.InternetDisconnected);
            }
            catch (Exception) { }
        }

        static ResponseData Ok(string type, byte[] body)
            => new ResponseData { Status = HttpStatusCode.OK, ContentType = type, BodyData = body, Headers = new Dictionary<string, object> { ["Access-Control-Allow-Origin"] = "*" } };

        static string MimeType(string file) => Path.GetExtension(file) switch
        {
            ".html" or ".htm" => "text/html",
            ".js" => "application/javascript",
            ".css" => "text/css",
            ".json" => "application/json",
            ".svg" => "image/svg+xml",
            ".png" => "image/png",
            ".ttf" => "font/ttf",
            _ => "text/plain",
        };

        /// <summary>A JavaScript interface call: "NAME/METHOD" with its arguments as a JSON array of strings;
        /// the method runs on the UI thread and its result's text goes back ({"v": null} for none).</summary>
        string CallInterface(string path, string body)
        {
            var parts = path.Split('/');
            if (!interfaces.TryGetValue(parts[0], out var target)) return "{\"v\":null}";
            var method = ExportedMethods(target).First(m => m.Name == parts[1]).Method;
            var args = JsonSerializer.Deserialize<string[]>(string.IsNullOrEmpty(body) ? "[]" : body);
            var values = method.GetParameters().Select((p, i) => (object)new Java.Lang.String(i < args.Length ? args[i] : null)).ToArray();
            object result = null;
            UiThread.Invoke(() => { result = method.Invoke(target, values); });
            return JsonSerializer.Serialize(new { v = result?.ToString() });
        }

        static IEnumerable<(string Name, MethodInfo Method)> ExportedMethods(Java.Lang.Object target)
            => target.GetType().GetMethods()
                .Where(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>() != null || m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null)
                .Select(m => (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name, m));

        /// <summary>Every new document gets the object as a global whose functions call its methods synchronously.</summary>
        public void AddInterface(Java.Lang.Object obj, string name)
        {
            interfaces[name] = obj;
            var functions = ExportedMethods(obj).Select(m =>
                $"{m.Name}: function () {{ return call('{m.Name}', arguments, {(m.Method.ReturnType == typeof(void) ? "false" : "true")}); }}");
            var script = $@"(function () {{
  function call(method, args, returns) {{
    var x = new XMLHttpRequest();
    x.open('POST', '{BridgeRoot}{name}/' + method, false);
    x.send(JSON.stringify(Array.prototype.map.call(args, String)));
    var v = JSON.parse(x.responseText).v;
    return returns ? v : undefined;
  }}
  window['{name}'] = {{ {string.Join(", ", functions)} }};
}})();";
            Queue(p => p.EvaluateExpressionOnNewDocumentAsync(script));
        }

        /// <summary>The page's viewport is the view's size (the screen's while the view has none).</summary>
        public void Resize(int width, int height)
        {
            if (width <= 0 || height <= 0) (width, height) = (Screen.Width, Screen.Height);
            Queue(p => p.SetViewportAsync(new ViewPortOptions { Width = width, Height = height }));
        }

        void Navigate(string url, string data, bool moveInHistory = false)
        {
            if (!moveInHistory) history.Add((url, data));
            Resize(view.Width, view.Height);
            Queue(async p =>
            {
                historyMove = true;
                navigationData = data;
                try { await p.GoToAsync(url, new NavigationOptions { WaitUntil = new[] { WaitUntilNavigation.Load } }); }
                finally { navigationData = null; }
            });
        }

        public void LoadData(string baseUrl, string data) => Navigate(baseUrl, data);
        public void LoadUrl(string url) => Navigate(url, null);
        public void Reload()
        {
            if (history.Count > 0) Navigate(history[^1].Url, history[^1].Data, true);
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            history.RemoveAt(history.Count - 1);
            Url = history[^1].Url;
            Navigate(history[^1].Url, history[^1].Data, true);
        }

        public void ClearHistory()
        {
            if (history.Count > 1) history.RemoveRange(0, history.Count - 1);
        }

        /// <summary>Evaluates in the page and hands the callback, on the UI thread, the result as JSON text ("null" for undefined or an error).</summary>
        public void Evaluate(string script, IValueCallback callback)
        {
            Queue(async p =>
            {
                string json;
                try
                {
                    json = await p.EvaluateFunctionAsync<string>(
                        "s => { const v = (0, eval)(s); const j = v === undefined ? undefined : JSON.stringify(v); return j === undefined ? 'null' : j; }", script);
                }
                catch (Exception) { json = "null"; }
                if (callback != null) UiThread.Post(() => callback.OnReceiveValue(new Java.Lang.String(json)));
            });
        }

        static readonly Dictionary<Keycode, string> keys = new Dictionary<Keycode, string>
        {
            [Keycode.DpadUp] = "ArrowUp", [Keycode.DpadDown] = "ArrowDown", [Keycode.DpadLeft] = "ArrowLeft", [Keycode.DpadRight] = "ArrowRight",
            [Keycode.Del] = "Backspace", [Keycode.Enter] = "Enter", [Keycode.Tab] = "Tab", [Keycode.Space] = " ",
        };

        /// <summary>A key on the focused web view is pressed in its page.</summary>
        public bool Key(KeyEvent e)
        {
            if (e.Action != KeyEventActions.Down || !keys.TryGetValue(e.KeyCode, out var key)) return false;
            Queue(p => p.Keyboard.PressAsync(key));
            return true;
        }

        /// <summary>Typing into a focused web view types into its page, a key at a time.</summary>
        public void Type(string text)
        {
            foreach (var line in text.Split('\n').Select((t, i) => (t, i)))
            {
                if (line.i > 0) Queue(p => p.Keyboard.PressAsync("Enter"));
                if (line.t.Length > 0) Queue(p => p.Keyboard.TypeAsync(line.t));
            }
        }

        public void Click(string selector) => Run(p => p.ClickAsync(selector));

        /// <summary>A swipe: the wheel turned over the page's middle, a little at a time.</summary>
        public void Scroll(int pixels) => Run(async p =>
        {
            await p.Mouse.MoveAsync(Screen.Width / 2, Math.Max(view.Height, 2) / 2);
            for (int done = 0; done != pixels; )
            {
                int step = Math.Clamp(pixels - done, -50, 50);
                await p.Mouse.WheelAsync(0, step);
                done += step;
                await Task.Delay(30);
            }
        });

        public void Shot(string file) => Run(p => p.ScreenshotAsync(file));

        /// <summary>Browser work a phone command waits for, on the page brought to the front (a hidden tab
        /// does not paint); its failure is the command's.</summary>
        void Run(Func<IPage, Task> work)
        {
            var done = new TaskCompletionSource<Exception>();
            Queue(async p =>
            {
                try
                {
                    await p.BringToFrontAsync();
                    await work(p);
                    done.SetResult(null);
                }
                catch (Exception e) { done.SetResult(e); }
            });
            if (!done.Task.Wait(30000)) throw new CommandException("the page did not answer");
            if (done.Task.Result != null) throw new CommandException(done.Task.Result.Message);
        }
    }
}
