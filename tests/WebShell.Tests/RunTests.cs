/*
 * Drives an editor session through typed commands to check that running a page saves it and opens
 * the debug screen, that the JavaScript console evaluates code against the loaded page, and that a
 * page alert opens a dialog. Each test starts its own session and disposes it with using. Every
 * step relies on the screen the previous step reached, so the order of commands within a test
 * matters.
 */
using System.IO;
using Xunit;

namespace WebShell.Tests
{
    /// <summary>Run and the debug screen: the page, its console, evaluating JavaScript, alerts.</summary>
    public class RunTests
    {
        /// <summary>
        /// Only the file url prefix of the debug WebView is asserted; the page path is matched
        /// separately in the same screen text.
        /// </summary>
        const string Page = "url file:///";

        [Fact]
        public void RunSavesAndShowsThePage_ItsConsoleAndEvaluatedJavaScript()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            // Read before editing so the saved file can be compared with the typed marker
            // prepended to this unchanged text.
            var original = File.ReadAllText(index);
            phone.Ok("type <!-- run -->");
            phone.Ok("menu menuRun");
            var screen = phone.Until(s => s.Contains("activity: DebugActivity \"index.html\"") && s.Contains("hello_world/index.html"));
            Assert.Contains("WebView webview " + Page, screen);
            // Running must have saved the buffer: the comment was typed at the start of the file,
            // so the file must equal the marker followed by the original.
            phone.FileUntil(index, t => t == "<!-- run -->" + original);

            phone.Ok("menu menu_debug_menu_action_console_mode");
            phone.Until("MyWebView consoleJsWebView url file:///android_asset/");
            phone.UntilOk("click #editor .view-lines");
            phone.Until("EditorInputEditText editorInput focused");
            // The input becomes a quoted literal holding a Tab, joined with the page's hello
            // element; the output "&lt;", a tab and "Hello world" shows the code ran against the
            // loaded page.
            phone.Ok("type '&lt;");
            phone.Ok("key Tab");
            phone.Ok("type '+document.getElementById(\"hello\").innerHTML");
            phone.Ok("wait 500");
            phone.Ok("menu menu_debug_menu_action_evaljs");
            phone.Until("EditText debugOutput \"&lt;\tHello world\\n\"");
            phone.Ok("menu menu_debug_menu_action_clear_console");
            // Carriage returns are stripped so the now empty output line can be matched by its
            // trailing newline alone.
            Assert.Contains("EditText debugOutput\n", phone.Ok("show").Replace("\r", ""));

            phone.Ok("menu menu_debug_menu_action_output");
            // The button is clicked while the page output is shown; the console then holds the
            // text the click produced.
            phone.Ok("click button");
            phone.Ok("menu menu_debug_menu_action_console_mode");
            phone.Until("EditText debugOutput \"Button clicked\\n\"");

            phone.Ok("menu menu_debug_menu_action_console");
            phone.Until("activity: CodeActivity \"index.html\"");
            // F2 on the code screen returns to the debug screen, where stopping execution ends the
            // app.
            phone.Ok("key F2");
            phone.Until("activity: DebugActivity");
            Assert.Contains("the app has ended", phone.Ok("menu menu_debug_menu_action_stop_exec"));
        }

        [Fact]
        public void RunningAStyleSheetShowsTheLastPage_AndRunWorksTwiceInARow()
        {
            using var phone = new PhoneSession().StartEditor();
            // F5 runs from the keyboard. Running later from the stylesheet must still open
            // index.html and show a working page with a clickable button.
            phone.Ok("key F5");
            phone.Until("hello_world/index.html");
            phone.Ok("back");
            phone.Until("activity: CodeActivity \"index.html\"");
            phone.Ok("drawer");
            phone.Ok("tap styles.css");
            phone.Until("activity: CodeActivity \"styles.css\"");
            phone.Ok("menu menuRun");
            phone.Until(s => s.Contains("activity: DebugActivity \"index.html\"") && s.Contains("hello_world/index.html"));
            phone.UntilOk("click button");
        }

        [Fact]
        public void AlertShowsADialog()
        {
            using var phone = new PhoneSession().StartEditor();
            // A page whose only content is an alert call; accepting the dialog must leave no
            // dialog on screen.
            File.WriteAllText(Path.Combine(phone.Example, "alert.html"), "<script>alert('hi from the page')</script>");
            phone.Ok("drawer");
            phone.Item("ListView", "alert.html");
            phone.Until("activity: CodeActivity \"alert.html\"");
            phone.Ok("menu menuRun");
            Assert.Contains("[positive: OK]", phone.Until("dialog: message \"hi from the page\""));
            phone.Ok("dialog positive");
            Assert.DoesNotContain("dialog:", phone.Ok("show"));
        }
    }
}
