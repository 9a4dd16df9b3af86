/*
 * Hosts two modes: an output mode, where a web view shows an HTML file from disk, and a console
 * mode, where a second web view holds a script editor page above a text view that collects
 * results. Typed keys reach the editor page indirectly: a hidden native edit field takes the
 * soft-keyboard input, and its TextChanged handler turns each change into a JavaScript call
 * (insert, backspace or enter) on that page. Evaluation takes two hops: the editor's text is read
 * from the editor web view, run in the output web view, and the result is appended to the console.
 * OnResume reads the intent's ConsoleMode, Run and Path extras to pick the mode and load the file.
 * InitEditor rebuilds the editor page from an asset template, and ReinitEditor carries the current
 * text across a rebuild.
 */
namespace WebShell.Activities
{
  using Android.App;
  using Android.OS;
  using Android.Runtime;
  using Android.Support.V7.App;
  using Android.Views;
  using Android.Views.InputMethods;
  using Android.Widget;
  using Android.Webkit;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Text;
  using System.Text.RegularExpressions;
  using Android.Content.Res;
  using Android.Support.V7.Widget;
  using webshell;
  using System.Threading.Tasks;
  using System.Linq;
  using Android.Text;
  using Android.Content;
  using Android.Graphics;
  using Android.Gms.Ads;
  using WebShell.Common;

  [Activity (Label = "WebShell", Immersive = true, Theme = "@style/AppTheme.Dark", ConfigurationChanges =  Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden)]        
  public class DebugActivity : SharpCompatActivity, ViewTreeObserver.IOnGlobalLayoutListener
  {
    /// <summary>
    /// Holds the most recently created instance; OnResume reaches the console through it.
    /// </summary>
    public static DebugActivity debugActivity;
    internal EditText txtConsole;
    internal WebView webview;
    /// <summary>
    /// Receives keyboard input on behalf of the editor page; its own text is never shown because it
    /// has transparent text and no cursor.
    /// </summary>
    internal EditorInputEditText txtEditorInput;
    /// <summary>
    /// Web view hosting the editor page; the page can reach nativeInvoker as its "Native" object.
    /// </summary>
    internal MyWebView jsConsoleInputWebView;
    AdView adView;
    /// <summary>
    /// Last insert time for each escaped symbol; InsertSymbolAtCursor uses it to drop repeats of
    /// the same symbol that arrive within 150 ms.
    /// </summary>
    Dictionary<string, DateTime> dicInAppKeyboardKeypressTime = new Dictionary<string, DateTime>();
    /// <summary>
    /// Page path remembered in preferences under "lastPath"; it is loaded instead whenever the
    /// requested path is not an HTML file.
    /// </summary>
    string lastPath = string.Empty;
    /// <summary>
    /// When true, the next FocusOnEditorInputField pass stops at one of its checkpoints and clears
    /// the flag.
    /// </summary>
    internal bool ignoreClick;
    /// <summary>
    /// Whether the editor page's selection table is displayed; flipped by ToggleSelectBarVisibility
    /// and reset to false by InitEditor.
    /// </summary>
    bool selectWidgetVisible;
    internal bool consoleMode = false;
    /// <summary>
    /// Read by the keyboard-shown handler in OnGlobalLayout; while it is false, that handler only
    /// moves the caret and skips the delayed refocus.
    /// </summary>
    bool init = false;
    NativeInvoker nativeInvoker;
    /// <summary>
    /// File to show; when it is empty at OnResume and the intent has Run set, it is taken from the
    /// intent's "Path" extra.
    /// </summary>
    internal string path;
    internal bool run;

    /// <summary>
    /// Sets up both web views and the input forwarding, and starts in the console layout; OnResume
    /// then switches to the mode requested by the intent.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetContentView(Resource.Layout.debug);
      // Registers this instance with the current-activity plugin; OnResume does this again so the
      // registration follows the activity back to the foreground.
      Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

      Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
      SetSupportActionBar(toolbar);

      debugActivity = this;

      txtConsole = FindViewById<EditText>(Resource.Id.debugOutput);
      // Clears the console ten seconds after creation.
      txtConsole.PostDelayed(() => {
        txtConsole.Text = string.Empty;
      }, 10000);

      webview = FindViewById<WebView> (Resource.Id.webview);

      txtEditorInput = FindViewById<EditorInputEditText>(Resource.Id.editorInput);
      jsConsoleInputWebView = FindViewById<MyWebView>(Resource.Id.consoleJsWebView);

      txtEditorInput.TextChanged += TxtEditorInput_TextChanged;
      txtEditorInput.FocusChange += TxtEditorInput_FocusChange;

      // A long press sends a synthetic Shift-down key event to the editor web view and then shows
      // or hides the selection table. Any failure is swallowed.
      jsConsoleInputWebView.LongClick += (c, e) => {
        try {
          var eve = new KeyEvent(0, 0, KeyEventActions.Down, Keycode.ShiftLeft, 0, MetaKeyStates.None);
          eve.Dispatch(jsConsoleInputWebView);
          ToggleSelectBarVisibility();
        } catch(Exception) {
        }
      };

