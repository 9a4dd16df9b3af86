/*
 * Checks the editor screen end to end through the phone's command language: the settings it starts
 * with, the hidden input that typing goes through, the quick bar, saving, save on exit, turning
 * the phone and Exit. Results are read from the screen dump, from Monaco's page through click
 * selectors, and from the example's index.html on disk. Each test begins past the tips dialog with
 * the cursor at the start of the file, so typed text becomes a prefix of the original.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WebShell.Tests
{
    /// <summary>The editor screen: what it shows, typing, the quick bar, saving, turning the phone and Exit.</summary>
    public class EditorTests
    {
        [Fact]
        public void ShowsTheFileWithTheSettingsTheme_FontSizeAndWrapping()
        {
            using var phone = new PhoneSession().StartEditor();
            // The defaults are the dark theme, a 12 px font and no wrapping, so the wrap=on click
            // must fail here.
            phone.Ok("click .monaco-editor.vs-dark");
            phone.Ok("click .view-lines[style*='font-size: 12px']");
            Assert.Contains("error: ", phone.Send("click .inputarea[wrap=on]"));

            phone.Ok("menu menuSettings");
            // Theme index 0 gives Monaco's light vs class, as the click after leaving settings
            // expects.
            phone.Ok("select spnEditorTheme 0");
            phone.Ok("check chkEnableLineWrapping");
            phone.Ok("progress sldEditorFontSizePt 16");
            phone.Ok("back");
            // Leaving settings after a font size change re-inits the editor with the new settings.
            phone.UntilOk("click .monaco-editor.vs .view-lines[style*='font-size: 16px']");
            phone.Ok("click .inputarea[wrap=on]");
            phone.Ok("click .view-lines ::-p-text(textSetter.js)");
        }

        [Fact]
        public void TypingGoesThroughTheHiddenInputIntoTheEditor_AndSaveWritesIt()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            var original = File.ReadAllText(index);
            Assert.Contains("keyboard: shown for txtEditorInput", phone.Ok("show"));
            // The \n in the command arrives as a line break. Del is Android's backspace key, so it
            // removes the c, and the saved text is ab, a line break, then the original.
            phone.Ok("type ab\\nc");
            phone.Ok("key Del");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "ab\n" + original);
            phone.Until("log: toast: 'index.html' saved");

            // Menu save writes the file just as Ctrl+S does, and the d follows the line break
            // where the cursor stayed.
            phone.Ok("type d");
            phone.Ok("menu menuSave");
            phone.FileUntil(index, t => t == "ab\nd" + original);

            // A file that cannot be written: the error is shown, and the app goes on.
            Process.Start("chattr", new[] { "+i", index }).WaitForExit();
            // chattr +i makes the file immutable, so the write fails and an Error dialog shows a
            // denied message. The finally clears the flag even when an assertion fails, so the
            // file can still be changed or removed afterwards.
            try
            {
                phone.Ok("type e");
                phone.Ok("key S ctrl");
                Assert.Contains("denied", phone.Until("dialog: \"Error\""));
                phone.Ok("dialog positive");
            }
            finally
            {
                Process.Start("chattr", new[] { "-i", index }).WaitForExit();
            }
        }

        [Fact]
        public void TheInputConnectionRadiosSetWhatTheKeyboardIsAskedFor()
        {
            using var phone = new PhoneSession().StartEditor();
            // The IME options are the same for all three connection settings; only the input type
            // flags change.
            const string ime = "; ime NoExtractUi, NoEnterAction)";
            phone.Until("keyboard: shown for txtEditorInput (input type ClassText, TextVariationVisiblePassword, TextFlagNoSuggestions" + ime);
            phone.Ok("menu menuSettings");
            // Each radio takes effect when settings is left, and the keyboard is then shown again
            // with the new input type.
            phone.Ok("check radDefaultCon");
            phone.Ok("back");
            phone.Until("keyboard: shown for txtEditorInput (input type TextVariationVisiblePassword, TextFlagNoSuggestions" + ime);
            phone.Ok("menu menuSettings");
            phone.Ok("check radUseUnmodifiedInputConnection");
            phone.Ok("back");
            phone.Until("keyboard: shown for txtEditorInput (input type ClassText, TextFlagMultiLine, TextFlagNoSuggestions" + ime);
            // Typing still reaches the file with the unmodified input connection.
            phone.Ok("type q");
            phone.Ok("key S ctrl");
            phone.FileUntil(Path.Combine(phone.Example, "index.html"), t => t.StartsWith("q<html>"));
        }

        [Fact]
        public void QuickBarShowsWithTheKeyboard_InsertsItsSymbol_AndTakesTheUsersSymbols()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            var original = File.ReadAllText(index);
            // Quick bar buttons show their symbol padded by two spaces on each side.
            phone.Until(s => s.Contains("HorizontalScrollView horScrollQuickBar") && s.Contains("Button \"  ;  \""));
            phone.Ok("tap ;");
            phone.Ok("wait 300");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == ";" + original);

            // The keyboard goes down for the select bar: the quick bar goes with it.
            phone.Ok("menu menuSelect");
            phone.Until(s => s.Contains("keyboard: hidden") && !s.Contains("horScrollQuickBar"));

            phone.Ok("menu menuSettings");
            phone.Ok("tap Edit quick bar symbols");
            Assert.Contains("dialog: \"End of line separated symbols\"", phone.Ok("show"));
            // The dialog takes one symbol per line, so @ and ~ replace the default set and the ;
            // button must be gone.
            phone.Ok("text EditText @\\n~");
            phone.Ok("dialog positive");
            phone.Ok("back");
            var screen = phone.Until("Button \"  ~  \"");
            Assert.Contains("Button \"  @  \"", screen);
            Assert.DoesNotContain("Button \"  ;  \"", screen);
        }

        [Fact]
        public void LeavingTheEditorSavesWhenSaveOnExitIsOn()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            var original = File.ReadAllText(index);
            phone.Ok("type x");
            phone.Ok("menu menuSettings");
            // Opening settings has already saved the x, so leaving the editor saves before the box
            // below is touched.
            phone.FileUntil(index, t => t == "x" + original);

            // Because leaving saved before, this check turns save on exit off, and the y typed
            // later must not reach the file.
            phone.Ok("check chkSaveOnExit");
            phone.Ok("back");
            phone.Until("activity: CodeActivity");
            phone.Ok("wait 11000");
            phone.Ok("type y");
            phone.Ok("menu menuSettings");
            // A file that must stay unchanged cannot be polled for, so a fixed wait gives any save
            // time to land before the single read.
            phone.Ok("wait 2000");
            Assert.Equal("x" + original, File.ReadAllText(index));
        }

        [Fact]
        public void TurningThePhoneReinitsTheEditorWithTheSavedText_AndExitClosesTheApp()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            phone.Ok("type rotated");
            // Turning the phone writes the typed text to the file before the editor is made anew.
            phone.Ok("rotate");
            phone.FileUntil(index, t => t.StartsWith("rotated<html>"));
            // The editor is made anew from the saved text: its cursor is back at the start.
            phone.Ok("wait 3000");
            phone.Ok("type !");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t.StartsWith("!rotated<html>"));

            // Exit ends the whole app, and the phone reports this in the command's output.
            Assert.Contains("the app has ended", phone.Ok("menu menuExit"));
        }
    }
}
