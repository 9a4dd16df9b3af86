/*
 * Checks the settings screen by flipping every option, leaving, reopening and comparing the two
 * screen texts line by line. It also covers the quick bar symbol and font size dialogs, the
 * support mail intent and the links on the about page. Results are read from the text returned by
 * the session's show and Until calls and from its log.
 */
using System.Linq;
using Xunit;

namespace WebShell.Tests
{
    /// <summary>The settings screen: every option stored and shown again, the quick bar options, support mail and about.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Check boxes the first test toggles; each must show the opposite of its starting state
        /// after reopening, whatever that state was.
        /// </summary>
        static readonly string[] checkBoxes =
        {
            "chkAllowEditorToControlInput", "chkAppLightTheme", "chkEnableQuickBar", "chkAlignAutoCompleteToLeft", "chkAlignAutoCompleteToTop",
            "chkEnableLineWrapping", "chkIndentedLineWrapping", "chkShowUndoAndRedoAsIcons", "chkHideActionBarOnScrollDown",
            "chkHideBottomBarOnEditor", "chkEnableHardwareAcceleration", "chkSaveOnExit",
        };

        /// <summary>
        /// Takes the first screen line holding the id with a space on each side, so an id cannot
        /// match a longer id that begins with it; First throws when the id is absent, failing the
        /// test.
        /// </summary>
        static string State(string screen, string id)
            => screen.Split('\n').First(l => l.Contains(" " + id + " ")).Trim();

        [Fact]
        public void EveryOptionIsStoredAndShownWhenTheScreenIsOpenedAnew()
        {
            using var phone = new PhoneSession().StartEditor();
            phone.Ok("menu menuSettings");
            var before = phone.Until("activity: SettingsActivity");
            // Default radio choice, recorded before anything is changed.
            Assert.Contains("RadioButton radAlternateCon \"Alternative input connection\" checked", before);
            foreach (var id in checkBoxes) phone.Ok("check " + id);
            phone.Ok("check radUseUnmodifiedInputConnection");
            phone.Ok("select spnOrientation 2");
            phone.Ok("select spnEditorTheme 0");
            phone.Ok("progress sldEditorFontSizePt 1");
            var changed = phone.Ok("show");
            // The command's argument 1 shows as progress 3 and 3pt, so the displayed value is not
            // the raw argument; the reopened screen must show the same 3/20.
            Assert.Contains("SeekBar sldEditorFontSizePt progress 3/20", changed);
            Assert.Contains("TextView txtEditorFontSizePt \"Editor font size 3pt\"", changed);
            Assert.Contains("RadioButton radAlternateCon \"Alternative input connection\" unchecked", changed);
            phone.Ok("back");
            phone.Until("activity: CodeActivity");

            phone.Ok("menu menuSettings");
            var after = phone.Until("activity: SettingsActivity");
            foreach (var id in checkBoxes)
                Assert.NotEqual(State(before, id).EndsWith(" checked"), State(after, id).EndsWith(" checked"));
            Assert.Contains("RadioButton radUseUnmodifiedInputConnection \"Unmodified input connection\" checked", after);
            // Choosing the unmodified connection leaves the other radios in the group unchecked.
            Assert.Contains("RadioButton radDefaultCon \"Default input connection\" unchecked", after);
            Assert.Contains("Spinner spnOrientation selected 2 \"Landscape\"", after);
            Assert.Contains("Spinner spnEditorTheme selected 0 \"vs\"", after);
            Assert.Contains("SeekBar sldEditorFontSizePt progress 3/20", after);
        }

        [Fact]
        public void QuickBarSymbolsAreSavedAndReset_AndTheFontMultiplierStaysWithinItsRange()
        {
            using var phone = new PhoneSession().StartEditor();
            phone.Ok("menu menuSettings");
            phone.Ok("tap Edit quick bar symbols");
            // Save keeps the entered symbols, and the neutral button resets them to the default
            // list, which starts with braces and a parenthesis.
            Assert.Contains("[positive: Save] [negative: Cancel] [neutral: Reset to dafaults]", phone.Ok("show"));
            phone.Ok("text EditText @\\n~");
            phone.Ok("dialog positive");
            phone.Ok("tap Edit quick bar symbols");
            Assert.Contains("EditText \"@\\n~\"", phone.Ok("show"));
            phone.Ok("dialog neutral");
            phone.Ok("tap Edit quick bar symbols");
            Assert.Contains("EditText \"{\\n}\\n(", phone.Ok("show"));
            phone.Ok("dialog negative");

            phone.Ok("tap Quick bar font size");
            Assert.Contains("TextView \"Quick bar font size multiplier: 1.25\"", phone.Ok("show"));
            // Progress 10 shows multiplier 0.5. Progress 300 is then saved, and reopening the
            // dialog must show 3.
            phone.Ok("progress SeekBar 10");
            Assert.Contains("TextView \"Quick bar font size multiplier: 0.5\"", phone.Ok("show"));
            phone.Ok("progress SeekBar 300");
            phone.Ok("dialog positive");
            phone.Ok("tap Quick bar font size");
            Assert.Contains("TextView \"Quick bar font size multiplier: 3\"", phone.Ok("show"));
        }

        [Fact]
        public void EmailSupportSendsTheVersionAndAboutShowsTheCredits()
        {
            using var phone = new PhoneSession().StartEditor();
            phone.Ok("menu menuSettings");
            phone.Ok("tap Email support");
            phone.Ok("show");
            // The mail is checked through the session log: a chooser wrapping a SEND of type
            // message/rfc822 whose subject carries the app name and version.
            Assert.Contains(phone.Log, l => l.StartsWith("intent: action=android.intent.action.CHOOSER")
                && l.Contains("action=android.intent.action.SEND type=message/rfc822")
                && l.Contains("android.intent.extra.SUBJECT=Web Shell (1.0, 29)"));

            phone.Ok("tap About");
            // Each credit link must move the About WebView to its external url, and back must
            // return it to the asset page; a final back leaves About for settings.
            phone.Until(s => s.Contains("activity: AboutActivity \"About\"") && s.Contains("WebView webview url file:///android_asset/"));
            phone.UntilOk("click ::-p-text(Monaco Editor)");
            phone.Until("url https://github.com/Microsoft/monaco-editor");
            phone.Ok("back");
            phone.Until("url file:///android_asset/");
            phone.UntilOk("click ::-p-text(Smashicons)");
            phone.Until("url https://www.flaticon.com/authors/smashicons");
            phone.Ok("back");
            phone.Until("url file:///android_asset/");
            phone.Ok("back");
            phone.Until("activity: SettingsActivity");
        }
    }
}