      var p = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 200);
      p.SetMargins(0, 0, 0, int.MaxValue); //Move out of view, no visibility modifier exists
      txtEditorInput.LayoutParameters = p;

      // Transparent text and a hidden cursor keep the field invisible even where it is laid out on
      // screen, while it can still take input.
      txtEditorInput.SetTextColor(Android.Graphics.Color.Transparent);
      txtEditorInput.SetCursorVisible(false);

      // Runs before the output web view is configured; InitEditor at its end already starts
      // loading the editor page.
      InitJsConsoleInputWebView();

      if(WebShellSettings.EnableHardwareAcceleration)
        webview.SetLayerType(LayerType.Hardware, null);
      else
        webview.SetLayerType(LayerType.Software, null);

      var webSettings = webview.Settings;
      webSettings.SetGeolocationEnabled(true);
      webSettings.SetAppCacheEnabled(true);
      webSettings.SetGeolocationDatabasePath(FilesDir.Path);
      webSettings.SetNeedInitialFocus(false);
      webSettings.JavaScriptEnabled = true;
      webSettings.AllowContentAccess = true;
      webSettings.AllowFileAccessFromFileURLs = true;
      webSettings.AllowUniversalAccessFromFileURLs = true;
      webSettings.DomStorageEnabled = true;
      webSettings.DatabaseEnabled = true;
      webSettings.JavaScriptCanOpenWindowsAutomatically = true;

      var webViewClient = new MyWebViewClient();
      webview.SetWebViewClient(webViewClient);
      // The chrome client gets this activity as its CreationContext.
      webview.SetWebChromeClient(new MyWebChromeClient {
        CreationContext = this
      });

      // Called once directly to install the keyboard observer; no layout pass triggers it.
      OnGlobalLayout();

      // Focuses the output web view after 25 ms and hides the soft keyboard 50 ms later, so
      // opening the screen does not leave the keyboard up.
      RunOnUiThread(async () => {
        await Task.Delay(25);
        webview.RequestFocus();
        await Task.Delay(50);
        var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
        imm.HideSoftInputFromWindow(webview.WindowToken, HideSoftInputFlags.None);
      });

      // The banner loads only when both settings are true. Otherwise adView stays null, and the
      // margin code treats a null banner as zero height.
      if(WebShellSettings.ShowAds && WebShellSettings.InAppBillingsInited)
      {
        adView = FindViewById<AdView>(Resource.Id.adView);

        var adBuilder = new AdRequest.Builder();

        if(WebShellSettings.isEmulator()) {
          adBuilder.AddTestDevice("YOUR_TEST_DEVICE_ID");
        }

        var adRequest = adBuilder.Build();
        adView.LoadAd(adRequest);
      }

      // Starts in the console layout.
      webview.Visibility = ViewStates.Gone;
      txtConsole.Visibility = ViewStates.Visible;
      jsConsoleInputWebView.Visibility = ViewStates.Visible;
      jsConsoleInputWebView.Clickable = true;

      var webtouch = new OnTouchListener();
      webview.SetOnTouchListener(webtouch);

      // Tapping the output web view focuses the hidden field and forces the keyboard up, unless
      // the editor page handles input itself.
      webtouch.Click += (c, e) => {
        if(!WebShellSettings.AllowEditorToControlInput)
        {
          try {
            FocusOnEditorInputField(null, null);
            var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            imm.ShowSoftInput(txtEditorInput, ShowFlags.Forced);
          } catch {

          }
        }
      };

      // Visible but not focusable; FocusOnEditorInputField makes it focusable when input is
      // needed.
      txtEditorInput.Visibility = ViewStates.Visible;
      txtEditorInput.Focusable = false;
      txtEditorInput.FocusableInTouchMode = false;

