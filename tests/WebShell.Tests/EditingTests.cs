/*
 * Drives the editor through the phone's command language and proves most edits by the text
 * index.html holds on disk after a save, not by the screen. Each test starts a fresh session past
 * the tips dialog with the cursor at the start of the file. Every expected text is therefore a
 * prefix put before the original content, which is read before any edit.
 */
using System.IO;
using Xunit;

namespace WebShell.Tests
{
    /// <summary>Copy, paste, undo, redo, find, replace, the select bar, hardware keys and hiding the action bar.</summary>
    public class EditingTests
    {
        [Fact]
        public void CopyAndPasteCode_UndoAndRedo()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            var original = File.ReadAllText(index);
            // The u is typed and undone at once. The next save expects only v in front, which
            // proves undo took the u out.
            phone.Ok("type u");
            phone.Ok("menu menuUndo");
            phone.Ok("type v");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "v" + original);
            // Undo then redo brings the v back, so the w lands after it, giving vw followed by the
            // original.
            phone.Ok("menu menuUndo");
            phone.Ok("menu menuRedo");
            phone.Ok("type w");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "vw" + original);

            phone.Ok("menu menuCopy");
            phone.Until("log: toast: Copied to clipboard");
            phone.Ok("clip <p>from another app</p>");
            // The saved file ends up as the clipboard text alone, so none of the earlier content
            // survives this paste. The click below waits for the pasted words to render before
            // saving.
            phone.Ok("menu menuPaste");
            phone.UntilOk("click .view-lines ::-p-text(another)");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "<p>from another app</p>");
        }

        [Fact]
        public void FindAndReplaceOpenTheFindWidget()
        {
            using var phone = new PhoneSession().StartEditor();
            phone.Ok("menu menuFind");
            phone.UntilOk("click .find-widget.visible .input");
            phone.Ok("tap webview");
            phone.Ok("type rounded");
            phone.UntilOk("click .currentFindMatch");
            phone.Ok("menu menuReplace");
            phone.UntilOk("click .find-widget.visible.replaceToggled");
        }

        [Fact]
        public void SelectBarAndShiftArrowsSelect_CtrlCXVCopyCutPaste_TabInserts()
        {
            using var phone = new PhoneSession().StartEditor();
            var index = Path.Combine(phone.Example, "index.html");
            var original = File.ReadAllText(index);
            // Six shift+right presses select the first six characters, the <html> tag, as the
            // later Substring(6) assumes. Ctrl+X cuts them, Tab puts a tab at the cursor and
            // Ctrl+V puts the tag back, which gives a tab before the original.
            for (int i = 0; i < 6; i++) phone.Ok("key DpadRight shift");
            phone.Ok("key X ctrl");
            phone.Until("log: toast: Cut selection to clipboard");
            phone.Ok("key Tab");
            phone.Ok("key V ctrl");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "\t" + original);

            phone.Ok("menu menuSelect");
            phone.Until("keyboard: hidden");
            // After the paste the cursor follows <html>, so selectLeft takes the > alone. Cutting
            // it saves a tab, <html and the rest from index 6, and pasting restores a tab plus the
            // original.
            phone.Ok("click #selectLeft");
            phone.Ok("click #selectCopy");
            phone.Until("log: toast: Copied selection to clipboard");
            phone.Ok("click #selectCut");
            phone.Until("log: toast: Cut selection to clipboard");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "\t<html" + original.Substring(6));
            phone.Ok("click #selectPaste");
            phone.Ok("key S ctrl");
            phone.FileUntil(index, t => t == "\t" + original);
        }

        [Fact]
        public void ScrollingDownHidesTheActionBarWhenSetAndUpShowsIt()
        {
            using var phone = new PhoneSession().StartEditor();
            // With the setting still off, scrolling down leaves the action bar shown. The scroll
            // back up returns to the top before settings are opened.
            phone.Ok("scroll 600");
            Assert.Contains("(action bar shown)", phone.Ok("show"));
            phone.Ok("scroll -600");
            phone.Ok("menu menuSettings");
            phone.Ok("check chkHideActionBarOnScrollDown");
            phone.Ok("back");
            phone.Until("activity: CodeActivity");
            phone.Ok("scroll 600");
            phone.Until("(action bar hidden)");
            phone.Ok("scroll -600");
            phone.Until("(action bar shown)");
        }
    }
}
