/*
 * Hosts a browser-based code editor inside a WebView and connects it to Android input, files,
 * menus and ads. The editor page is the index.html asset, patched by string replacement with
 * settings and the code to edit, then loaded with LoadDataWithBaseURL. After loading, the C# side
 * drives the page through EvaluateJavascript snippets and reads results back through ValueCallback
 * objects, whose values arrive JSON-encoded. Typed characters either go straight to the WebView or
 * are caught by a hidden EditorInputEditText and replayed as insertText calls, depending on
 * AllowEditorToControlInput. Saving is asynchronous: SaveFile raises the saving flag and clears it
 * from its callback, so ReinitEditor and Run poll that flag before going on. A full-width
 * navigation drawer holds a small file browser whose folder is kept as path segments in
 * currentPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Gms.Ads;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using webshell;
using Mikepenz.MaterialDrawer;
using Mikepenz.MaterialDrawer.Holders;
using Mikepenz.MaterialDrawer.Models;
using Mikepenz.MaterialDrawer.Models.Interfaces;
using Mikepenz.MaterialDrawer.Utils;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using WebShell.Common;
using Path = System.IO.Path;

namespace WebShell.Activities
{
    /// <summary>
    /// Activity hosting the editor. SingleTask launch mode keeps one instance in its task. Because
    /// orientation and screen-size changes are declared as handled, rotation calls
    /// OnConfigurationChanged instead of recreating the activity. Preserve(AllMembers) stops the
    /// linker from stripping members that are reached only by reflection or from Java. The class
    /// also serves as the drawer's item-click listener and open/close listener.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    [Activity(Label = "WebShell", LaunchMode = Android.Content.PM.LaunchMode.SingleTask, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class CodeActivity : SharpCompatActivity, Mikepenz.MaterialDrawer.Drawer.IOnDrawerItemClickListener, Mikepenz.MaterialDrawer.Drawer.IOnDrawerListener
    {
        // Constants
        internal const string insertStrStart = "(function() { insertText('";
        /// <summary>
        /// Together with insertStrStart, wraps one character in an immediately invoked call to the
        /// page's insertText function. The character must already be escaped for a single-quoted
        /// JavaScript literal.
        /// </summary>
        internal const string insertStrEnd = "'); })();";
        /// <summary>
        /// Buffered variant used by TxtEditorInput_TextChanged. The character is put in a local ch
        /// and inserted. The editor's suggestion action then runs unless ch is a space, and the
        /// view scrolls so the selection stays visible. For x the script begins (function() { var
        /// ch = 'x'; insertText(ch); ...
        /// </summary>
        internal const string insertStrStartBufferedInput = "(function() { var ch = '";
        internal const string insertStrEndBufferedInput = "'; insertText(ch); if (ch != ' ') editor.getAction('editor.action.triggerSuggest').run(); editor.revealRange(editor.getSelection()); })();";

        // Views
        public MyWebView webview;
        /// <summary>
        /// Off-screen, transparent field that receives soft-keyboard input when the WebView does
        /// not take input itself. Its text changes are translated into editor calls.
        /// </summary>
        internal EditorInputEditText txtEditorInput;
        /// <summary>
        /// Row of symbol buttons built by GenerateQuickBar. Its height is added to the WebView's
        /// bottom margin while the keyboard is shown.
        /// </summary>
        internal LinearLayout linQuickBar;
        /// <summary>
        /// Only its TextSize is used in this class, as the base size that quick-bar buttons scale
        /// from.
        /// </summary>
        internal Button btnCreateShortcut;
        /// <summary>
        /// Static reference to the latest instance, set in OnCreate and used by OnResume when it
        /// refocuses the input field.
        /// </summary>
        public static CodeActivity codeActivity;
        /// <summary>
        /// Client set on the WebView by FindAndInitWebView. Init attaches its page-started and
        /// page-finished handlers to it.
        /// </summary>
        WebShell.Common.MyWebViewClient wc;

        // Attributes
        Dictionary<string, DateTime> dicInAppKeyboardKeypressTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// Time an interstitial was last shown or attempted. Starting at MinValue lets the first
        /// OnResume with ads on pass the 180 s gate.
        /// </summary>
        DateTime lastCompileTimeShowInterstitial = DateTime.MinValue;
        /// <summary>
        /// Editor font size in points, read from preferences by Init, InitEditor and OnResume.
        /// </summary>
        internal int fontSizePt;
        /// <summary>
        /// One-shot suppression flag: while it is set, the next FocusOnEditorInputField call clears
        /// it and returns without focusing the field.
        /// </summary>
        internal bool ignoreClick = false;
        /// <summary>
        /// Quick-bar background, grey 200 for the light theme or grey 64 for the dark one, chosen
        /// in OnCreate.
        /// </summary>
        Color bgColor;
        /// <summary>
        /// Banner found in OnCreate only when ads are shown and billing is initialised. In every
        /// other case it can still be null.
        /// </summary>
        internal Android.Gms.Ads.AdView adView;
        /// <summary>
        /// Replaced by a fresh ad on each LoadInterstitial call from OnPause. ShowInterstitial
        /// shows it once it has loaded.
        /// </summary>
        InterstitialAd interstitialAd;
        Android.Support.V7.Widget.Toolbar toolbar;
        /// <summary>
        /// Absolute path of the file being edited. Null or empty means no file is open; SaveFile
        /// then writes nothing and Ctrl+S goes to Save As.
        /// </summary>
        string currentFilePath;
        /// <summary>
        /// True while the page's selection toolbar is shown. FocusOnEditorInputField does nothing
        /// while it is set, and InitEditor resets it to false.
        /// </summary>
        bool selectWidgetVisible = false;
        /// <summary>
        /// Time of the last scroll event OnVScroll let through. A jump to 0 counts as real only if
        /// it came from 200 px or less within 200 ms of this time.
        /// </summary>
        DateTime lastHandledScrollTime;
        /// <summary>
        /// Becomes true 5 s after OnCreate's UI work. Until then OnVScroll leaves the action bar
        /// alone, and keyboard-shown events only move the caret.
        /// </summary>
        bool init = false;
        int fileManagerMode = 0; // 1 = open, 2 = save as
        /// <summary>
        /// Set at the start of every SaveFile call, even when nothing is written. OnPause skips its
        /// automatic save within 10 s of it.
        /// </summary>
        DateTime lastSaveTime = DateTime.MinValue;
        /// <summary>
        /// Raised by SaveFile and cleared when its asynchronous callback finishes or gives up.
        /// ReinitEditor and Run wait on it.
        /// </summary>
        bool saving = false;
        /// <summary>
        /// Navigation drawer holding the project browser, rebuilt by CreateNavDrawer.
        /// </summary>
        private Drawer drawer = null;
        /// <summary>
        /// Passed to the drawer builder. This field is separate from OnCreate's parameter of the
        /// same name.
        /// </summary>
        Bundle savedInstanceState = null;
        /// <summary>
        /// External storage root path. BtnBack_Click stops climbing at it.
        /// </summary>
        string root = null;
        /// <summary>
        /// Folder shown in the drawer, held as the pieces of its absolute path split on '/'. The
        /// pieces are joined back with '/' whenever a path is needed.
        /// </summary>
        List<string> currentPath = new List<string>();
        /// <summary>
        /// Listing currently shown in lstView, folders first and then files. List positions index
        /// into it directly.
        /// </summary>
        List<WebShell.Common.Entry> entries = new List<WebShell.Common.Entry>();
        private WebShell.Common.MyAdapter adapter;
        ListView lstView;
        /// <summary>
        /// Name of the last file picked or created in the drawer, relative to currentPath.
        /// </summary>
        string selectedFile;
        int lastWebViewScrollY;
        int lastWebViewHeight;
        /// <summary>
        /// Object exposed to the page as Native. The clipboard shortcuts in DispatchKeyEvent also
        /// call it directly.
        /// </summary>
        NativeInvoker nativeInvoker;
        /// <summary>
        /// Guard so that only one TxtEditorInput_FocusChange call at a time sits in the loop
        /// waiting for NativeInvoker.IsEditing.
        /// </summary>
        bool waitingForEditing = false;


        /// <summary>
        /// Sample HTML page passed to Init as its starting code. It is used only when neither the
        /// saved path nor the example file on storage exists and no LastSource text is stored.
        /// </summary>
        string helloworld = @"<html>
<header>
    <title>This is title</title>
    <script>
        function setText(val)
        {
            var elem = document.getElementById('hello');
            elem.innerHTML = val;
            elem.style.color = 'red';
            console.log(val);
        }
    </script>
</header>
<body>
	<div id=""hello"">Hello world</div>
	<button onclick=""setText('Button clicked')""> Click me </button >
</body>
</html>";

        #region Multi Thread - Create code
        /// <summary>
        /// Rebuilds the editor page around the given code and reloads the WebView, with all work
        /// posted to the UI thread. Each setting replaces an exact marker string from the
        /// index.html asset, so a marker that does not match leaves the asset's default in place.
        /// The code is HTML-encoded into the hidden textarea that the page reads when it starts;
        /// null becomes empty text.
        /// </summary>
        public void InitEditor(string code, bool goToLastCursorPos = false)
        {
            // Cleared before the reload so FocusOnEditorInputField is not blocked by the
            // selection-toolbar state of the old page.
            selectWidgetVisible = false;
            RunOnUiThread(() =>
            {
                try
                {
                    // The title follows the file name only when the file still exists; otherwise
                    // the previous title stays.
                    if (!string.IsNullOrWhiteSpace(currentFilePath) && File.Exists(currentFilePath))
                    {
                        Title = new FileInfo(currentFilePath).Name;
                    }

                    // Theme defaults to vs-dark and font size to 12 when preferences hold no
                    // value.
                    var prefs = Application.Context.GetSharedPreferences("WebShell", FileCreationMode.Private);
                    string editorTheme = prefs.GetString("EditorTheme", "vs-dark");
                    fontSizePt = prefs.GetInt("EditorFontSizePt", 12);

                    string htmlFileText = string.Empty;
                    using (StreamReader rdr = new StreamReader(this.Assets.Open("index.html")))
                    {
                        htmlFileText = rdr.ReadToEnd();
                        // Example: with IndentedLineWrapping on, the marker becomes
                        // wrappingIndent: 'indent',. The trailing marker comment is dropped in
                        // both cases.
                        htmlFileText = htmlFileText.Replace("wrappingIndent: 'none', /* editor word wrap indent */", "wrappingIndent: 'none',".Replace("none", WebShellSettings.IndentedLineWrapping ? "indent" : "none"));
                        htmlFileText = htmlFileText.Replace("wordWrap: 'off', /* editor word wrap */", "wordWrap: 'off',".Replace("off", WebShellSettings.EnableLineWrapping ? "on" : "off"));
                        // With fontSizePt 14 the marker becomes fontSize: 14,.
                        htmlFileText = htmlFileText.Replace("fontSize: 10, /* editor font size */", "fontSize: " + fontSizePt + ",");
                        htmlFileText = htmlFileText.Replace("theme: 'vs-dark', /* editor theme */", "theme: '" + editorTheme + "',");
                        if (!string.IsNullOrWhiteSpace(currentFilePath) && File.Exists(currentFilePath))
                        {

                            // Language comes from the extension: .html, .htm and .xhtml give html,
                            // .ts typescript, .css css, .json json. Anything else keeps the
                            // asset's javascript default. The checks are case-sensitive, so a.HTML
                            // stays javascript.
                            if (currentFilePath.EndsWith(".html") || currentFilePath.EndsWith(".htm") || currentFilePath.EndsWith(".xhtml"))
                            {
                                htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'html',");
                            }
                            else if (currentFilePath.EndsWith(".ts"))
                            {
                                htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'typescript',");
                            }
                            else if (currentFilePath.EndsWith(".css"))
                            {
                                htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'css',");
                            }
                            else if (currentFilePath.EndsWith(".json"))
                            {
                                htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'json',");
                            }
                        }
                        // HtmlEncode turns characters such as < and & into entities, so the code
                        // cannot close the textarea early. The browser decodes them again when the
                        // page reads the textarea's value.
                        htmlFileText = htmlFileText.Replace("<textarea id='textarea' style='display:none' readonly='readonly'></textarea>", string.Format("<textarea id='textarea' style='display:none' readonly='readonly'>{0}</textarea>", System.Net.WebUtility.HtmlEncode(code ?? string.Empty)));
                        // bool.ToString gives True or False, so ToLower produces a valid
                        // JavaScript literal.
                        htmlFileText = htmlFileText.Replace("var allowEditorInputControl = false;", "var allowEditorInputControl = " + WebShellSettings.AllowEditorToControlInput.ToString().ToLower() + ";");
                        // A fixed 5000px editor height is used while the page loads. Init's
                        // page-finished handler sets it back to 100% and calls editor.layout().
                        htmlFileText = htmlFileText.Replace("<div id='editor' style='height: 100%'></div>", "<div id='editor' style='height: 5000px'></div>");
                    }

                    webview.LoadDataWithBaseURL("file:///android_asset/", htmlFileText, "text/html", "UTF-8", null);
                }
                catch (Exception exc)
                {
                    // Any failure, such as a missing asset, is shown to the user instead of
                    // escaping the UI-thread callback.
                    CreateNewMessageBox(exc.Message);
                }
            });
        }

        /// <summary>
        /// Pushes font size, completion and wrapping options into the page with one
        /// editor.setOptions call, then resizes the editor. For fontSizePt 14 with completion off,
        /// the script starts with fontSize: "14pt", enableBasicAutocompletion: false,
        /// enableLiveAutocompletion: false. Errors are ignored.
        /// </summary>
        void SetEditorOptions(int fontSizePt, bool enableCodeCompletion)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    // Finds and configures the WebView first if webview is still null.
                    if (webview == null)
                    {
                        FindAndInitWebView();
                    }

                    string func = "(function() { editor.setOptions({ fontSize: \"10pt\", ";
                    // The 10 is replaced before maxLines: 10000 is appended, so only the font-size
                    // placeholder changes.
                    func = func.Replace("10", fontSizePt.ToString());
                    // Lowercasing turns True or False into a JavaScript boolean.
                    func += "enableBasicAutocompletion: true, enableLiveAutocompletion: true,".Replace("true", enableCodeCompletion.ToString().ToLower());
                    func += "autoScrollEditorIntoView: false, maxLines: 10000, showPrintMargin: false,";
                    func += string.Format("wrap: {0},", WebShellSettings.EnableLineWrapping.ToString().ToLower());
                    func += string.Format("indentedSoftWrap: {0}", WebShellSettings.IndentedLineWrapping.ToString().ToLower());
                    func += "});";
                    func += "editor.resize(true); })();";
                    webview.EvaluateJavascript(func, null);
                }
                catch (Exception exc)
                {

                }
            });
        }
        /// <summary>
        /// Applies an ace/theme/ theme through editor.setTheme; for theme twilight the script calls
        /// editor.setTheme("ace/theme/twilight"). With goToLastCursorPos, the selection is cleared
        /// in the same script. GoToCurrentLine then moves to the position NativeInvoker last
        /// recorded.
        /// </summary>
        void SetEditorTheme(string theme, bool goToLastCursorPos = false)
        {
            RunOnUiThread(async () =>
            {
                try
                {
                    string func = "(function() { editor.setTheme(\"ace/theme/monokai\"); })();";
                    if (goToLastCursorPos)
                    {
                        // Appends editor.clearSelection() right after the setTheme call by
                        // replacing its closing quote, parenthesis and semicolon.
                        func = func.Replace("\");", "\"); editor.clearSelection();  ");
                    }
                    webview.EvaluateJavascript(func.Replace("monokai", theme), null);
                    if (goToLastCursorPos)
                    {
                        await GoToCurrentLine();
                    }
                }
                catch { }

            });

        }
        /// <summary>
        /// Saves the current file and reloads it into a fresh editor page. The keyboard is hidden
        /// and input focus cleared first, each in its own try, so a missing focused view does not
        /// stop the rest. It then waits for the save to finish, so the reload reads what was just
        /// written. With no existing file, SaveFile returns at once and nothing is reloaded.
        /// </summary>
        public async void ReinitEditor()
        {
            try
            {
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
            catch { }
            try
            {
                txtEditorInput.ClearFocus();
            }
            catch { }
            SaveFile(true, true);
            // Polls every 200 ms. SaveFile clears the flag from its callback, or immediately when
            // there is no file.
            while (saving)
            {
                await Task.Delay(200);
            }
            if (File.Exists(currentFilePath))
            {
                InitEditor(File.ReadAllText(currentFilePath));
            }
        }
        /// <summary>
        /// Moves the editor back to NativeInvoker's recorded row and column. It runs on a pool
        /// thread so the fixed waits do not block the UI, and each script is posted back to the UI
        /// thread. It first selects to the recorded position, waits 250 ms, then clears the
        /// selection and jumps to the row. With the 400 ms lead-in and 100 ms tail, this takes
        /// about 750 ms.
        /// </summary>
        async Task GoToCurrentLine()
        {
            await Task.Factory.StartNew(() =>
            {
                Task.Delay(400).Wait();
                // curRow and curCol are inserted as text, so for row 12 and column 5 the script
                // calls editor.selection.selectTo('12', '5').
                string func = "(function() { editor.selection.selectTo('ROW', 'COL'); })();".Replace("ROW", NativeInvoker.curRow).Replace("COL", NativeInvoker.curCol);

                RunOnUiThread(() =>
                {
                    webview.EvaluateJavascript(func, null);
                });

                Task.Delay(250).Wait();

                func = "(function() {  editor.clearSelection(); editor.gotoLine(ROW); })();".Replace("ROW", NativeInvoker.curRow);

                RunOnUiThread(() =>
                {
                    webview.EvaluateJavascript(func, null);
                });

                Task.Delay(100).Wait();
            });
        }
        /// <summary>
        /// Saves the file, then opens DebugActivity on it. The order matters. The file is written
        /// first so the debug screen loads current content, and the loop waits for the asynchronous
        /// save. Only then is the editor asked for its value. The path reaches DebugActivity
        /// through its static instance.
        /// </summary>
        async void Run()
        {
            await Task.Delay(25);
            InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            inputManager.HideSoftInputFromWindow(txtEditorInput.WindowToken, HideSoftInputFlags.None);
            SaveFile(true, true, false, string.Empty);
            // The do-while waits at least 100 ms even when the save has already finished.
            do
            {
                await Task.Delay(100);
            }
            while (saving);
            await Task.Delay(50);
            inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Hides the keyboard from whichever view owns input: the WebView when it takes input
            // itself, otherwise the hidden input field.
            inputManager.HideSoftInputFromWindow(WebShellSettings.AllowEditorToControlInput ? webview.WindowToken : txtEditorInput.WindowToken, HideSoftInputFlags.None);

            var valCal = new WebShell.Common.ValueCallback();
            valCal.OnValueReceived += async (sdr, e) =>
            {
                try
                {
                    // EvaluateJavascript hands results back JSON-encoded, so a string arrives in
                    // quotes with its characters escaped. These steps undo that. If unescaping
                    // fails, the text with only its quotes stripped is kept.
                    if (e.StartsWith("\""))
                    {
                        e = e.Substring(1);
                    }
                    if (e.EndsWith("\""))
                    {
                        e = e.Substring(0, e.Length - 1);
                    }
                    try
                    {
                        e = Regex.Unescape(e);
                    }
                    catch { }

                    // Cleared before the activity starts, so the loop below waits until the static
                    // field is set again instead of using an earlier instance.
                    DebugActivity.debugActivity = null;
                    StartActivity(new Intent(this, typeof(DebugActivity)));
                    // Polls every 400 ms, with no upper limit, until the field is non-null.
                    while (DebugActivity.debugActivity == null)
                    {
                        await Task.Delay(400);
                    }
                    DebugActivity.debugActivity.path = currentFilePath;
                    DebugActivity.debugActivity.LoadFile();
                }
                catch (Exception exc)
                {
                    CreateNewMessageBox(exc.ToString());
                }
            };

            RunOnUiThread(() =>
            {
                // The script also makes the editor writable and clears its error annotations
                // before returning the text.
                webview.EvaluateJavascript("(function() { editor.setReadOnly(false); editor.session.clearAnnotations(); return editor.getValue(); })();", valCal);
            });
        }
        #endregion

        #region View Lifecycle

        /// <summary>
        /// Builds the screen and starts the editor. Views and input handlers are set up first, and
        /// FindAndInitWebView must run before anything touches webview. The UI-thread block loads
        /// ads, restores the last file through Init, hooks keyboard show/hide through
        /// OnGlobalLayout and builds the drawer. Only 5 s later does it set init, which gates
        /// scroll and keyboard handling. A separate post, 1 s later, sets the WebView's bottom
        /// margin once the ad and quick bar have been measured.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_code);
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            CrossCurrentActivity.Current.Activity = this;
            // Static references let OnResume and other screens reach this instance.
            codeActivity = this;
            txtEditorInput = FindViewById<EditorInputEditText>(Resource.Id.txtEditorInput);
            linQuickBar = FindViewById<LinearLayout>(Resource.Id.linQuickBar);
            btnCreateShortcut = FindViewById<Button>(Resource.Id.btnCreateShortcut);
            txtEditorInput.TextChanged += TxtEditorInput_TextChanged;
            txtEditorInput.FocusChange += TxtEditorInput_FocusChange;

            // The field is made visible only in the mode where it, not the WebView, receives typed
            // characters.
            if (!WebShellSettings.AllowEditorToControlInput)
            {
                txtEditorInput.Visibility = ViewStates.Visible;
            }

            // The field is 200 px high with a bottom margin of int.MaxValue. Its text is
            // transparent and it has no caret, so typed characters are collected without appearing
            // over the editor.
            var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 200);
            layoutParams.SetMargins(0, 0, 0, int.MaxValue);
            txtEditorInput.LayoutParameters = layoutParams;
            txtEditorInput.SetTextColor(Color.Transparent);
            txtEditorInput.SetCursorVisible(false);

            if (WebShellSettings.AppLightTheme)
            {
                bgColor = new Color(200, 200, 200);
            }
            else
            {
                bgColor = new Color(64, 64, 64);
            }

            FindAndInitWebView();

            // If subscribing to ScrollChange throws, a timer is used instead. It fires first after
            // 5 s, then every second, and reports the current position as both the old and new
            // scroll position.
            try
            {
                webview.ScrollChange += this.WebViewScrollView_ScrollChange;
            }
            catch
            {
                new System.Threading.Timer((object c) =>
                {
                    View.ScrollChangeEventArgs e = new View.ScrollChangeEventArgs(webview, webview.ScrollX, webview.ScrollY, webview.ScrollX, webview.ScrollY);
                    WebViewScrollView_ScrollChange(webview, e);
                }, null, 5000, 1000);
            }
            // Scroll positions reported from the page through NativeInvoker take the same path as
            // native scroll events.
            NativeInvoker.OnScroll += OnVScroll;

            RunOnUiThread(async () =>
            {
                ShowAnyMessages();

                // Ads are set up only when both flags hold; otherwise adView stays null.
                if (WebShellSettings.ShowAds && WebShellSettings.InAppBillingsInited)
                {
                    MobileAds.Initialize(ApplicationContext, Resources.GetString(Resource.String.admob_app_id));

                    adView = FindViewById<Android.Gms.Ads.AdView>(Resource.Id.adView);
                    var builder = new AdRequest.Builder();

                    if (WebShellSettings.isEmulator())
                    {
                        builder.AddTestDevice("TEST_DEVICE_ID");
                    }

                    AdRequest adRequest = builder.Build();
                    adView.LoadAd(adRequest);
                }

                // helloworld is only the fallback. Init prefers the last saved file or the stored
                // source.
                Init(helloworld);

                OnGlobalLayout();
                CreateNavDrawer();
                // init turns true only 5 s after start-up, so keyboard-shown and scroll events
                // during page load do only part of their work.
                await Task.Delay(5000);
                init = true;

            });

            // After 1 s the views have been laid out, so their heights are known. The bottom
            // margin is 4 px plus the banner and quick-bar heights: with a 150 px banner and a 120
            // px bar it is 274 px. Any failure, such as adView being null, is swallowed and the
            // margin is left as laid out.
            webview.PostDelayed(() =>
            {
                try
                {
                    int webviewMargins = 4;
                    if (WebShellSettings.ShowAds)
                    {
                        webviewMargins += adView.Height;
                    }

                    if (WebShellSettings.EnableQuickBar)
                    {
                        webviewMargins += linQuickBar.Height;
                    }

                    RelativeLayout.LayoutParams webViewLayoutParams = (RelativeLayout.LayoutParams)webview.LayoutParameters;
                    webViewLayoutParams.SetMargins(0, 0, 0, webviewMargins);
                    webview.LayoutParameters = webViewLayoutParams;
                }
                catch { }


            }, 1000);
        }

        /// <summary>
        /// Shows a one-time notice about settings and keyboard compatibility. The preference flag
        /// is committed before the dialog appears, so the notice never shows again even if the app
        /// closes while it is open. The dialog cannot be cancelled, and its OK button stays
        /// disabled for 8 s.
        /// </summary>
        void ShowAnyMessages()
        {
            var settings = GetSharedPreferences("WebShell", FileCreationMode.Private);
            if (settings.GetBoolean("DisplayedCustomizationOptionsMsg", false) == false)
            {
                using (var editor = settings.Edit())
                {
                    editor.PutBoolean("DisplayedCustomizationOptionsMsg", true);
                    editor.Commit();
                }
                var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetCancelable(false);

                var v = new Android.Widget.LinearLayout(this)
                {
                    Orientation = Android.Widget.Orientation.Vertical
                };


                var sv = new ScrollView(this);
                sv.FillViewport = true;
                sv.AddView(v);

                v.AddView(new TextView(this)
                {
                    Text = "There are multiple customization options in the settings (editor theme, font size and more)\n"
                });

                TextView tx1 = new TextView(this);
                tx1.SetTextIsSelectable(true);
                tx1.SetTextColor(new Color(102, 163, 255));
                tx1.Text = "IMPORTANT READ:\nKeyboard problems? Open settings and try input configuration options. Some keyboard implementations are not compatable with the editor WebView. Google keyboard appears to always work correctly. Text prediction/suggestion/completion may still cause some problems. The modified InputConnection settings should take care of that.";

                TextView tx2 = new TextView(this);
                tx2.SetTextIsSelectable(true);
                tx2.SetTextColor(new Color(79, 145, 245));
                tx2.Text = "ADDITIONAL:\nThis app uses a WebView to handle all your code. Recommend updating to the latest Android System WebView to make sure there aren't any bugs.";

                Button btnOk = new Button(this);
                btnOk.Enabled = false;
                btnOk.Text = "Read important text above";
                // Dismisses the dialog assigned further down. The handler runs only on a click, by
                // which time the dialog is set.
                btnOk.Click += (c, e) =>
                {
                    dialog.Dismiss();
                };

                RunOnUiThread(async () =>
                {
                    await Task.Delay(8000);
                    btnOk.Enabled = true;
                    btnOk.Text = "OK";
                });


                v.AddView(tx1);
                v.AddView(tx2);
                v.AddView(btnOk);
                btnOk.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                builder.SetView(sv);
                dialog = builder.Create();
                // Disposing the dialog on dismissal releases its managed wrapper. Errors there are
                // ignored.
                dialog.DismissEvent += (sdr, args) =>
                {
                    try
                    {
                        ((Android.Support.V7.App.AlertDialog)sdr).Dispose();
                    }
                    catch { }
                };
                dialog.Show();
            }
        }
        /// <summary>
        /// Sends a synthetic Shift key-down event, with down and event times of 0, to the given
        /// WebView. Any dispatch error is ignored.
        /// </summary>
        void EmulateShiftHeld(MyWebView view)
        {
            try
            {
                KeyEvent shiftPressEvent = new KeyEvent(0, 0, KeyEventActions.Down, Keycode.ShiftLeft, 0, MetaKeyStates.None);
                shiftPressEvent.Dispatch(view);
            }
            catch (Exception exc)
            {

            }
        }
        /// <summary>
        /// Forwards native scroll events to OnVScroll as old and new vertical positions.
        /// </summary>
        private void WebViewScrollView_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            OnVScroll(e.OldScrollY, e.ScrollY);
        }

        /// <summary>
        /// Handles a vertical scroll move from either the WebView or the page. It first guards
        /// against sudden jumps to the top. Then, when the setting is on and start-up is complete,
        /// it hides or shows the action bar by direction and position.
        /// </summary>
        private void OnVScroll(int oldY, int newY)
        {
            // A move up to exactly 0 is undone by scrolling back to oldY when it comes from above
            // 200 px, or more than 200 ms after the last handled event. Example: 500 to 0 is
            // always undone, while 150 to 0 within 100 ms of the last event passes through as a
            // real scroll.
            if (oldY > newY && newY == 0) // reset scroll
            {
                if (oldY > 200 || DateTime.UtcNow.Subtract(lastHandledScrollTime).TotalMilliseconds > 200)
                {
                    webview.ScrollTo(webview.ScrollX, oldY);
                    return;
                }
            }
            // Only events that were not undone update the timestamp.
            lastHandledScrollTime = DateTime.UtcNow;
            if (WebShellSettings.HideActionBarOnScrollDown && init)
            {

                // Positions strictly between 40 and 120 px form a dead band where the bar keeps
                // its state.
                if (newY > 40 && newY < 120)
                {
                    return;
                }

                // Scrolling up to below 40 px shows the bar, and scrolling down past 140 px hides
                // it. Positions from 120 to 140 change nothing.
                if (newY < oldY && newY < 40)
                {
                    if (WebShellSettings.HideActionBarOnScrollDown)
                    {
                        try
                        {
                            if (!this.SupportActionBar.IsShowing)
                            {
                                this.SupportActionBar.Show();
                            }
                        }
                        catch { }
                    }
                }
                else if (newY > oldY && newY > 140)
                {
                    if (WebShellSettings.HideActionBarOnScrollDown)
                    {
                        try
                        {
                            if (this.SupportActionBar.IsShowing)
                            {
                                this.SupportActionBar.Hide();
                            }
                        }
                        catch { }
                    }
                }
            }
        }
        /// <summary>
        /// Back only moves the drawer's file browser up one folder while the drawer is open. The
        /// base implementation is never called, so the key neither closes the activity nor closes
        /// the drawer here.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                if (drawer.IsDrawerOpen)
                {
                    BtnBack_Click(null, null);

                }
            }
            catch { }
        }

        /// <summary>
        /// Saves silently on leaving when SaveOnExit is set, a file is open and no save started in
        /// the last 10 s. With ads on, an interstitial is loaded here once more than 210 s have
        /// passed since the last show, ready for OnResume.
        /// </summary>
        protected override void OnPause()
        {
            if (WebShellSettings.SaveOnExit && !string.IsNullOrWhiteSpace(currentFilePath))
            {
                if (DateTime.UtcNow.Subtract(lastSaveTime).TotalSeconds > 10)
                {
                    SaveFile(true, false);
                }
            }

            try
            {
                if (WebShellSettings.ShowAds)
                {
                    if (DateTime.UtcNow.Subtract(lastCompileTimeShowInterstitial).TotalSeconds > 210)
                    {
                        LoadInterstitial();
                    }
                }
            }
            catch
            {

            }
            base.OnPause();
        }
        /// <summary>
        /// Restores input focus and the keyboard, refreshes the quick bar and font size from
        /// settings, and handles ads. When the editor takes input itself the WebView gets focus;
        /// otherwise the hidden field does. The keyboard is forced open after a short delay so the
        /// focus request has been processed first.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Points the plugin's current activity back here, so code that reads
            // CrossCurrentActivity finds this screen again after another one was in front.
            CrossCurrentActivity.Current.Activity = this;

            if (WebShellSettings.AllowEditorToControlInput)
            {
                webview.RequestFocus();
                webview.PostDelayed(() =>
                {
                    try
                    {
                        InputMethodManager manager = (InputMethodManager)(CrossCurrentActivity.Current.Activity.GetSystemService(Context.InputMethodService));
                        manager.ShowSoftInput(webview, ShowFlags.Forced);

                    }
                    catch { }
                }, 100);
            }
            else
            {
                codeActivity.FocusOnEditorInputField(null, null);

                txtEditorInput.PostDelayed(() =>
                {
                    try
                    {
                        InputMethodManager manager = (InputMethodManager)(CrossCurrentActivity.Current.Activity.GetSystemService(Context.InputMethodService));
                        manager.ShowSoftInput(codeActivity.txtEditorInput, ShowFlags.Forced);
                    }
                    catch { }
                }, 125);
            }
            if (WebShellSettings.EnableQuickBar && WebShellSettings.RegenerateQuickSymbolBar)
            {
                GenerateQuickBar();
            }
            var settings = Application.Context.GetSharedPreferences("WebShell", FileCreationMode.Private);
            fontSizePt = settings.GetInt("EditorFontSizePt", 10);

            if (WebShellSettings.ShowAds)
            {
                // The timestamp is set before showing, so a show that finds no loaded ad still
                // waits another 180 s. On the first resume the ad is normally still null, since it
                // is loaded only in OnPause, and nothing appears.
                if (DateTime.UtcNow.Subtract(lastCompileTimeShowInterstitial).TotalSeconds > 180)
                {
                    try
                    {
                        lastCompileTimeShowInterstitial = DateTime.UtcNow;
                        ShowInterstitial();
                    }
                    catch { }
                }
            }

            if (WebShellSettings.ShowAds && WebShellSettings.InAppBillingsInited)
            {
                // Banner refreshes are limited to one request per 30 s through a static timestamp
                // in WebShellSettings.
                if (DateTime.UtcNow.Subtract(WebShellSettings.LastCodeBannerUpdate).TotalSeconds > 30)
                {
                    WebShellSettings.LastCodeBannerUpdate = DateTime.UtcNow;

                    var builder = new AdRequest.Builder();
                    if (WebShellSettings.isEmulator())
                    {
                        builder.AddTestDevice("TEST_DEVICE_ID");
                    }

                    AdRequest adRequest = builder.Build();
                    adView.LoadAd(adRequest);
                }
            }
        }
        /// <summary>
        /// Creates a new interstitial on each call, replacing any previous one, and starts loading
        /// it. On an emulator a test device id is added to the request.
        /// </summary>
        void LoadInterstitial()
        {
            interstitialAd = new InterstitialAd(this);
            interstitialAd.AdUnitId = Resources.GetString(Resource.String.interstitial_ad_unit_id);

            var builder = new AdRequest.Builder();
            if (WebShellSettings.isEmulator())
            {
                builder.AddTestDevice("TEST_DEVICE_ID");
            }

            AdRequest adRequest = builder.Build();
            interstitialAd.LoadAd(adRequest);
        }

        /// <summary>
        /// Shows the interstitial once it has loaded, checking once a second for up to 8 s. If it
        /// never loads, nothing is shown.
        /// </summary>
        async void ShowInterstitial()
        {
            if (interstitialAd == null)
            {
                return;
            }

            for (int i = 0; i < 8; i++)
            {
                if (interstitialAd.IsLoaded)
                {
                    interstitialAd.Show();
                    return;
                }
                await Task.Delay(1000);
            }

            return;
        }

        /// <summary>
        /// Rebuilds the quick symbol bar. Symbols come from the QuickBarSymbolStr preference, one
        /// per line, or from the quick_bar_defaults.txt asset when that preference is blank. Blank
        /// lines are skipped, and each symbol becomes a button whose click inserts it at the
        /// cursor. Clearing RegenerateQuickSymbolBar at the end stops OnResume and OnGlobalLayout
        /// from rebuilding the bar until the flag is set again.
        /// </summary>
        void GenerateQuickBar()
        {
            linQuickBar.SetBackgroundColor(bgColor);
            // Alpha 242 of 255 leaves the bar slightly see-through.
            linQuickBar.Background.Alpha = 242;
            linQuickBar.RemoveAllViews();

            var prefs = GetSharedPreferences("WebShell", FileCreationMode.Private);
            var eolDelimitedSymbolString = prefs.GetString("QuickBarSymbolStr", string.Empty);

            if (string.IsNullOrWhiteSpace(eolDelimitedSymbolString))
            {
                using (var stream = this.Assets.Open("quick_bar_defaults.txt"))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        eolDelimitedSymbolString = reader.ReadToEnd();
                    }
                }
            }

            // CRLF is normalised first, so Windows line endings do not leave a trailing carriage
            // return on each symbol before trimming.
            string[] symbols = eolDelimitedSymbolString.Replace("\r\n", "\n").Split('\n');

            float fontScale = prefs.GetFloat("QuickBarSymbolFontSizeMultiplier", 1.25f);

            // Sizes are in pixels: with a 40 px base size and the default multiplier 1.25, buttons
            // get 50 px text.
            float newSizeInPixels = (btnCreateShortcut.TextSize * fontScale);
            for (int i = 0; i < symbols.Length; i++)
            {
                string value = symbols[i].Trim();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var btn = new Button(this, null, Resource.Attribute.toolbarButtonStyle);
                    var param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    param.TopMargin = 0;
                    param.BottomMargin = 0;
                    param.LeftMargin = 6;
                    param.RightMargin = 6;
                    btn.SetPadding(2, 0, 2, 5);
                    btn.LayoutParameters = param;
                    btn.SetMinWidth(6);
                    btn.SetAllCaps(false);

                    btn.SetTypeface(btn.Typeface, TypefaceStyle.Bold);
                    // Two spaces on each side widen narrow symbols; the click handler trims them
                    // off again.
                    btn.Text = "  " + value + "  ";
                    btn.SetTextSize(ComplexUnitType.Px, newSizeInPixels); // height
                    btn.Click += (sdr, args) =>
                    {
                        string strValue = ((Button)sdr).Text.Trim();
                        // Symbols go into a single-quoted JavaScript literal. Regex.Escape puts a
                        // backslash before regex metacharacters, and JavaScript drops it again for
                        // characters that have no special escape meaning, so ( becomes \( in the
                        // script and ( in the editor. The two-character entries \\ and \t are left
                        // as written, so the page receives a backslash and a tab.
                        if (strValue != "\\\\" && strValue != "\\t")
                        {
                            strValue = Regex.Escape(strValue);
                        }
                        InsertSymbolAtCursor(strValue);
                    };
                    linQuickBar.AddView(btn);

                }
            }

            WebShellSettings.RegenerateQuickSymbolBar = false;
        }

        /// <summary>
        /// Inserts a symbol at the editor cursor through the page's insertText. Special cases keep
        /// the single-quoted JavaScript literal valid: a lone quote becomes \' and a lone backslash
        /// becomes \\. A repeat of the same symbol within 150 ms of its last insertion is dropped.
        /// </summary>
        public void InsertSymbolAtCursor(string symbol)
        {
            if(symbol == " ?")
            {
                symbol = "?";
            }
            else if (symbol == "\'")
            {
                symbol = "\\'";
            }
            else if(symbol == "\\")
            {
                symbol = "\\\\";
            }
            // The first press of a symbol records its time and skips the else-if, so it is always
            // inserted.
            if (!dicInAppKeyboardKeypressTime.ContainsKey(symbol))
            {
                dicInAppKeyboardKeypressTime.Add(symbol, DateTime.UtcNow);
            }
            else if (DateTime.UtcNow.Subtract(dicInAppKeyboardKeypressTime[symbol]).TotalMilliseconds < 150)
            {
                return;
            }

            dicInAppKeyboardKeypressTime[symbol] = DateTime.UtcNow;
            webview.EvaluateJavascript("(function() { insertText('SYMBOL');  })();".Replace("SYMBOL", symbol), null);
        }

        #endregion

        /// <summary>
        /// Turns changes in the hidden input field into editor calls when that field, not the
        /// WebView, receives typing. Only the net change counts. Fewer characters send one
        /// backspace, a newline sends onEnterPressed, and any other growth inserts just the last
        /// character of the text. Example: typing . is a change of +1; the character is escaped to
        /// \. and sent in the buffered snippet, and . appears in the editor.
        /// </summary>
        void TxtEditorInput_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                if (WebShellSettings.AllowEditorToControlInput)
                {
                    return;
                }
                int changeInCharacterCount = e.AfterCount - e.BeforeCount;
                // e.Text is the field's new text. Last throws when it is empty, which sends
                // control to the catch below.
                char newestCharacterInput = e.Text.Last<char>();

                if (changeInCharacterCount < 0)
                {
                    webview.EvaluateJavascript("(function() { backspace(); })();", null);
                }
                else if (changeInCharacterCount >= 1 || newestCharacterInput == '\n')
                {
                    if (newestCharacterInput == '\n')
                    {
                        webview.EvaluateJavascript("(function() { onEnterPressed(); })();", null);
                    }
                    else
                    {
                        // The method has already returned when AllowEditorToControlInput is set,
                        // so this always builds the buffered snippet. A space escapes to a
                        // backslash and a space, which JavaScript reads as a plain space, and the
                        // snippet then skips the suggestion popup.
                        string valueToEvaluate = WebShellSettings.AllowEditorToControlInput ? insertStrStart + (newestCharacterInput == '\'' ? "\\'" : Regex.Escape(newestCharacterInput.ToString())) + insertStrEnd : insertStrStartBufferedInput + (newestCharacterInput == '\'' ? "\\'" : Regex.Escape(newestCharacterInput.ToString())) + insertStrEndBufferedInput;
                        webview.EvaluateJavascript(valueToEvaluate, null);

                    }
                }
                // Keeping the caret at the end means the next change is again measured at the end
                // of the text.
                txtEditorInput.SetSelection(txtEditorInput.Text.Length);
            }
            catch
            {
                // On any failure above, the field is refilled with fixed filler text and the caret
                // moved to its end. Setting Text raises this handler again.
                try { 
                    txtEditorInput.Text = "aaaaaaaaaa aaaaaaaaaaaaaaaa aaaaaaaaaaaaa aaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaa  aaaaaaa aaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa  a a a a a aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaaaaa  aaaaaaaaaaaaaaaaaaaaa aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa aaaaa aaaaaaaaaaa  aaaaaaaaaa aa aaaaaaaaaaaaaaaaaaaaaaaaa     aaaaaaaaaaaaaaaaaa";
                    txtEditorInput.SetSelection(txtEditorInput.Text.Length);

                        } catch { }
            }
        }

        /// <summary>
        /// Keeps the hidden input field focused while the page is in editing mode. It waits 100 ms,
        /// then, if the page is not editing, polls once a second until NativeInvoker reports
        /// editing. waitingForEditing stops a second call from starting another poll in the
        /// meantime. When the field has lost focus in separate-field mode, it is refocused, with
        /// one retry after 225 ms.
        /// </summary>
        async void TxtEditorInput_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (waitingForEditing)
            {
                return;
            }

            await Task.Delay(100);
            if (!NativeInvoker.IsEditing)
            {
                waitingForEditing = true;
                while (!NativeInvoker.IsEditing)
                {
                    await Task.Delay(1000);
                }
                waitingForEditing = false;
            }
            if (!WebShellSettings.AllowEditorToControlInput && !e.HasFocus)
            {
                try
                {
                    if (!txtEditorInput.HasFocus)
                    {
                        FocusOnEditorInputField(null, null);
                        await Task.Delay(225);
                        if (!txtEditorInput.HasFocus)
                        {
                            FocusOnEditorInputField(null, null);

                        }
                    }
                }
                catch { }
            }
            return;
        }

        /// <summary>
        /// Gives the hidden input field focus and opens the keyboard for it. The method yields at
        /// several points, and ignoreClick is checked after each, so a click flagged in the
        /// meantime still cancels the attempt and clears the flag. Nothing happens while the
        /// selection toolbar is visible or while the page is not editing.
        /// </summary>
        internal async void FocusOnEditorInputField(object sender, EventArgs e)
        {
            try
            {
                await Task.Delay(25);
                if (ignoreClick || selectWidgetVisible)
                {
                    ignoreClick = false;
                    return;
                }

                if(!NativeInvoker.IsEditing)
                {
                    return;
                }
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                // If the field already has focus, it is made visible, the caret moves to the end,
                // and the keyboard opens 30 ms later.
                if (txtEditorInput.IsFocused)
                {
                    txtEditorInput.Visibility = ViewStates.Visible;
                    txtEditorInput.SetSelection(txtEditorInput.Text.Length);
                    txtEditorInput.PostDelayed(() =>
                    {
                        inputManager.ShowSoftInput(txtEditorInput, ShowFlags.Forced);
                    }, 30);

                    return;
                }


                txtEditorInput.SetSelection(txtEditorInput.Text.Length);
                txtEditorInput.Focusable = true;
                txtEditorInput.FocusableInTouchMode = true;

                await Task.Delay(40);
                if (ignoreClick)
                {
                    ignoreClick = false;
                    return;
                }
                txtEditorInput.RequestFocus();
                // Waits up to 10 × 50 ms = 500 ms for focus to arrive, then continues whether it
                // arrived or not.
                for (int i = 0; !txtEditorInput.IsFocused && i < 10; i++)
                {
                    await Task.Delay(50);
                }
                if (ignoreClick)
                {
                    ignoreClick = false;
                    return;
                }
                // The field shrinks to a full-width, multi-line view 1 px high, replacing
                // OnCreate's 200 px layout.
                LinearLayout.LayoutParams layoutParamsEmptyView = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 1);
                txtEditorInput.SetMinHeight(1);
                txtEditorInput.SetMaxHeight(1);
                txtEditorInput.LayoutParameters = layoutParamsEmptyView;
                txtEditorInput.SetSelection(txtEditorInput.Text.Length);
                txtEditorInput.SetSingleLine(false);

                // Clearing focus on the WebView keeps it from also taking keyboard input.
                webview.ClearFocus();

                txtEditorInput.PostDelayed(() =>
                {
                    inputManager.ShowSoftInput(txtEditorInput, ShowFlags.Forced);
                }, 20);
            }
            catch { }

        }


        /// <summary>
        /// Handle hardware keyboard input
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Only key-down events are intercepted; key-up and unhandled keys go to the base
            // implementation. Returning true stops the activity's default handling of that event.
            if (e.Action == KeyEventActions.Down)
            {
                switch (e.KeyCode)
                {
                    // Arrow keys: with Shift, a page function extends the selection. Without
                    // Shift, a fresh key-down event with the same key code is sent directly to the
                    // WebView, whichever view has focus.
                    case Keycode.DpadUp:
                        if (e.IsShiftPressed)
                        {
                            webview.EvaluateJavascript("(function() { selectUp();  })();", null);
                            return true;
                        }
                        else
                        {
                            webview.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, e.KeyCode));
                            return true;
                        }

                    case Keycode.DpadDown:
                        if (e.IsShiftPressed)
                        {
                            webview.EvaluateJavascript("(function() { selectDown();  })();", null);
                        }
                        else
                        {
                            webview.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, e.KeyCode));
                        }
                        return true;
                    case Keycode.DpadLeft:
                        if (e.IsShiftPressed)
                        {
                            webview.EvaluateJavascript("(function() { selectLeft();  })();", null);
                        }
                        else
                        {
                            webview.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, e.KeyCode));

                        }
                        return true;
                    case Keycode.DpadRight:
                        if (e.IsShiftPressed)
                        {
                            webview.EvaluateJavascript("(function() { selectRight();  })();", null);
                        }
                        else
                        {
                            webview.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, e.KeyCode));
                        }
                        return true;
                    // Ctrl+C, Ctrl+V and Ctrl+X go through NativeInvoker. Without Ctrl, these
                    // letters fall through to normal handling.
                    case Keycode.C:
                        if (e.IsCtrlPressed)
                        {
                            nativeInvoker.CopySelection();
                            return true;
                        }
                        break;
                    case Keycode.V:
                        if (e.IsCtrlPressed)
                        {
                            nativeInvoker.InsertAtCursor();
                            return true;
                        }
                        break;
                    case Keycode.X:
                        if (e.IsCtrlPressed)
                        {
                            nativeInvoker.Cut();
                            return true;
                        }
                        break;

                    case Keycode.S:
                        if (e.IsCtrlPressed)
                        {

                            // Ctrl+S saves in place, or opens the file manager in Save As mode
                            // when no file is open.
                            if (string.IsNullOrWhiteSpace(currentFilePath))
                            {
                                SaveFileAs();
                            }
                            else
                            {
                                SaveFile(true, true);
                            }
                            return true;
                        }
                        break;
                    // F5 saves and runs, F2 opens the debug screen, and Tab inserts a tab through
                    // the escaped \t form.
                    case Keycode.F5:
                        Run();
                        return true;
                    case Keycode.F2:
                        StartActivity(new Intent(this, typeof(DebugActivity)));

                        return true;

                    case Keycode.Tab:
                        InsertSymbolAtCursor("\\t");
                        return true;
                }
            }
            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// Runs a named editor command by replacing the placeholder del. For example, command
        /// selectall gives editor.execCommand('selectall').
        /// </summary>
        void ExecEditorCommand(string command)
        {
            webview.EvaluateJavascript("(function() { editor.execCommand('del'); })();".Replace("del", command), null);
        }
        /// <summary>
        /// Finds the WebView and configures it for the editor page, enabling JavaScript, DOM
        /// storage, databases and file access from file URLs. Each call creates a new
        /// MyWebViewClient, chrome client and NativeInvoker. The invoker is exposed to scripts as
        /// Native, the same name Init writes into its Native.ReadTextFile call.
        /// </summary>
        void FindAndInitWebView()
        {

            webview = FindViewById<MyWebView>(Resource.Id.webview);
            webview.SetBackgroundColor(Color.Transparent);
            // A long press hides the soft keyboard. Errors, such as there being no focused view,
            // are ignored.
            webview.LongClick += (c, e) =>
            {
                try
                {
                    InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                    inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);

                }
                catch { }
            };
            // Uses a hardware or software layer according to the EnableHardwareAcceleration
            // setting.
            if (WebShellSettings.EnableHardwareAcceleration)
            {
                webview.SetLayerType(LayerType.Hardware, null);
            }
            else
            {
                webview.SetLayerType(LayerType.Software, null);
            }


            try
            {
                webview.Settings.CacheMode = Android.Webkit.CacheModes.LoadDefault;
            }
            catch { }

            webview.Settings.SetNeedInitialFocus(false);
            webview.Settings.SetGeolocationEnabled(true);
            webview.Settings.SetAppCacheEnabled(true);
            webview.Settings.SetGeolocationDatabasePath(FilesDir.Path);
            webview.Settings.SetNeedInitialFocus(false);
            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.AllowContentAccess = true;
            webview.Settings.AllowFileAccessFromFileURLs = true;
            webview.Settings.AllowUniversalAccessFromFileURLs = true;
            webview.Settings.DomStorageEnabled = true;
            webview.Settings.DatabaseEnabled = true;
            webview.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            wc = new MyWebViewClient();
            // The page-finished handler added here is empty; Init adds the handlers that act on
            // page loads.
            wc.OnPageFinishedEvent += (c, e) =>
            {
            };
            webview.SetWebViewClient(wc);
            // CreationContext gives the chrome client this activity as its context.
            webview.SetWebChromeClient(new WebShell.Common.MyWebChromeClient() { CreationContext = this });
            nativeInvoker = new WebShell.Common.NativeInvoker(this);
            webview.AddJavascriptInterface(nativeInvoker, "Native");
        }
        /// <summary>
        /// Loads the editor page for the first time, restoring the last file. It uses the saved
        /// path from preferences if that file exists, otherwise the example file on external
        /// storage, which is created on demand. The stored LastSource text or the code argument is
        /// the fallback. For a file, the page is patched to read it through Native.ReadTextFile
        /// instead of the textarea. Page-started and page-finished handlers on the web client then
        /// manage visibility, layout, focus and the keyboard after each load.
        /// </summary>
        void Init(string code)
        {

            var settings = Application.Context.GetSharedPreferences("WebShell", FileCreationMode.Private);
            fontSizePt = settings.GetInt("EditorFontSizePt", 12);
            string helloworldpath = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "WebShell", "examples", "hello_world", "index.html");
            // Creation failures are ignored; the File.Exists checks below then decide which source
            // is used.
            if (!File.Exists(helloworldpath))
            {
                try
                {
                    SplashActivity.CreateHelloWorldExample();
                }
                catch { }
            }
            // Example: with no stored path, the default is the example path. If a stored file was
            // deleted, the example path replaces it as well.
            string lastSavedSourcePath = settings.GetString("LastSavedSourcePath", helloworldpath);
            if (!File.Exists(lastSavedSourcePath))
            {
                lastSavedSourcePath = helloworldpath;
            }
            string lastsource = settings.GetString("LastSource", string.Empty);
            bool haveLastSavedSourcePath = false;

            if (!string.IsNullOrWhiteSpace(lastSavedSourcePath) && File.Exists(lastSavedSourcePath))
            {
                haveLastSavedSourcePath = true;
                currentFilePath = lastSavedSourcePath;
                Title = new FileInfo(lastSavedSourcePath).Name;
                code = File.ReadAllText(lastSavedSourcePath);
            }
            else if (!string.IsNullOrWhiteSpace(lastsource))
            {
                code = lastsource;
            }
            using (StreamReader rdr = new StreamReader(this.Assets.Open("index.html")))
            {
                string htmlFileText = rdr.ReadToEnd();
                string theme = settings.GetString("EditorTheme", "vs-dark");
                htmlFileText = htmlFileText.Replace("wrappingIndent: 'none', /* editor word wrap indent */", "wrappingIndent: 'none',".Replace("none", WebShellSettings.IndentedLineWrapping ? "indent" : "none"));
                htmlFileText = htmlFileText.Replace("wordWrap: 'off', /* editor word wrap */", "wordWrap: 'off',".Replace("off", WebShellSettings.EnableLineWrapping ? "on" : "off"));

                htmlFileText = htmlFileText.Replace("fontSize: 10, /* editor font size */", "fontSize: " + fontSizePt + ",");
                htmlFileText = htmlFileText.Replace("theme: 'vs-dark', /* editor theme */", "theme: '" + theme + "',");

                if (haveLastSavedSourcePath)
                {
                    // the webview reads the file from the device storage through the native interface

                    if (!string.IsNullOrWhiteSpace(currentFilePath) && File.Exists(currentFilePath))
                    {
                        if (currentFilePath.EndsWith(".html") || currentFilePath.EndsWith(".htm") || currentFilePath.EndsWith(".xhtml"))
                        {
                            htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'html',");
                        }
                        else if (currentFilePath.EndsWith(".ts"))
                        {
                            htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'typescript',");
                        }
                        else if (currentFilePath.EndsWith(".css"))
                        {
                            htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'css',");
                        }


                        // JsonConvert.SerializeObject produces a quoted, escaped JavaScript string
                        // literal, so /sdcard/a.js becomes Native.ReadTextFile("/sdcard/a.js") and
                        // quotes in a path cannot break the script. The empty textarea is then
                        // removed, since its value is no longer read.
                        htmlFileText = htmlFileText.Replace("document.getElementById('textarea').value", "Native.ReadTextFile(" + JsonConvert.SerializeObject(currentFilePath) + ")");
                        htmlFileText = htmlFileText.Replace("<textarea id='textarea' style='display:none' readonly='readonly'></textarea>", string.Empty);
                    }
                    else
                    {
                        htmlFileText = htmlFileText.Replace("<textarea id='textarea' style='display:none' readonly='readonly'></textarea>", string.Format("<textarea id='textarea' style='display:none' readonly='readonly'>{0}</textarea>", System.Net.WebUtility.HtmlEncode(code ?? string.Empty)));
                    }
                    htmlFileText = htmlFileText.Replace("document.getElementById('textarea').value", "Native.ReadTextFile(" + JsonConvert.SerializeObject(currentFilePath) + ")");
                    htmlFileText = htmlFileText.Replace("<textarea id='textarea' style='display:none' readonly='readonly'></textarea>", string.Empty);

                }
                else
                {

                    // Without a file, the page edits the code as HTML, matching the helloworld
                    // fallback.
                    htmlFileText = htmlFileText.Replace("language: 'javascript', /* editor language */", "language: 'html',");
                    htmlFileText = htmlFileText.Replace("<textarea id='textarea' style='display:none' readonly='readonly'></textarea>", string.Format("<textarea id='textarea' style='display:none' readonly='readonly'>{0}</textarea>", System.Net.WebUtility.HtmlEncode(code ?? string.Empty)));

                }

                webview.LoadDataWithBaseURL("file:///android_asset/", htmlFileText, "text/html", "UTF-8", null);
            }
            // This local shadows the field of the same name and is captured by both handlers. It
            // records only whether the first page load of this Init call has finished.
            bool init = false;

            // Reloads after the first one, such as those from InitEditor, hide the WebView until
            // loading finishes.
            wc.OnPageStartedEvent += (c, e) =>
            {
                if (init)
                {
                    webview.Visibility = ViewStates.Gone;
                }
            };
            wc.OnPageFinishedEvent += async (c, e) =>
            {
                webview.Visibility = ViewStates.Visible;

                // Switches the editor from InitEditor's temporary fixed height to filling its
                // container, then re-measures it.
                webview.EvaluateJavascript("(function() { document.getElementById('editor').style.height='100%'; editor.layout(); })();", null);

                // In separate-field mode, the hidden field is shown 100 ms after load. In
                // editor-input mode, it is removed from layout.
                if (WebShellSettings.AllowEditorToControlInput == false && txtEditorInput.Visibility != Android.Views.ViewStates.Visible)
                {
                    await Task.Delay(100);
                    txtEditorInput.Visibility = Android.Views.ViewStates.Visible;
                }
                else if (WebShellSettings.AllowEditorToControlInput == true)
                {
                    txtEditorInput.Visibility = Android.Views.ViewStates.Gone;

                }
                OpenOptionsMenu();
                await Task.Delay(5);
                CloseOptionsMenu();

                // The focus target is the hidden field in separate-field mode. Otherwise it is the
                // focused view, or the WebView when nothing has focus.
                View focusItem = WebShellSettings.AllowEditorToControlInput == false ? txtEditorInput : (CurrentFocus == null ? webview : CurrentFocus);
                if (!focusItem.IsFocused)
                {
                    focusItem.RequestFocus();
                }
                await Task.Delay(50);
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                inputManager.ShowSoftInput(focusItem, ShowFlags.Forced);
                // After the first load in separate-field mode, the keyboard is hidden and reopened
                // through FocusOnEditorInputField, which shrinks and focuses the field.
                if (init == false && WebShellSettings.AllowEditorToControlInput == false)
                {
                    await Task.Delay(50);
                    inputManager.HideSoftInputFromWindow(txtEditorInput.WindowToken, HideSoftInputFlags.None);
                    await Task.Delay(50);
                    FocusOnEditorInputField(null, null);
                }

                init = true;
            };

        }


        #region Actions View
        /// <summary>
        /// Registers a ViewObserver on the editor container and reacts to its keyboard shown/hidden
        /// events. Each event resizes the WebView's bottom margin and re-lays out the editor.
        /// Quick-bar generation also happens here when it is due. Each call adds another listener
        /// to the container.
        /// </summary>
        public void OnGlobalLayout()
        {
            LinearLayout mainView = FindViewById<LinearLayout>(Resource.Id.linTopView);
            RelativeLayout rlEditorView = FindViewById<RelativeLayout>(Resource.Id.rlEditorView);
            ViewObserver viewLayoutObserver = new ViewObserver(rlEditorView);
            rlEditorView.ViewTreeObserver.AddOnGlobalLayoutListener(viewLayoutObserver);
            HorizontalScrollView horScrollQuickBar = FindViewById<HorizontalScrollView>(Resource.Id.horScrollQuickBar);

            if (WebShellSettings.EnableQuickBar && WebShellSettings.RegenerateQuickSymbolBar)
            {
                GenerateQuickBar();
            }

            viewLayoutObserver.OnKeyboardStateChanged += (object sender, ViewObserver.KeyboardState args) =>
            {
                if (args.Shown)
                {
                    RunOnUiThread(() =>
                    {
                        try
                        {
                            // The caret moves to the end even before start-up is complete; all
                            // other work waits for init.
                            txtEditorInput.SetSelection(txtEditorInput.Text.Length);

                            if (!init)
                            {
                                return;
                            }
                            if (WebShellSettings.EnableQuickBar)
                            {
                                horScrollQuickBar.Visibility = ViewStates.Visible;
                            }
                            // Margin while the keyboard is up: 5 px plus the banner plus 102% of
                            // the quick-bar height. With a 150 px banner and a 100 px bar it is 5
                            // + 150 + 102 = 257 px.
                            int webviewMargins = 5;
                            if (WebShellSettings.ShowAds && adView != null)
                            {
                                webviewMargins += adView.Height;
                            }

                            if (WebShellSettings.EnableQuickBar && linQuickBar != null)
                            {
                                webviewMargins += (int)(linQuickBar.Height * 1.02);
                            }

                            RelativeLayout.LayoutParams webViewLayoutParams = (RelativeLayout.LayoutParams)webview.LayoutParameters;
                            webViewLayoutParams.SetMargins(0, 0, 0, webviewMargins);
                            webview.LayoutParameters = webViewLayoutParams;

                            // editor.layout() makes the editor re-measure itself after the WebView
                            // changes size.
                            webview.EvaluateJavascript("(function() { editor.layout(); })();", null);
                        }
                        catch (Exception exc)
                        {

                        }
                    });
                    return;
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        try
                        {

                            // When the keyboard hides, the quick bar is removed from layout and
                            // the margin drops to 1 px plus the banner. Immersive mode is
                            // re-entered if HideBottomBarOnEditor is set. This branch does not
                            // wait for init.
                            horScrollQuickBar.Visibility = ViewStates.Gone;

                            if (WebShellSettings.HideBottomBarOnEditor)
                            {
                                HideBottomBar();
                            }

                            int webviewMargins = 1;
                            if (WebShellSettings.ShowAds && adView != null)
                            {
                                webviewMargins += adView.Height;
                            }

                            RelativeLayout.LayoutParams webViewLayoutParams = (RelativeLayout.LayoutParams)webview.LayoutParameters;
                            webViewLayoutParams.SetMargins(0, 0, 0, webviewMargins);
                            webview.LayoutParameters = webViewLayoutParams;

                            webview.EvaluateJavascript("(function() { editor.layout(); })();", null);
                        }
                        catch (Exception exc)
                        {

                        }
                    });

                    return;
                }
            };
        }

        /// <summary>
        /// Adjusts the menu each time it is shown. Open, New and Open Project are hidden, and dark
        /// icons are used on the light theme. Undo and redo appear as toolbar icons or in the
        /// overflow depending on a setting. Remove Ads appears only while ads run with billing
        /// available, and InvalidateOptionsMenu after a purchase makes this run again.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            menu.FindItem(Resource.Id.menuOpen).SetVisible(false);
            menu.FindItem(Resource.Id.menuNew).SetVisible(false);
            IMenuItem undoItem = menu.FindItem(Resource.Id.menuUndo);
            IMenuItem redoItem = menu.FindItem(Resource.Id.menuRedo);
            IMenuItem runItem = menu.FindItem(Resource.Id.menuRun);
            IMenuItem selectItem = menu.FindItem(Resource.Id.menuSelect);
            menu.FindItem(Resource.Id.menuOpenProject).SetVisible(false);

            if (WebShellSettings.AppLightTheme)
            {
                undoItem.SetIcon(Resource.Drawable.undo_black);
                redoItem.SetIcon(Resource.Drawable.redo_black);
                runItem.SetIcon(Resource.Drawable.play_black);
                selectItem.SetIcon(Resource.Drawable.select_black);
            }

            if (WebShellSettings.ShowUndoAndRedoAsIcons)
            {
                undoItem.SetShowAsAction(ShowAsAction.Always);
                redoItem.SetShowAsAction(ShowAsAction.Always);
            }
            else
            {
                undoItem.SetShowAsAction(ShowAsAction.Never);
                redoItem.SetShowAsAction(ShowAsAction.Never);
            }

            IMenuItem removeAdsItem = menu.FindItem(Resource.Id.menuRemoveAds);
            removeAdsItem.SetVisible(WebShellSettings.ShowAds && WebShellSettings.InAppBillingsInited);
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_code, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Dispatches menu choices. Every case falls through to the base call, whose result is
        /// returned.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuSettings:
                    StartActivity(new Intent(this, typeof(SettingsActivity)));
                    break;
                case Resource.Id.menuDebug:
                    StartActivity(new Intent(this, typeof(DebugActivity)));
                    break;
                // Run and BuyApp are async and are not awaited, so this handler returns before
                // they finish.
                case Resource.Id.menuRun:
                    Run();
                    break;
                case Resource.Id.menuCopy:
                    CopyCode();
                    break;
                case Resource.Id.menuPaste:
                    PasteCode();
                    break;
                case Resource.Id.menuUndo:
                    Undo();
                    break;
                case Resource.Id.menuRedo:
                    Redo();
                    break;
                // Find and Replace run the editor's own actions, then reveal its find widget
                // through an internal field of the editor.
                case Resource.Id.menuFind:
                    webview.EvaluateJavascript("(function() { editor.getAction('actions.find').run(); editor._overlayWidgets['editor.contrib.findWidget'].widget._reveal(); })();", null);
                    break;
                case Resource.Id.menuReplace:
                    webview.EvaluateJavascript("(function() { editor.getAction('editor.action.startFindReplaceAction').run(); editor._overlayWidgets['editor.contrib.findWidget'].widget._reveal(); })();", null);
                    break;
                case Resource.Id.menuOpen:
                    OpenFile();
                    break;
                case Resource.Id.menuSave:
                    SaveFile(true, true);
                    break;
                case Resource.Id.menuSaveAs:
                    SaveFileAs();
                    break;
                case Resource.Id.menuSelect:
                    ToggleSelectBarVisibility();
                    break;
                // Exit also finishes the debug screen if its static instance is set.
                case Resource.Id.menuExit:
                    Finish();
                    DebugActivity.debugActivity?.Finish();
                    break;
                case Resource.Id.menuRemoveAds:
                    BuyApp();
                    break;
                // New clears the current path and the stored source, so the next start falls back
                // to the example file, and loads an empty editor.
                case Resource.Id.menuNew:
                    Title = "Code";
                    currentFilePath = string.Empty;
                    using (var prefEditor = Application.Context.GetSharedPreferences("WebShell", FileCreationMode.Private).Edit())
                    {
                        prefEditor.PutString("LastSavedSourcePath", currentFilePath);
                        prefEditor.PutString("LastSource", string.Empty);
                        prefEditor.Commit();
                    }
                    InitEditor(string.Empty);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Shows or hides the page element selectTable and flips selectWidgetVisible to match. When
        /// the toolbar is shown, the keyboard is hidden 125 ms later, and FocusOnEditorInputField
        /// stays inactive until the toolbar is hidden again.
        /// </summary>
        async void ToggleSelectBarVisibility()
        {
            if (selectWidgetVisible)
            {
                webview.EvaluateJavascript("(function() { document.getElementById('selectTable').style.display='none'; })();", null);
            }
            else
            {
                webview.EvaluateJavascript("(function() { document.getElementById('selectTable').style.display='inline'; })();", null);
                await Task.Delay(125);
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(txtEditorInput.WindowToken, HideSoftInputFlags.None);
            }
            selectWidgetVisible = !selectWidgetVisible;
        }

        /// <summary>
        /// Copies the whole editor text to the clipboard. The value arrives JSON-encoded: an editor
        /// holding a, a newline and b comes back as "a\nb" in quotes. The quotes are stripped and
        /// Regex.Unescape turns \n into a real newline. The same text serves as both the clip label
        /// and its content.
        /// </summary>
        void CopyCode()
        {
            var valCal = new WebShell.Common.ValueCallback();
            valCal.OnValueReceived += (sender, args) =>
            {
                RunOnUiThread(() =>
                {
                    if (!string.IsNullOrWhiteSpace(args))
                    {
                        args = args.Trim();
                    }
                    if (args.StartsWith("\""))
                    {
                        args = args.Substring(1);
                    }
                    if (args.EndsWith("\""))
                    {
                        args = args.Substring(0, args.Length - 1);
                    }

                    string resultstr = Regex.Unescape(args);
                    var clipboard = (Android.Content.ClipboardManager)GetSystemService(Context.ClipboardService);
                    ClipData clip = ClipData.NewPlainText(resultstr, resultstr);
                    Toast.MakeText(this, "Copied to clipboard", ToastLength.Short).Show();
                    clipboard.PrimaryClip = clip;
                });
            };
            webview.EvaluateJavascript("(function() { return editor.getValue(); })();", valCal);
        }

        /// <summary>
        /// Replaces the entire editor content with the first clipboard item by rebuilding the page,
        /// not by inserting at the cursor. The file on disk is unchanged until the next save.
        /// </summary>
        void PasteCode()
        {
            var clipboard = (Android.Content.ClipboardManager)GetSystemService(Context.ClipboardService);
            if (clipboard.HasPrimaryClip)
            {
                string text = clipboard.PrimaryClip.GetItemAt(0).Text;
                InitEditor(text);
            }
        }

        void Undo()
        {
            webview.EvaluateJavascript("(function() { editor.undo(); })();", null);
        }

        void Redo()
        {
            webview.EvaluateJavascript("(function() { editor.redo(); })();", null);
        }

        /// <summary>
        /// Opens the file manager in open mode. Removing the handler before adding it keeps the
        /// static event from collecting duplicate subscriptions over repeated calls. The result
        /// comes back through FileManagerActivity_OnFileSelected, which reads fileManagerMode.
        /// </summary>
        void OpenFile()
        {
            FileManagerActivity.OnFileSelected -= FileManagerActivity_OnFileSelected;
            FileManagerActivity.OnFileSelected += FileManagerActivity_OnFileSelected;
            var intent = new Intent(this, typeof(FileManagerActivity));
            fileManagerMode = 1;
            intent.PutExtra("mode", fileManagerMode);
            StartActivity(intent);
        }

        /// <summary>
        /// Same as OpenFile but in mode 2, so the selected path becomes the save target.
        /// </summary>
        void SaveFileAs()
        {
            FileManagerActivity.OnFileSelected -= FileManagerActivity_OnFileSelected;
            FileManagerActivity.OnFileSelected += FileManagerActivity_OnFileSelected;
            var intent = new Intent(this, typeof(FileManagerActivity));
            fileManagerMode = 2;
            intent.PutExtra("mode", fileManagerMode);
            StartActivity(intent);
        }

        /// <summary>
        /// Writes the editor's text to currentFilePath asynchronously and returns at once. The path
        /// is captured at call time, so a file switched to right afterwards does not receive the
        /// pending write. The saving flag stays raised until the callback finishes, fails or finds
        /// nothing to do. With onlySaveIfChanged, text equal to the file's content skips the write,
        /// the preferences update and the toast.
        /// </summary>
        internal void SaveFile(bool onlySaveIfChanged = true, bool showToastSaved = true, bool saveFromLastSource = false, string additionalMsg = "")
        {
            // Set even when no file is open, which also restarts OnPause's 10 s window.
            lastSaveTime = DateTime.UtcNow;
            saving = true;
            string filepath = currentFilePath;
            if (string.IsNullOrWhiteSpace(filepath) || !File.Exists(filepath))
            {
                saving = false;
                return;
            }

            var valCal = new WebShell.Common.ValueCallback();
            valCal.OnValueReceived += async (sdr, e) =>
            {
                // Unescaping runs before trimming and quote stripping. Example: if the file holds
                // abc and the editor value arrives as "abc" in quotes, it decodes to abc, matches
                // the file, and nothing is written.
                string result = Regex.Unescape(e);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    result = result.Trim();
                }
                if (result.StartsWith("\""))
                {
                    result = result.Substring(1);
                }
                if (result.EndsWith("\""))
                {
                    result = result.Substring(0, result.Length - 1);
                }

                if (onlySaveIfChanged && File.Exists(filepath) && File.ReadAllText(filepath) == result)
                {
                    saving = false;
                    return;
                }

                // A result of null, quoted or not, is not written. The same callback requests the
                // editor value again after 500 ms instead.
                if (result != "null" && result != "\"null\"")
                {
                    try
                    {
                        // A failed write is retried once after 1 s. A second failure clears saving
                        // and shows the error.
                        File.WriteAllText(filepath, result);
                    }
                    catch
                    {
                        await Task.Delay(1000);
                        try
                        {
                            File.WriteAllText(filepath, result);
                        }
                        catch (Exception exc)
                        {
                            saving = false;
                            CreateNewMessageBox(exc.Message);
                            return;
                        }
                    }
                }
                else
                {
                    await Task.Delay(500);
                    webview.EvaluateJavascript("(function() { return editor.getValue(); })();", valCal);
                }

                // Records the file as the one to reopen on the next start and drops any stored
                // unsaved source.
                var prefs = Application.Context.GetSharedPreferences("WebShell", FileCreationMode.Private);
                using (var prefEditor = prefs.Edit())
                {
                    prefEditor.PutString("LastSavedSourcePath", currentFilePath);
                    prefEditor.PutString("LastSource", string.Empty);
                    prefEditor.Commit();
                }

                RunOnUiThread(() =>
                {
                    try
                    {
                        if (showToastSaved)
                        {
                            // additionalMsg is appended to the format string after the file-name
                            // placeholder, giving for example 'index.html' saved.
                            Toast.MakeText(this, string.Format("'{0}' saved" + additionalMsg, new FileInfo(filepath).Name), ToastLength.Short).Show();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Cleared in finally so waiting callers continue even if the toast fails.
                        saving = false;
                    }
                });
            };

            RunOnUiThread(() =>
            {
                webview.EvaluateJavascript("(function() { return editor.getValue(); })();", valCal);
            });
        }

        /// <summary>
        /// Receives the path picked in the file manager. In open mode, the path is stored, recorded
        /// in preferences and loaded with CRLF line endings turned into LF. In Save As mode, the
        /// current text is saved to the path, the title is updated and the process working
        /// directory moves to the file's folder. SaveFile writes only when a file already exists at
        /// that path.
        /// </summary>
        async void FileManagerActivity_OnFileSelected(string path)
        {
            if (fileManagerMode == 1)
            {
                currentFilePath = path;
                RunOnUiThread(() =>
                {
                    string code = string.Empty;
                    var prefs = Application.Context.GetSharedPreferences("WebShell", FileCreationMode.Private);
                    using (var prefEditor = prefs.Edit())
                    {
                        prefEditor.PutString("LastSavedSourcePath", currentFilePath);
                        prefEditor.PutString("LastSource", string.Empty);
                        prefEditor.Commit();
                    }
                    if (!string.IsNullOrWhiteSpace(currentFilePath) && File.Exists(currentFilePath))
                    {
                        code = File.ReadAllText(currentFilePath).Replace("\r\n", "\n");
                    }
                    InitEditor(code);
                });
            }
            else if (fileManagerMode == 2)
            {
                currentFilePath = path;
                SaveFile(true, true);
                FileInfo fi = new FileInfo(currentFilePath);
                Title = fi.Name;
                Directory.SetCurrentDirectory(fi.Directory.FullName);
            }
        }

        /// <summary>
        /// Buys the ad-removal product. If the connection fails, ads stay on and the user is told.
        /// A non-null purchase turns ads off, hides the banner and refreshes the menu so Remove Ads
        /// disappears. Purchase errors are shown both as a toast and in a message box, and the
        /// billing connection is closed afterwards in every case.
        /// </summary>
        async Task BuyApp()
        {
            try
            {
                string productId = "remove_all_ads";
                bool connected = await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);
                if (!connected)
                {
                    Toast.MakeText(this, "Unable to connect to server", ToastLength.Long).Show();
                    WebShellSettings.ShowAds = true;
                    return;
                }

                try
                {
                    await CrossInAppBilling.Current.ConnectAsync(ItemType.InAppPurchase);
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, "apppayload", null);
                    if (purchase != null)
                    {
                        WebShellSettings.ShowAds = false;
                        try
                        {
                            if (adView != null)
                            {
                                adView.Visibility = ViewStates.Gone;
                            }
                        }
                        catch { }

                        RunOnUiThread(() =>
                        {
                            InvalidateOptionsMenu();
                        });
                    }
                }
                catch (Exception exc)
                {
                    Toast.MakeText(this, exc.Message, ToastLength.Long).Show();
                    CreateNewMessageBox(exc.Message);
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
            catch (Exception exc)
            {
                Toast.MakeText(this, exc.Message, ToastLength.Long).Show();
                CreateNewMessageBox(exc.Message);
            }
        }

        /// <summary>
        /// Adds the low-profile, hidden-navigation and immersive flags to the current system UI
        /// visibility, leaving other flags as they were. Failures are ignored.
        /// </summary>
        private void HideBottomBar()
        {
            try
            {
                var newUiOptions = (int)Window.DecorView.SystemUiVisibility;
                newUiOptions |= (int)SystemUiFlags.LowProfile;
                newUiOptions |= (int)SystemUiFlags.HideNavigation;
                newUiOptions |= (int)SystemUiFlags.Immersive;

                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)newUiOptions;
            }
            catch { }
        }
        /// <summary>
        /// Builds the full-screen navigation drawer, whose only item is the project browser view,
        /// after closing any existing drawer. The drawer spans the whole screen width, its vertical
        /// padding is removed, and its children get a theme background of grey 222 or 48. Errors
        /// are ignored, leaving the previous drawer or none.
        /// </summary>
        public void CreateNavDrawer()
        {
            try
            {
                int badge = 0;
                if (drawer != null)
                {
                    try
                    {
                        drawer.CloseDrawer();
                    }
                    catch { }
                }

                drawer = new DrawerBuilder()
                    .WithActivity(this)
                    .WithToolbar(toolbar)
                    .AddDrawerItems(
                        new ContainerDrawerItem().WithView(GenerateProjectBrowserView())).WithOnDrawerListener(this).WithSavedInstance(savedInstanceState).WithShowDrawerOnFirstLaunch(false)
                        .WithFullscreen(true).WithDrawerWidthPx(Resources.DisplayMetrics.WidthPixels).Build();

                drawer.RecyclerView.SetLayoutManager(new LinearLayoutManagerNoScroll(this));

                drawer.RecyclerView.SetPadding(drawer.RecyclerView.PaddingLeft, 0, drawer.RecyclerView.PaddingRight, 0);
                drawer.DrawerLayout.SetPadding(drawer.DrawerLayout.PaddingLeft, 0, drawer.DrawerLayout.PaddingRight, 0);

                Color col = WebShellSettings.AppLightTheme ? new Color(222, 222, 222) : new Color(48, 48, 48);

                for (int i = 0; i < drawer.DrawerLayout.ChildCount; i++)
                {
                    drawer.DrawerLayout.GetChildAt(i).SetBackgroundColor(col);
                }
                // badge is 0, so the cache size and the badge text on item 1 are both 0.
                RecyclerViewCacheUtil.Instance
                   .WithCacheSize(badge)
                   .Init(drawer);

                // With no saved state, item 1 is selected without firing the click listener.
                if (savedInstanceState == null)
                {
                    // set the selection to the item with the identifier 1
                    drawer.SetSelection(1, false);
                }

                drawer.UpdateBadge(1, new StringHolder(badge.ToString()));
            }
            catch (Exception exc)
            {

            }

        }

        /// <summary>
        /// Opens the file manager when the clicked item's name is Open file as project root. Every
        /// click is reported as consumed.
        /// </summary>
        public bool OnItemClick(View view, int position, IDrawerItem drawerItem)
        {
            var item = (PrimaryDrawerItem)drawerItem;
            if (item.Name.Text == "Open file as project root")
            {
                OpenFile();
            }

            // return true if the event was consumed and should not be forwarded further,
            // return false if this event should be forwarded

            return true;
        }

        /// <summary>
        /// Creates the drawer's file browser: a Back button, Create folder and Create file buttons
        /// sharing one row equally, and a list of the current folder. currentPath starts at
        /// external storage and moves into the open file's folder when there is one. Splitting
        /// keeps an empty first piece for the leading slash: /storage/emulated/0 becomes "",
        /// storage, emulated, 0, and joining with / restores the absolute path.
        /// </summary>
        View GenerateProjectBrowserView()
        {
            var relLay = new RelativeLayout(this);
            relLay.LayoutParameters = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

            var baseLayout = new LinearLayout(this);
            // The layout gets a random id from 0 to int.MaxValue - 1.
            baseLayout.Id = new Random().Next(0, int.MaxValue);
            baseLayout.Orientation = Orientation.Vertical;
            baseLayout.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            var btnBack = new Button(this);
            btnBack.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            btnBack.Text = "Back";
            baseLayout.AddView(btnBack);
            var linUpper = new LinearLayout(this);
            linUpper.Orientation = Orientation.Horizontal;
            linUpper.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);

            var btnCreateFolder = new Button(this);
            btnCreateFolder.Text = "Create folder";
            btnCreateFolder.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 1 };
            var btnCreateFile = new Button(this);
            btnCreateFile.Text = "Create file";
            btnCreateFile.LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 1 };
            btnBack.Click += BtnBack_Click;
            btnCreateFile.Click += BtnCreateFile_Click;
            btnCreateFolder.Click += BtnCreateFolder_Click;
            linUpper.AddView(btnCreateFolder);
            linUpper.AddView(btnCreateFile);
            baseLayout.AddView(linUpper);

            relLay.AddView(baseLayout);

            lstView = new ListView(this);
            RelativeLayout.LayoutParams lstViewLayoutParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            lstView.LayoutParameters = lstViewLayoutParams;

            baseLayout.AddView(lstView);

            lstView.ItemClick += LstView_ItemClick;
            lstView.ItemLongClick += LstView_ItemLongClick;

            currentPath.Clear();
            root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            currentPath.AddRange(root.Split('/'));
            if (!string.IsNullOrWhiteSpace(currentFilePath) && File.Exists(currentFilePath))
            {
                FileInfo fi = new FileInfo(currentFilePath);
                // Removing root leaves the file's folder relative to storage, still starting with
                // a slash.
                var path = fi.DirectoryName.Replace(root, string.Empty);
                if (!string.IsNullOrEmpty(path))
                {
                    currentPath.AddRange(path.Split('/'));
                }

            }
            string folder = string.Join("/", currentPath);
            ShowFolder(folder);

            return relLay;
        }

        private void BtnCreateFolder_Click(object sender, EventArgs e)
        {
            Create(false);
        }

        private void BtnCreateFile_Click(object sender, EventArgs e)
        {
            Create(true);
        }
        /// <summary>
        /// Asks for a name and creates an empty file or a folder of that name in the current drawer
        /// folder, then refreshes the list. A blank name does nothing, and errors from creation are
        /// shown in a message box.
        /// </summary>
        void Create(bool file = true)
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            var input = new EditText(this);
            input.InputType = InputTypes.ClassText;

            if (file)
                builder.SetTitle("File name");
            else
                builder.SetTitle("Folder name");

            builder.SetView(input);
            builder.SetCancelable(false);
            builder.SetPositiveButton("OK", (c, e) =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(input.Text))
                    {
                        string dir = string.Join("/", currentPath);
                        string path = Path.Combine(dir, input.Text);

                        if (file)
                        {
                            // CreateText returns an open writer, which is closed right away,
                            // leaving an empty file.
                            File.CreateText(path).Close();
                            selectedFile = input.Text;
                        }
                        else
                        {
                            Directory.CreateDirectory(path);
                        }
                        ShowFolder(dir);
                    }
                }
                catch (Exception exc)
                {
                    CreateNewMessageBox(exc.Message);
                }
            });

            builder.SetNegativeButton("Cancel", (c, e) => { });
            builder.Show();
        }

        /// <summary>
        /// Moves the drawer listing up one folder, stopping at the storage root. The root check
        /// accepts the joined path with or without its leading slash. The listing is built the same
        /// way as in ShowFolder: folders first, then files, with dot-prefixed names hidden.
        /// </summary>
        void BtnBack_Click(object sender, EventArgs ev)
        {
            string path = string.Join("/", currentPath);
            if (path == root || "/" + path == root)
            {
                return;
            }
            entries.Clear();
            // The segment is removed before listing, so a failing listing still leaves currentPath
            // at the parent.
            currentPath.RemoveAt(currentPath.Count - 1);
            path = string.Join("/", currentPath);
            string[] files = Directory.GetFiles(path);
            string[] folders = Directory.GetDirectories(path);


            foreach (var f in folders)
            {
                var entry = new Entry();
                entry.Name = new FileInfo(f).Name;
                if (!entry.Name.StartsWith("."))
                {

                    entry.isFolder = IsFolder(f);
                    entry.Icon = entry.isFolder ? Resource.Drawable.folder_orange : Resource.Drawable.file_black;
                    entry.DarkText = true;
                    entries.Add(entry);
                }
            }

            foreach (var f in files)
            {
                var entry = new Entry();
                entry.Name = new FileInfo(f).Name;
                if (!entry.Name.StartsWith("."))
                {

                    entry.isFolder = IsFolder(f);
                    entry.Icon = entry.isFolder ? Resource.Drawable.folder_orange : Resource.Drawable.file_black;
                    entry.DarkText = true;
                    entries.Add(entry);
                }
            }
            adapter = new WebShell.Common.MyAdapter(this, Resource.Layout.list_item, entries);
            lstView.Adapter = adapter;

        }

        /// <summary>
        /// Lists the folder at path into entries and the list view. Folders come first, then files,
        /// each in the order Directory returns them, and names starting with a dot are left out.
        /// Directory.GetFiles throws for a missing folder, and the exception goes to the caller.
        /// </summary>
        void ShowFolder(string path)
        {
            entries.Clear();
            string[] files = Directory.GetFiles(path);
            string[] folders = Directory.GetDirectories(path);

            foreach (var f in folders)
            {
                var entry = new Entry();
                entry.Name = new FileInfo(f).Name;
                if (!entry.Name.StartsWith("."))
                {

                    entry.isFolder = IsFolder(f);
                    entry.Icon = entry.isFolder ? Resource.Drawable.folder_orange : Resource.Drawable.file_black;
                    entry.DarkText = true;
                    entries.Add(entry);
                }

            }

            foreach (var f in files)
            {
                var entry = new Entry();
                entry.Name = new FileInfo(f).Name;

                if (!entry.Name.StartsWith("."))
                {
                    entry.isFolder = IsFolder(f);
                    entry.Icon = entry.isFolder ? Resource.Drawable.folder_orange : Resource.Drawable.file_black;
                    entry.DarkText = true;
                    entries.Add(entry);
                }
            }
            adapter = new WebShell.Common.MyAdapter(this, Resource.Layout.list_item, entries);
            lstView.Adapter = adapter;

        }
        /// <summary>
        /// Anything that is not an existing file counts as a folder, including paths that do not
        /// exist.
        /// </summary>
        bool IsFolder(string path)
        {
            if (File.Exists(path))
            { 
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens a tapped folder or file. For a folder, the segment is added only after the listing
        /// succeeds, so an unreadable folder leaves currentPath unchanged. For a file, the current
        /// file is saved first; the new file then becomes current, is recorded in preferences and
        /// loaded into the editor, and the drawer closes.
        /// </summary>
        private void LstView_ItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            string dir = string.Join("/", currentPath);
            string child = entries[e.Position].Name;


            if (IsFolder(Path.Combine(dir, child)))
            {
                selectedFile = string.Empty;
                try
                {
                    ShowFolder(Path.Combine(dir, child));
                    currentPath.Add(child);
                }
                catch (Exception exc)
                {
                    CreateNewMessageBox(exc.Message);
                    ShowFolder(dir);
                }
            }
            else
            {
                selectedFile = entries[e.Position].Name;
                e.View.Selected = true;
                string path = Path.Combine(string.Join("/", currentPath), selectedFile);

                if (File.Exists(path))
                {
                    // SaveFile captures the old path before currentFilePath changes, so the
                    // pending write still goes to the previous file.
                    SaveFile();
                    currentFilePath = path;
                    var prefs = GetSharedPreferences("WebShell", FileCreationMode.Private);
                    using (var prefEditor = prefs.Edit())
                    {
                        prefEditor.PutString("LastSavedSourcePath", currentFilePath);
                        prefEditor.PutString("LastSource", string.Empty);
                        prefEditor.Commit();
                    }

                    InitEditor(File.ReadAllText(currentFilePath));
                    try
                    {
                        drawer.CloseDrawer();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Rotation and screen-size changes arrive here because the activity declares them as
        /// handled. The editor is then saved and reloaded through ReinitEditor.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            ReinitEditor();
        }

        /// <summary>
        /// Offers Delete, Rename and Cancel for a long-pressed entry, with the name prefilled for
        /// renaming. The path and whether it is a folder are fixed when the dialog opens. Folders
        /// are deleted recursively. Renaming moves the entry to the typed name within the same
        /// folder, and a blank name does nothing. The list is refreshed after either action, and
        /// errors appear in a message box.
        /// </summary>
        private void LstView_ItemLongClick(object sender, Android.Widget.AdapterView.ItemLongClickEventArgs e)
        {
            string path = string.Join("/", currentPath);
            string child = entries[e.Position].Name;
            path = Path.Combine(string.Join("/", currentPath), child);

            bool isFolder = IsFolder(path);

            var builder = new Android.App.AlertDialog.Builder(this);
            var input = new EditText(this) { Text = child };
            input.InputType = InputTypes.ClassText;
            builder.SetCancelable(false);
            builder.SetView(input);

            builder.SetPositiveButton("Delete", (c, args) =>
            {
                try
                {
                    if (isFolder)
                    {
                        Directory.Delete(path, true);
                    }
                    else
                    {
                        File.Delete(path);
                    }
                    ShowFolder(string.Join("/", currentPath));
                }
                catch (Exception exc)
                {
                    CreateNewMessageBox(exc.Message);
                }
            });
            builder.SetNegativeButton("Rename", (c, args) =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(input.Text))
                    {
                        string newPath = Path.Combine(string.Join("/", currentPath), input.Text);

                        if (isFolder)
                        {
                            Directory.Move(path, newPath);
                        }
                        else
                        {
                            File.Move(path, newPath);
                        }

                        ShowFolder(string.Join("/", currentPath));
                    }
                }
                catch (Exception exc)
                {
                    CreateNewMessageBox(exc.Message);
                }
            });


            builder.SetNeutralButton("Cancel", (c, args) => { });
            builder.Show();
        }
        #endregion
   

        public void OnDrawerClosed(View drawerView)
        {
        }

        /// <summary>
        /// Each time the drawer opens, the browser resets to the open file's folder, or to the
        /// storage root when no file exists, discarding earlier navigation.
        /// </summary>
        public void OnDrawerOpened(View drawerView)
        {
            currentPath.Clear();
            root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            currentPath.AddRange(root.Split('/'));
            if (!string.IsNullOrWhiteSpace(currentFilePath) && File.Exists(currentFilePath))
            {
                FileInfo fi = new FileInfo(currentFilePath);
                var path = fi.DirectoryName.Replace(root, string.Empty);
                if (!string.IsNullOrEmpty(path))
                {
                    currentPath.AddRange(path.Split('/'));
                }

            }
            string folder = string.Join("/", currentPath);
            ShowFolder(folder);
        }

        public void OnDrawerSlide(View drawerView, float slideOffset)
        {
         
        }
    }

}