      // After one second the banner has a measured height, so the output web view and the console
      // get a bottom margin of that height, or 0 without a banner. The editor is laid out again
      // 800 ms after that.
      webview.PostDelayed(() => {
        try {
          var lP = (RelativeLayout.LayoutParams)webview.LayoutParameters;
          lP.SetMargins(0, 0, 0, adView == null ? 0 : adView.Height);
          webview.LayoutParameters = lP;

          RunOnUiThread(async () => {
            await Task.Delay(800);
            jsConsoleInputWebView.EvaluateJavascript("(function() { editor.layout(); })();", null);
          });

          var lP2 = (RelativeLayout.LayoutParams)txtConsole.LayoutParameters;
          lP2.SetMargins(0, 0, 0, adView == null ? 0 : adView.Height);
          txtConsole.LayoutParameters = lP2;
        }
        catch
        {

        }
      }, 1000);
    }

    /// <summary>
    /// Chains two callbacks. The editor text comes back JSON-encoded, e.g. "\"1+1\"", and is
    /// stripped of its outer quotes and unescaped to 1+1. It then runs in the output web view, and
    /// its result, e.g. 2, is appended to the console. A null or "null" value at either hop ends
    /// the chain, and if unescaping fails the stripped text is used as it is.
    /// </summary>
    void EvalJs()
    {
      var valCalJs = new ValueCallback();
      var vc = new ValueCallback();

      vc.OnValueReceived += (sdr, e) => {
        if(e == null || e == "null" || e == "\"null\"") {
          return;
        }
        if(e.StartsWith("\""))
          e = e.Substring(1);
        if(e.EndsWith("\""))
          e = e.Substring(0, e.Length - 1);
        try {
          e = Regex.Unescape(e);
        } catch { }
        // Running the code in the output web view gives it that page's context; the result goes to
        // valCalJs.
        this.RunOnUiThread(() => webview.EvaluateJavascript(e, valCalJs));
      };

      valCalJs.OnValueReceived += (sdr, e) => {
        if(e == null || e == "null" || e == "\"null\"") {
          return;
        }
        if(e.StartsWith("\""))
          e = e.Substring(1);
        if(e.EndsWith("\""))
          e = e.Substring(0, e.Length - 1);
        try {
          e = Regex.Unescape(e);
        } catch { }
        // Each result goes on its own console line.
        txtConsole.Append(e + "\n");
      };

      jsConsoleInputWebView.EvaluateJavascript("(function() { return editor.getValue(); })();", vc);
    }

    /// <summary>
    /// When the field loses focus and the editor page does not control input, it is refocused after
    /// 225 ms. If it still lacks focus 225 ms later, there is one more attempt, so there are at
    /// most two.
    /// </summary>
    async void TxtEditorInput_FocusChange(object sender, View.FocusChangeEventArgs e) {
      if(!WebShellSettings.AllowEditorToControlInput && !e.HasFocus) {
        try {
          await Task.Delay(225);
          if(!txtEditorInput.HasFocus) {
            FocusOnEditorInputField(null, null);
            await Task.Delay(225);
            if(!txtEditorInput.HasFocus) {
              FocusOnEditorInputField(null, null);
            }
          }
        } catch {

        }
      }
    }

    void InitJsConsoleInputWebView() {
      var lP = (RelativeLayout.LayoutParams)jsConsoleInputWebView.LayoutParameters;
      // Height is 8% of the screen height, e.g. 2000 px gives 160 px; OnConfigurationChanged
      // repeats this after rotation.
      lP.Height = (int)(Resources.DisplayMetrics.HeightPixels * 0.08);
      jsConsoleInputWebView.LayoutParameters = lP;
      jsConsoleInputWebView.SetBackgroundColor(Color.Transparent);

      // Lays the editor out again 300 ms later, once the new height has taken effect.
      RunOnUiThread(async () => {
        try {
          await Task.Delay(300);
          jsConsoleInputWebView.EvaluateJavascript("(function() { editor.layout(); })();", null);
        } catch {

        }
      });

      if(WebShellSettings.EnableHardwareAcceleration)
        jsConsoleInputWebView.SetLayerType(LayerType.Hardware, null);
      else
        jsConsoleInputWebView.SetLayerType(LayerType.Software, null);

      try {
        jsConsoleInputWebView.Settings.CacheMode = Android.Webkit.CacheModes.Default;
      } catch {
      }
      jsConsoleInputWebView.Settings.SetNeedInitialFocus(false);
      jsConsoleInputWebView.Settings.SetGeolocationEnabled(true);
      jsConsoleInputWebView.Settings.SetAppCacheEnabled(true);
      jsConsoleInputWebView.Settings.SetGeolocationDatabasePath(FilesDir.Path);
      jsConsoleInputWebView.Settings.SetNeedInitialFocus(false);
      jsConsoleInputWebView.Settings.JavaScriptEnabled = true;
      jsConsoleInputWebView.Settings.AllowContentAccess = true;
      jsConsoleInputWebView.Settings.AllowFileAccessFromFileURLs = true;
      jsConsoleInputWebView.Settings.AllowUniversalAccessFromFileURLs = true;
      jsConsoleInputWebView.Settings.DomStorageEnabled = true;
      jsConsoleInputWebView.Settings.DatabaseEnabled = true;
      jsConsoleInputWebView.Settings.JavaScriptCanOpenWindowsAutomatically = true;

      var webViewClient = new MyWebViewClient();
      // InitEditor gives the editor element a fixed 5000px height. Once the page has loaded, this
      // sets it back to 100% and lays the editor out again, with a 250 ms delay.
      webViewClient.OnPageFinishedEvent += async (c,e) => {
        await Task.Delay(250);
        jsConsoleInputWebView.EvaluateJavascript("(function() { document.getElementById('editor').style.height='100%'; editor.layout(); })();", null);
      };
      jsConsoleInputWebView.SetWebViewClient(webViewClient);
      jsConsoleInputWebView.SetWebChromeClient(new WebChromeClient());

      // The interface must be added before InitEditor loads the page, because added interfaces
      // become visible to scripts only on the next page load. The same instance serves Ctrl+C, V
      // and X in DispatchKeyEvent.
      nativeInvoker = new NativeInvoker(this);
      jsConsoleInputWebView.AddJavascriptInterface(nativeInvoker, "Native");

      InitEditor(string.Empty);
    }

    /// <summary>
    /// Builds the options script by text substitution. A fontSizePt of 14 turns "10pt" into "14pt",
    /// and enableCodeCompletion false turns both autocompletion "true" values into "false". Without
    /// line wrapping, the editor is made three times the screen width, e.g. 1080 px gives 3240px,
    /// so long lines scroll horizontally.
    /// </summary>
    void SetEditorOptions(int fontSizePt, bool enableCodeCompletion)
    {
      RunOnUiThread(() => {
        try {
          var settings = "(function() { editor.setOptions({ fontSize: \"10pt\", ";
          settings = settings.Replace("10", fontSizePt.ToString());
          settings += "enableBasicAutocompletion: true, enableLiveAutocompletion: true,".Replace("true", enableCodeCompletion.ToString().ToLower());
          settings += "autoScrollEditorIntoView: false, maxLines: 10000, showPrintMargin: false,";
          settings += string.Format("wrap: {0},", WebShellSettings.EnableLineWrapping.ToString().ToLower());
          settings += string.Format("indentedSoftWrap: {0}", WebShellSettings.IndentedLineWrapping.ToString().ToLower());
          settings += "});";

          if(WebShellSettings.EnableLineWrapping)
            settings += "document.getElementById('editor').style.width='100%';";
          else
            settings += string.Format("document.getElementById('editor').style.width='{0}px';", Resources.DisplayMetrics.WidthPixels * 3);
          settings += "})();";

          jsConsoleInputWebView.EvaluateJavascript(settings, null);
        } catch(Exception)
        {
        }
      });
    }

    /// <summary>
    /// Swaps the theme name into the theme path, e.g. "github" gives "ace/theme/github".
    /// </summary>
    void SetEditorTheme(string theme) {
      RunOnUiThread(async () => {
        try {
          var settings = "(function() { editor.setTheme(\"ace/theme/monokai\"); })();";
          jsConsoleInputWebView.EvaluateJavascript(settings.Replace("monokai", theme), null);
        } catch {
        }
      });
    }

    /// <summary>
    /// Checks ignoreClick at three points separated by waits, so a flag raised meanwhile cancels
    /// the pass; each cancel clears the flag. A visible selection table also cancels it, and so
    /// does a field that already has focus.
    /// </summary>
    internal async void FocusOnEditorInputField(object sender, EventArgs e)
    {
      await Task.Delay(25);
      if(ignoreClick || selectWidgetVisible) {
        ignoreClick = false;
        return;
      }

      if(txtEditorInput.IsFocused)
        return;

      txtEditorInput.Focusable = true;
      txtEditorInput.FocusableInTouchMode = true;
      await Task.Delay(40);

      if(ignoreClick) {
        ignoreClick = false;
        return;
      }

      txtEditorInput.RequestFocus();
      var imm = (InputMethodManager)GetSystemService(InputMethodService);

      // Polls focus at most 10 times at 50 ms intervals, so the keyboard is forced after at most
      // 500 ms even if focus never arrives.
      for(int i = 0; !txtEditorInput.IsFocused && i < 10; i++)
        await Task.Delay(50);

      if(ignoreClick) {
        ignoreClick = false;
        return;
      }

      imm.ShowSoftInput(txtEditorInput, ShowFlags.Forced);

      // Replaces the 200-pixel, off-screen-margin parameters with a full-width, 1-pixel-high box
      // that has no margins.
      var layoutParamsEmptyView = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
      txtEditorInput.SetMinHeight(1);
      txtEditorInput.SetMaxHeight(1);
      txtEditorInput.LayoutParameters = layoutParamsEmptyView;
    }

    /// <summary>
    /// Showing the table also hides the keyboard after 125 ms. On that path the flag flips only
    /// after the wait.
    /// </summary>
    async void ToggleSelectBarVisibility()
    {
      if(selectWidgetVisible) {
        jsConsoleInputWebView.EvaluateJavascript("(function() { document.getElementById('selectTable').style.display='none'; })();", null);
      }
      else {
        jsConsoleInputWebView.EvaluateJavascript("(function() { document.getElementById('selectTable').style.display='inline'; })();", null);
        await Task.Delay(125);
        var imm = (InputMethodManager)GetSystemService(InputMethodService);
        imm.HideSoftInputFromWindow(txtEditorInput.WindowToken, HideSoftInputFlags.None);
      }
      selectWidgetVisible = !selectWidgetVisible;
    }

    /// <summary>
    /// The activity declares orientation and screen-size changes as handled, so it is not
    /// recreated. The editor height is recomputed here, and the page is rebuilt with its current
    /// text.
    /// </summary>
    public override void OnConfigurationChanged(Configuration newConfig)
    {
      base.OnConfigurationChanged(newConfig);

      var lP = (RelativeLayout.LayoutParams)jsConsoleInputWebView.LayoutParameters;
      lP.Height = (int)(Resources.DisplayMetrics.HeightPixels * 0.08);
      jsConsoleInputWebView.LayoutParameters = lP;

      ReinitEditor();
    }

    /// <summary>
    /// Maps an edit of the hidden field to one editor call. Any net shrink sends a single
    /// backspace(), however many characters went. Any growth inserts only the field's last
    /// character, e.g. typing "b" after "a" inserts 'b'. A newline calls onEnterPressed(). An
    /// equal-length replacement sends nothing.
    /// </summary>
    void TxtEditorInput_TextChanged(object sender, TextChangedEventArgs e)
    {
      var changeToBefore = e.AfterCount - e.BeforeCount;
      var lastChar = e.Text.LastOrDefault();

      if(changeToBefore < 0) {
        jsConsoleInputWebView.EvaluateJavascript("(function() { backspace(); })();", null);
      }
      else if(changeToBefore >= 1 || lastChar == '\n') {
        if(lastChar == '\n')
          jsConsoleInputWebView.EvaluateJavascript("(function() { onEnterPressed(); })();", null);
        else
        {
          // A single quote becomes \' and other characters go through Regex.Escape, e.g. a
          // backslash becomes two, which the JS literal reads back as one. When the editor page
          // does not control input, every character except a space also opens suggestions, and
          // each insert scrolls to the selection.
          var clickCommand = WebShellSettings.AllowEditorToControlInput ?
                             "(function() { insertText('" + (lastChar == '\'' ? "\\'" : Regex.Escape(lastChar.ToString())) + "'); })();" :
                             "(function() { var ch = '" + (lastChar == '\'' ? "\\'" : Regex.Escape(lastChar.ToString())) + "'; insertText(ch); if (ch != ' ') editor.getAction('editor.action.triggerSuggest').run(); editor.revealRange(editor.getSelection()); })();";

          jsConsoleInputWebView.EvaluateJavascript(clickCommand, null);
        }
      }
    }

    /// <summary>
    /// Reads the current text and rebuilds the page with it. A background loop requests the text up
    /// to three times, 3 s apart, and stops once the callback sets success. If every answer is
    /// null, the page is not rebuilt. An empty editor returns "\"\"", which strips to "" and still
    /// counts as success.
    /// </summary>
    public async void ReinitEditor() {
      bool success = false;
      var valCal = new ValueCallback();

      valCal.OnValueReceived += (sdr, e) => {
        if(e == null || e == "null" || e == "\"null\"") {
          return;
        }

        if(e.StartsWith("\""))
          e = e.Substring(1);
        if(e.EndsWith("\""))
          e = e.Substring(0, e.Length - 1);

        success = true;
        // Unescape turns JSON escapes back into characters, e.g. \n into a newline, before the
        // text is HTML-encoded into the page.
        InitEditor(Regex.Unescape(e));

        RunOnUiThread(async () => {
          try {
            await Task.Delay(300);
            jsConsoleInputWebView.EvaluateJavascript("(function() { editor.layout(); })();", null);
          } catch {
          }
        });
      };

      int tries = 0;

      await Task.Factory.StartNew(() => {
        while(!success && tries < 3) {
          RunOnUiThread(() => {
            jsConsoleInputWebView.EvaluateJavascript("(function() { return editor.getValue(); })();", valCal);
          });

          tries++;
          Task.Delay(3000).Wait();
        }
      });
    }

    /// <summary>
    /// Loads the index.html template and replaces exact marker substrings with the current
    /// settings; a marker missing from the template keeps its default. Font size 14 gives
    /// "fontSize: 14,", and the preference defaults are 10 and "vs-dark". The code is HTML-encoded
    /// into the hidden textarea, so "&lt;" becomes "&amp;lt;".
    /// </summary>
    void InitEditor(string code)
    {
      selectWidgetVisible = false;
      var editorPrefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);
      var editorFontSizePt = editorPrefs.GetInt("EditorFontSizePt", 10);
      var editorTheme = editorPrefs.GetString("EditorTheme", "vs-dark");

      // load the html file from Assets
      using(var reader = new StreamReader(Assets.Open("index.html"))) {
        var htmlString = reader.ReadToEnd();
        htmlString = htmlString.Replace("wrappingIndent: 'none', /* editor word wrap indent */",
                                        "wrappingIndent: 'none',".Replace("none", WebShellSettings.IndentedLineWrapping ? "indent" : "none"));
        htmlString = htmlString.Replace("wordWrap: 'off', /* editor word wrap */",
                                        "wordWrap: 'off',".Replace("off", WebShellSettings.EnableLineWrapping ? "on" : "off"));
        htmlString = htmlString.Replace("fontSize: 10, /* editor font size */", "fontSize: " + editorFontSizePt + ",");
        htmlString = htmlString.Replace("theme: 'vs-dark', /* editor theme */", "theme: '" + editorTheme + "',");
        htmlString = htmlString.Replace("<textarea id='textarea' style='display:none' readonly='readonly'></textarea>", string.Format("<textarea id='textarea' style='display:none' readonly='readonly'>{0}</textarea>", System.Net.WebUtility.HtmlEncode(code)));
        htmlString = htmlString.Replace("var allowEditorInputControl = false;", "var allowEditorInputControl = " + (WebShellSettings.AllowEditorToControlInput.ToString().ToLower()) + ";");
        htmlString = htmlString.Replace("<div id='editor' style='height: 100%'></div>", "<div id='editor' style='height: 5000px'></div>");
        // With the asset folder as base URL, relative script and style references in the page
        // resolve to bundled assets.
        jsConsoleInputWebView.LoadDataWithBaseURL("file:///android_asset/", htmlString, "text/html", "UTF-8", null);
      }
    }

    protected override void OnResume()
    {
      base.OnResume();
      Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

      RunOnUiThread(async () => {
        await Task.Delay(25);
        webview.RequestFocus();
        await Task.Delay(50);
        var imm = (InputMethodManager)GetSystemService(InputMethodService);
        imm.HideSoftInputFromWindow(webview.WindowToken, HideSoftInputFlags.None);
      });

      if(WebShellSettings.ShowAds && WebShellSettings.InAppBillingsInited)
      {
        // Reloads the banner only if more than 30 s have passed since LastDebugBannerUpdate, which
        // is kept in the shared settings.
        if(DateTime.UtcNow.Subtract(WebShellSettings.LastDebugBannerUpdate).TotalSeconds > 30) {
          WebShellSettings.LastDebugBannerUpdate = DateTime.UtcNow;

          var adBuilder = new AdRequest.Builder();

          if(WebShellSettings.isEmulator()) {
            adBuilder.AddTestDevice("YOUR_TEST_DEVICE_ID");
          }

          var adRequest = adBuilder.Build();
          adView.LoadAd(adRequest);
        }
      }

      // Each resume empties the console and makes it display-only; InputTypes.Null keeps the
      // keyboard from opening for it.
      DebugActivity.debugActivity.txtConsole.Text = string.Empty;

      DebugActivity.debugActivity.txtConsole.Focusable = false;
      DebugActivity.debugActivity.txtConsole.FocusableInTouchMode = false;
      DebugActivity.debugActivity.txtConsole.InputType = InputTypes.Null;
      DebugActivity.debugActivity.txtConsole.SetCursorVisible(false);
      DebugActivity.debugActivity.txtConsole.SetSingleLine(false);

      // The mode comes from the intent and defaults to output.
      consoleMode = Intent.GetBooleanExtra("ConsoleMode", false);

      if(consoleMode) {
        webview.Visibility = ViewStates.Gone;
        txtConsole.Visibility = ViewStates.Visible;
        jsConsoleInputWebView.Visibility = ViewStates.Visible;
        txtEditorInput.Visibility = ViewStates.Visible;
        txtEditorInput.Focusable = true;
        txtEditorInput.FocusableInTouchMode = true;
      }
      else {
        webview.Visibility = ViewStates.Visible;
        txtConsole.Visibility = ViewStates.Gone;
        jsConsoleInputWebView.Visibility = ViewStates.Gone;
        txtEditorInput.Visibility = ViewStates.Gone;
        txtEditorInput.Focusable = false;
        txtEditorInput.FocusableInTouchMode = false;
      }

      // An .html path is stored as lastPath, and a path of another type loads lastPath instead.
      // For example, app.js with a stored index.html loads index.html. Nothing loads unless the
      // file exists, and a page already showing that URL is reloaded rather than loaded again.
      if(this.Intent.GetBooleanExtra("Run", false))
      {
        if(string.IsNullOrWhiteSpace(path))
          path = Intent.GetStringExtra("Path");

        var editorPrefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);

        if(path != null && path.EndsWith(".html") && editorPrefs.GetString("lastPath", string.Empty) != path) {
          using(var editorPrefsEditor = editorPrefs.Edit()) {
            editorPrefsEditor.PutString("lastPath", path);
            editorPrefsEditor.Commit();
          }
        }

        lastPath = editorPrefs.GetString("lastPath", path);

        if(!string.IsNullOrWhiteSpace(path) && File.Exists(path))
        {
          var headers = new Dictionary<string, string>();

          if(webview.Url != path) {
            webview.ClearHistory();
            var loadPath = path.EndsWith(".html") ? path : lastPath;
            headers.Add("Content-Type", "text/html; charset=UTF-8");
            webview.LoadUrl("file:///" + loadPath, headers);
          }
          else
            webview.Reload();
        }
      }

      // Refreshes the menu so the console-only buttons match consoleMode.
      InvalidateOptionsMenu();
    }

    /// <summary>
    /// path must be set before calling. .html, .htm and .xhtml files are shown and remembered, and
    /// any other file is replaced by lastPath. The window title becomes the file name of the page
    /// actually loaded.
    /// </summary>
    public void LoadFile() 
    {
      var editorPrefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);
      lastPath = editorPrefs.GetString("lastPath", path);

      if(path.EndsWith(".html") || path.EndsWith(".htm") || path.EndsWith(".xhtml")) {
        if(editorPrefs.GetString("lastPath", string.Empty) != path) {
          lastPath = path;

          using(var editorPrefsEditor = editorPrefs.Edit()) {
            editorPrefsEditor.PutString("lastPath", lastPath);
            editorPrefsEditor.Commit();
          }
        }
      } else
        path = lastPath;

      var headers = new Dictionary<string, string>();

      if(webview.Url != path) {
        webview.ClearHistory();
        headers.Add("Content-Type", "text/html; charset=UTF-8");
        webview.LoadUrl("file:///" + path, headers);
      } else {
        webview.Reload();
        // History is also cleared after a reload, so Back leaves the page instead of stepping
        // inside it.
        webview.ClearHistory();
      }

      Title = System.IO.Path.GetFileName(path);
    }

    /// <summary>
    /// Picks icons for the light or dark theme, and shows the clear and evaluate buttons only in
    /// console mode.
    /// </summary>
    public override bool OnPrepareOptionsMenu(IMenu menu)
    {
      var btnClearConsole = menu.FindItem(Resource.Id.menu_debug_menu_action_clear_console);
      var btnEvalJs = menu.FindItem(Resource.Id.menu_debug_menu_action_evaljs);

      if(WebShellSettings.AppLightTheme) {
        btnClearConsole.SetIcon(Resource.Drawable.trash_icon);
        btnEvalJs.SetIcon(Resource.Drawable.media_play);
      } else {
        btnClearConsole.SetIcon(Resource.Drawable.trash_icon_white);
        btnEvalJs.SetIcon(Resource.Drawable.media_play_grey);
      }

      btnClearConsole.SetVisible(consoleMode);
      btnEvalJs.SetVisible(consoleMode);

      return base.OnPrepareOptionsMenu(menu);
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
      MenuInflater.Inflate(Resource.Menu.menu_debug, menu);
      return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      switch(item.ItemId)
      {
        case Resource.Id.menu_debug_menu_action_console:
          StartActivity(new Intent(this, typeof(CodeActivity)));
          break;
        case Resource.Id.menu_debug_menu_action_output:
          webview.Visibility = ViewStates.Visible;
          txtConsole.Visibility = ViewStates.Gone;
          jsConsoleInputWebView.Visibility = ViewStates.Gone;
          txtEditorInput.Visibility = ViewStates.Gone;
          txtEditorInput.Focusable = false;
          txtEditorInput.FocusableInTouchMode = false;
          consoleMode = false;
          InvalidateOptionsMenu();
          break;
        case Resource.Id.menu_debug_menu_action_console_mode:
          webview.Visibility = ViewStates.Gone;
          txtConsole.Visibility = ViewStates.Visible;
          jsConsoleInputWebView.Visibility = ViewStates.Visible;
          txtEditorInput.Visibility = ViewStates.Visible;
          txtEditorInput.Focusable = true;
          txtEditorInput.FocusableInTouchMode = true;
          consoleMode = true;
          InvalidateOptionsMenu();
          // Entering console mode rebuilds the editor page with its current text.
          ReinitEditor();
          break;
        case Resource.Id.menu_debug_menu_action_stop_exec:
          // Stopping closes this activity and the activity held in CodeActivity.codeActivity.
          Finish();
          CodeActivity.codeActivity.Finish();
          break;
        case Resource.Id.menu_debug_menu_action_evaljs:
          EvalJs();
          break;
        case Resource.Id.menu_debug_menu_action_clear_console:
          txtConsole.Text = string.Empty;
          break;
      }

      return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Back steps through the output page's history while it is shown; otherwise it opens
    /// CodeActivity.
    /// </summary>
    public override void OnBackPressed() 
    {
      if(webview.Visibility == ViewStates.Visible && webview.CanGoBack())
        webview.GoBack();
      else
        StartActivity(new Intent(this, typeof(CodeActivity)));
    }

    #region Keyboard Handling

    /// <summary>
    /// Only key-down events are intercepted, and handled ones return true so they never reach the
    /// focused view. Shift with an arrow extends the selection in the editor page. A plain arrow is
    /// re-sent to the output web view as a new key-down in either mode.
    /// </summary>
    public override bool DispatchKeyEvent(KeyEvent e)
    {
      if(e.Action == KeyEventActions.Down) {
        switch(e.KeyCode) {
          case Keycode.DpadUp:
            if(e.IsShiftPressed)
              jsConsoleInputWebView.EvaluateJavascript("(function() { selectUp();  })();", null);
            else
              webview.DispatchKeyEvent(new Android.Views.KeyEvent(KeyEventActions.Down, e.KeyCode));
            return true;
          case Keycode.DpadDown:
            if(e.IsShiftPressed)
              jsConsoleInputWebView.EvaluateJavascript("(function() { selectDown();  })();", null);
            else
              webview.DispatchKeyEvent(new Android.Views.KeyEvent(KeyEventActions.Down, e.KeyCode));
            return true;
          case Keycode.DpadLeft:
            if(e.IsShiftPressed)
              jsConsoleInputWebView.EvaluateJavascript("(function() { selectLeft();  })();", null);
            else
              webview.DispatchKeyEvent(new Android.Views.KeyEvent(KeyEventActions.Down, e.KeyCode));
            return true;
          case Keycode.DpadRight:
            if(e.IsShiftPressed)
              jsConsoleInputWebView.EvaluateJavascript("(function() { selectRight();  })();", null);
            else
              webview.DispatchKeyEvent(new Android.Views.KeyEvent(KeyEventActions.Down, e.KeyCode));
            return true;
          case Keycode.C:
            if(e.IsCtrlPressed) {
              nativeInvoker.CopySelection();
              return true;
            }
            break;
          case Keycode.V:
            if(e.IsCtrlPressed) {
              nativeInvoker.InsertAtCursor();
              return true;
            }
            break;
          case Keycode.X:
            if(e.IsCtrlPressed)
            {
              nativeInvoker.Cut();
              return true;
            }
            break;
          case Keycode.F1:
            StartActivity(new Intent(this, typeof(CodeActivity)));
            return true;
          case Keycode.Tab:
            // The escaped "\\t" reaches the JS literal as \t, which inserts a tab character.
            InsertSymbolAtCursor("\\t");
            // This is added to prevent normal tab behavior in the code editor.
            return true;
        }
      }

      // Other keys and key-up events dispatch normally, and typed text then reaches the editor
      // through the hidden field's TextChanged handler.
      return base.DispatchKeyEvent(e);
    }

    /// <summary>
    /// Escapes the symbol for a single-quoted JS literal, and drops a repeat of the same escaped
    /// symbol within 150 ms. For example, two Tab presses 100 ms apart insert one tab.
    /// </summary>
    public void InsertSymbolAtCursor(string symbol)
    {
      if(symbol == " ?") {
        symbol = "?";
      } else if(symbol == "'") {
        symbol = "\\'";
      } else if(symbol == "\\") {
        symbol = "\\\\";
      }

      if(!dicInAppKeyboardKeypressTime.ContainsKey(symbol))
        dicInAppKeyboardKeypressTime.Add(symbol, DateTime.UtcNow);
      else
      {
        if(DateTime.UtcNow.Subtract(dicInAppKeyboardKeypressTime[symbol]).TotalMilliseconds < 150)
          return;
      }

      dicInAppKeyboardKeypressTime[symbol] = DateTime.UtcNow;
      jsConsoleInputWebView.EvaluateJavascript("(function() { insertText('SYMBOL');  })();".Replace("SYMBOL", symbol), null);
    }

    #endregion

    #region Handle Keyboard Appearance/Disappearance

    /// <summary>
    /// Creates a new keyboard observer on the root layout and registers it; each call adds another
    /// observer. When the keyboard shows, the caret moves to the end of the hidden field, and the
    /// output web view's bottom margin becomes 5 px plus the banner height. When it hides, the
    /// margin becomes 1 px plus the banner height.
    /// </summary>
    public void OnGlobalLayout()
    {
      RelativeLayout layout = FindViewById<RelativeLayout>(Resource.Id.debug_layout_root);
      ViewObserver keyboardHeightProvider = new ViewObserver(layout);
      keyboardHeightProvider.OnKeyboardStateChanged += (sender, args) => {
        if(args.Shown) {
          RunOnUiThread(() => {
            try { //we always resize in here
              RunOnUiThread(async () => {
                txtEditorInput.SetSelection(txtEditorInput.Text.Length);


                if(!init)
                  return;

                await Task.Delay(920);//sometimes when we get inited webview unscrolls textarea?? thats why we run it again! IDK yet what causes it

                if(!WebShellSettings.AllowEditorToControlInput) {
                  // The added wait applies only when the editor page does not control input. After
                  // it, the hidden field is refocused unless the selection table is showing.
                  await Task.Delay(920);//sometimes when we get inited webview unscrolls textarea?? thats why we run it again! IDK yet what causes it

                  if(!selectWidgetVisible && txtEditorInput != null && !txtEditorInput.IsFocused) {
                    FocusOnEditorInputField(null, null); //when we en/check the always focus
                  }
                }
              });

              int paddingBottom = 5;
              if(WebShellSettings.ShowAds && adView != null)
                paddingBottom += adView.Height;

              var lP = (RelativeLayout.LayoutParams)webview.LayoutParameters;
              lP.SetMargins(0, 0, 0, paddingBottom);
              webview.LayoutParameters = lP;
            } catch(Exception) {
            }
          });
        }
        else {
          RunOnUiThread(() => {
            try {
              int paddingBottom = 1;
              if(WebShellSettings.ShowAds && adView != null)
                paddingBottom += adView.Height;

              var lP = (RelativeLayout.LayoutParams)webview.LayoutParameters;
              lP.SetMargins(0, 0, 0, paddingBottom);
              webview.LayoutParameters = lP;
            } catch(Exception) {
            }
          });
        }
      };

      layout.ViewTreeObserver.AddOnGlobalLayoutListener(keyboardHeightProvider);
    }

    #endregion
  }
}
