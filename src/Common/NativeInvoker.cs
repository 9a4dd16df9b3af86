/*
 * Bridge object whose exported methods the page in a WebView calls from JavaScript to reach native
 * features: the soft keyboard, the clipboard, file reading, selection moves in the page's editor,
 * cursor and scroll reporting, and loading code into the editor. Editor actions post their work to
 * the UI thread. They pick the WebView of whichever screen is current, the code screen or the
 * debug console, run a short script against the page's editor object, and receive any result
 * through ValueCallback. The cursor position, scroll offset, editing flag and the scroll and
 * code-load events are static, so all instances share them.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Newtonsoft.Json;
using WebShell.Activities;

namespace WebShell.Common
{
    public class NativeInvoker : Java.Lang.Object
    {
        /// <summary>
        /// Set only by the Activity constructor; OpenKeyboard and LoadCode call through it, so
        /// those methods need an instance built that way.
        /// </summary>
        public Activity context;
        /// <summary>
        /// Last row and column reported by the page through SetCursorPos, kept as the raw strings.
        /// </summary>
        public static string curRow;
        public static string curCol;
        /// <summary>
        /// Previous editor scroll offset, passed to OnScroll as the old value before it is
        /// replaced.
        /// </summary>
        static int scrollY = 0;

        /// <summary>
        /// Switched by the page through SetIsEditingText and SetIsNotEditingText; starts as true.
        /// </summary>
        internal static bool IsEditing = true;

        private string formId;
        DateTime lastRoslynCompletion;
        int keystrokes;

        public delegate void OnKeyEventHandler(object source, string key, string curLine);
        public event OnKeyEventHandler OnKeyPress;

        public delegate void OnScrollEventHandler(int oldY, int newY);
        public static event OnScrollEventHandler OnScroll;

        public delegate void OnCodeLoadEventHandler(string code);
        public static event OnCodeLoadEventHandler OnCodeLoad;

        /// <summary>
        /// Stores only the form id; context stays unset with this constructor.
        /// </summary>
        public NativeInvoker(string formId)
        {
            this.formId = formId;
        }

        public NativeInvoker(Activity context)
        {
            this.context = context;
        }

        /// <summary>
        /// Set editing to true
        /// </summary>
        [Export("SetIsEditingText")]
        [JavascriptInterface]
        public void SetIsEditingText()
        {
            IsEditing = true;
        }

        /// <summary>
        /// Set editing to false
        /// </summary>
        [Export("SetIsNotEditingText")]
        [JavascriptInterface]
        public void SetIsNotEditingText()
        {
            IsEditing = false;
        }

        /// <summary>
        /// Force open soft keyboard
        /// </summary>
        [Export("OpenKeyboard")]
        [JavascriptInterface]
        public void OpenKeyboard()
        {
            // The whole body sits inside a catch-all, so an error here reaches neither the page
            // nor the app.
            try
            {
                // When the editor controls input, it raises the keyboard itself on focus, so the
                // request here is skipped.
                if (WebShellSettings.AllowEditorToControlInput)
                    return; //Keyboard shown by editor on focus
                View view = null;

                // Picks the hidden input field of the screen this bridge belongs to and focuses it
                // before asking for the keyboard.
                if (context is CodeActivity)
                {
                    view = ((CodeActivity)context).txtEditorInput;
                    try
                    {
                        CodeActivity.codeActivity.FocusOnEditorInputField(null, null);
                    }
                    catch
                    {

                    }
                }
                else if (context is DebugActivity)
                {
                    view = ((DebugActivity)context).txtEditorInput;
                    try
                    {
                        DebugActivity.debugActivity.FocusOnEditorInputField(null, null);
                    }
                    catch
                    {

                    }
                }

                InputMethodManager inputMethodManager = (InputMethodManager)context.GetSystemService(Activity.InputMethodService);
                inputMethodManager.ShowSoftInput(view, ShowFlags.Forced);
            }
            catch { }
        }

        [Export("GetClipboardText")]
        [JavascriptInterface]
        public Java.Lang.String GetClipboardText()
        {
            try
            {
                // Returns the text of the first clip item; if there is no clip or any error
                // occurs, it returns an empty Java string instead of null.
                ClipboardManager cMan = (ClipboardManager)CodeActivity.codeActivity.GetSystemService(Context.ClipboardService);
                if (cMan.HasPrimaryClip)
                {
                    string sClipboardText = cMan.PrimaryClip.GetItemAt(0).Text;
                    return new Java.Lang.String(sClipboardText);
                }
            }
            catch { }
            return new Java.Lang.String();
        }

        [Export("ReadTextFile")]
        [JavascriptInterface]
        public Java.Lang.String ReadTextFile(Java.Lang.String filepath)
        {
            try
            {
                // Reads the whole file at the path the page supplies; a missing or unreadable file
                // also yields an empty string, so the page cannot tell it from an empty file.
                return new Java.Lang.String(System.IO.File.ReadAllText(filepath.ToString()));
            }
            catch { }
            return new Java.Lang.String();
        }

        [Export("Cut")]
        [JavascriptInterface]
        public void Cut()
        {
            // Bridge calls arrive off the UI thread, and WebView methods such as
            // EvaluateJavascript must run on it, so the work is posted there.
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    // The selected text arrives asynchronously in this callback; copying to the
                    // clipboard and deleting the text happen only after it fires.
                    ValueCallback valueCallback = new ValueCallback();
                    valueCallback.OnValueReceived += (sdr, args) =>
                    {
                        if (!string.IsNullOrWhiteSpace(args))
                            args = args.Trim();
                        // EvaluateJavascript returns its result JSON-encoded, so the surrounding
                        // quotes are stripped and the escapes undone: a selection of a, newline, b
                        // arrives as "a\nb" and becomes two lines again.
                        if (args.StartsWith("\""))
                            args = args.Substring(1);
                        if (args.EndsWith("\""))
                            args = args.Substring(0, args.Length - 1);
                        string val = System.Text.RegularExpressions.Regex.Unescape(args);
                        //Cut to clipboard
                        ClipboardManager cman = (ClipboardManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService(Context.ClipboardService);
                        // The text serves as both the clip label and the clip content.
                        ClipData cData = ClipData.NewPlainText(val, val);
                        Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, "Cut selection to clipboard", ToastLength.Short).Show();
                        cman.PrimaryClip = cData;

                        //Remove selection
                        if (val.Length > 0)
                        {
                            // The editor's backspace command is sent only after a non-empty
                            // selection, so cutting nothing leaves the text untouched.
                            CodeActivity.codeActivity.RunOnUiThread(() =>
                            {
                                // The target screen is chosen again inside the posted action,
                                // using whichever activity is current at that moment.
                                if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                                {
                                    CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.execCommand('backspace'); })();", null);
                                }
                                else
                                {
                                    DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { editor.execCommand('backspace'); })();", null);
                                }
                            });
                        }
                    };

                    // The current activity decides which WebView is queried: the code screen's
                    // editor or the debug console's input.
                    if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                    {
                        CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { return editor.session.doc.getTextRange(editor.selection.getRange()); })();", valueCallback);
                    }
                    else
                    {
                        DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { return editor.session.doc.getTextRange(editor.selection.getRange()); })();", valueCallback);
                    }
                }
                catch { }
            });
        }

        [Export("IgnoreWebViewClick")]
        [JavascriptInterface]
        public void IgnoreWebViewClick()
        {
            if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
            {
                // Marks the next click as ignored on the current screen: the code screen, or
                // otherwise the debug console.
                CodeActivity.codeActivity.ignoreClick = true;
            }
            else
            {
                DebugActivity.debugActivity.ignoreClick = true;
            }
        }

        [Export("CopySelection")]
        [JavascriptInterface]
        public void CopySelection()
        {
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    // Uses the same selection fetch and unquoting as Cut, but the text is only
                    // copied and never removed.
                    ValueCallback valueCallback = new ValueCallback();
                    valueCallback.OnValueReceived += (sdr, args) =>
                    {
                        if (!string.IsNullOrWhiteSpace(args))
                            args = args.Trim();
                        if (args.StartsWith("\""))
                            args = args.Substring(1);
                        if (args.EndsWith("\""))
                            args = args.Substring(0, args.Length - 1);
                        string val = System.Text.RegularExpressions.Regex.Unescape(args);
                        //Copy to clipboard
                        ClipboardManager cman = (ClipboardManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService(Context.ClipboardService);
                        ClipData cData = ClipData.NewPlainText(val, val);
                        Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, "Copied selection to clipboard", ToastLength.Short).Show();
                        cman.PrimaryClip = cData;
                    };

                    if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                    {
                        CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { return editor.session.doc.getTextRange(editor.selection.getRange()); })();", valueCallback);
                    }
                    else
                    {
                        DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { return editor.session.doc.getTextRange(editor.selection.getRange()); })();", valueCallback);
                    }
                }
                catch { }
            });
        }

        [Export("InsertAtCursor")]
        [JavascriptInterface]
        public void InsertAtCursor()
        {
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    ClipboardManager cMan = (ClipboardManager)CodeActivity.codeActivity.GetSystemService(Context.ClipboardService);
                    if (cMan.HasPrimaryClip)
                    {
                        string sClipboardText = cMan.PrimaryClip.GetItemAt(0).Text;
                        // JsonConvert.ToString wraps the clipboard text as a quoted, escaped
                        // string literal, so quotes and newlines cannot break the script: a"b
                        // becomes "a\"b". The statement then replaces FUNC in the wrapper
                        // function. If there is no primary clip, nothing is inserted.
                        string sInjected = string.Format("editor.session.insert(editor.getCursorPosition(), {0});", JsonConvert.ToString(sClipboardText));
                        if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                        {
                            CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { FUNC  })();".Replace("FUNC", sInjected), null);
                        }
                        else
                        {
                            DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { FUNC  })();".Replace("FUNC", sInjected), null);
                        }
                    }
                }
                catch { }
            });
        }

        [Export("SelectUp")]
        [JavascriptInterface]
        public void SelectUp()
        {
            // Extends the selection one line up in the current screen's editor; SelectDown,
            // SelectLeft and SelectRight follow the same pattern in their own directions.
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                    {
                        CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.selection.selectUp();  })();", null);
                    }
                    else
                    {
                        DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { editor.selection.selectUp();  })();", null);
                    }
                }
                catch { }
            });
        }

        [Export("SelectDown")]
        [JavascriptInterface]
        public void SelectDown()
        {
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                    {
                        CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.selection.selectDown();  })();", null);
                    }
                    else
                    {
                        DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { editor.selection.selectDown();  })();", null);
                    }
                }
                catch { }
            });
        }

        [Export("SelectLeft")]
        [JavascriptInterface]
        public void SelectLeft()
        {
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                    {
                        CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.selection.selectLeft();  })();", null);
                    }
                    else
                    {
                        DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { editor.selection.selectLeft();  })();", null);
                    }
                }
                catch { }
            });
        }

        [Export("SelectRight")]
        [JavascriptInterface]
        public void SelectRight()
        {
            CodeActivity.codeActivity.RunOnUiThread(() =>
            {
                try
                {
                    if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is CodeActivity)
                    {
                        CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.selection.selectRight();  })();", null);
                    }
                    else
                    {
                        DebugActivity.debugActivity.jsConsoleInputWebView.EvaluateJavascript("(function() { editor.selection.selectRight();  })();", null);
                    }
                }
                catch { }
            });
        }

        [Export("SetCursorPos")]
        [JavascriptInterface]
        public void SetCursorPos(Java.Lang.String row, Java.Lang.String col)
        {
            try
            {
                // Both values are kept as strings; a null col throws after curRow has been
                // updated, leaving curCol unchanged.
                curRow = row.ToString();
                curCol = col.ToString();
            }
            catch
            {

            }
        }

        [Export("SetEditorScrollTop")]
        [JavascriptInterface]
        public void SetEditorScrollTop(Java.Lang.String top)
        {
            try
            {
                // Subscribers receive the old and new offsets before the stored value changes:
                // with scrollY at 0 and top "120", OnScroll(0, 120) fires and scrollY becomes 120.
                // A value that does not parse as an integer is ignored, and scrollY keeps its
                // value.
                int topPos = int.Parse(top.ToString());
                //notify subscribers of scroll event
                if (OnScroll != null)
                {
                    OnScroll(scrollY, topPos);
                }
                scrollY = topPos;
            }
            catch { }
        }

        [Export("LoadCode")]
        [JavascriptInterface]
        public void LoadCode(Java.Lang.String code)
        {
            // Nothing happens, not even the dialog, unless something has subscribed to OnCodeLoad.
            if (OnCodeLoad != null)
            {
                // Requires the Activity constructor, because the dialog is built on context and
                // that activity is finished afterwards.
                context.RunOnUiThread(() =>
                {
                    Android.Support.V7.App.AlertDialog.Builder dialog = new Android.Support.V7.App.AlertDialog.Builder(context);
                    dialog.SetMessage("Load code in editor?");
                    dialog.SetCancelable(true);
                    dialog.SetPositiveButton("Yes", delegate
                    {
                        string val = code.ToString();
                        // The code may arrive wrapped in quotes; they are stripped before the
                        // lines are scanned.
                        if (val.StartsWith("\""))
                            val = val.Substring(1);
                        if (val.EndsWith("\""))
                            val = val.Substring(0, val.Length - 1);
                        string[] lines = val.Split('\n');
                        // Only the first line that contains both "Main(" and "void" is replaced by
                        // a parameterless public static Main indented six spaces, keeping an
                        // opening brace if the line had one. For example, "static void
                        // Main(string[] args) {" becomes "      public static void Main() {", and
                        // anything after the brace on that line is dropped.
                        for (int i=0; i<lines.Length; i++)
                        {
                            if (lines[i].Contains("Main(") && lines[i].Contains("void"))
                            {
                                string newStr = "      public static void Main()";
                                if (lines[i].Contains("{"))
                                {
                                    newStr += " {";
                                }
                                lines[i] = newStr;
                                break;
                            }
                        }
                        val = string.Join("\n", lines);

                        // Hands the rewritten code to subscribers, then closes the calling
                        // activity.
                        OnCodeLoad(val);
                        context.Finish();
                    });
                    dialog.SetNegativeButton("No", delegate
                    {
                        //do nothing
                    });
                    dialog.Show();
                });
            }
        }
    }
}
