/*
 * Exercises both ways of working with files, through phone commands checked against the real
 * folders on disk. The first is the Save as file manager, which starts at the storage root. The
 * second is the drawer that browses the example's folder. Rows are found by their shown name, and
 * creating, renaming and deleting are each confirmed both in the list and on disk. The last test
 * reuses one session's storage and data folders in a second session to prove the last opened file
 * is remembered.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace WebShell.Tests
{
    /// <summary>The file manager (Save as) and the project browser drawer.</summary>
    public class FileTests
    {
        [Fact]
        public void SaveAsIntoANewFileWritesTheEditorsText()
        {
            using var phone = new PhoneSession().StartEditor();
            var original = File.ReadAllText(Path.Combine(phone.Example, "index.html"));
            phone.Ok("type s");
            phone.Ok("menu menuSaveAs");
            // Save as opens the file manager with the choose button disabled until a file is
            // picked.
            Assert.Contains("Button btnChoose \"Create and select file\" disabled", phone.Until("activity: FileManagerActivity \"Save file\""));
            phone.Ok("tap New file");
            phone.Ok("text EditText copy.html");
            phone.Ok("dialog positive");
            // Creating the file relabels the button Save as copy.html. Tapping it reopens the
            // editor under that name and writes the typed text to the storage root.
            phone.Ok("tap Save as copy.html");
            phone.Until("activity: CodeActivity \"copy.html\"");
            phone.FileUntil(Path.Combine(phone.Storage, "copy.html"), t => t == "s" + original);
        }

        [Fact]
        public void FileManagerMakesEntersRenamesAndDeletes_AndBackLeavesAtTheRoot()
        {
            using var phone = new PhoneSession().StartEditor();
            phone.Ok("menu menuSaveAs");
            phone.Until("activity: FileManagerActivity");
            phone.Ok("tap New folder");
            Assert.Contains("dialog: \"Folder name\"", phone.Ok("show"));
            // Confirming with no name typed makes nothing, so the root still lists only WebShell.
            phone.Ok("dialog positive");
            Assert.Equal(new[] { "WebShell" }, PhoneSession.Rows(phone.Ok("show")));
            phone.Ok("tap New folder");
            phone.Ok("text EditText site");
            phone.Ok("dialog positive");
            Assert.True(Directory.Exists(Path.Combine(phone.Storage, "site")));

            phone.Item("listView1", "site");
            Assert.Empty(PhoneSession.Rows(phone.Ok("show")));
            phone.Ok("tap New file");
            phone.Ok("text EditText a.html");
            phone.Ok("dialog positive");
            Assert.Contains("Button btnChoose \"Save as a.html\"", phone.Ok("show"));
            // A long press offers Delete as positive, Rename as negative and Cancel. Rename uses
            // the name typed into the dialog's field.
            phone.Item("listView1", "a.html", longPress: true);
            Assert.Contains("dialog: message \"a.html\" [positive: Delete] [negative: Rename] [neutral: Cancel]", phone.Ok("show"));
            phone.Ok("text EditText b.html");
            phone.Ok("dialog negative");
            Assert.Equal(new[] { "b.html" }, PhoneSession.Rows(phone.Ok("show")));
            Assert.True(File.Exists(Path.Combine(phone.Storage, "site", "b.html")));
            phone.Item("listView1", "b.html", longPress: true);
            phone.Ok("dialog positive");
            Assert.Empty(PhoneSession.Rows(phone.Ok("show")));
            Assert.False(File.Exists(Path.Combine(phone.Storage, "site", "b.html")));

            // Back from a subfolder steps up one level instead of leaving the file manager.
            phone.Ok("back");
            var root = phone.Ok("show");
            Assert.Contains("FileManagerActivity", root);
            Assert.Contains("site", PhoneSession.Rows(root));
            // Stepping up drops the file chosen in the folder below.
            Assert.Contains("Button btnChoose \"Create and select file\" disabled", root);

            // A name that is taken, or a folder gone from the card, is an error, and the list is made anew.
            phone.Item("listView1", "site", longPress: true);
            // Renaming site to the existing WebShell fails with an already exists message, which
            // positive dismisses.
            phone.Ok("text EditText WebShell");
            phone.Ok("dialog negative");
            Assert.Contains("already exists", phone.Ok("show"));
            phone.Ok("dialog positive");
            // The folder is deleted on disk outside the app, so tapping its stale row fails.
            Directory.Delete(Path.Combine(phone.Storage, "site"));
            phone.Item("listView1", "site");
            Assert.Contains("dialog: \"Error\"", phone.Ok("show"));
            phone.Ok("dialog positive");
            Assert.Equal(new[] { "WebShell" }, PhoneSession.Rows(phone.Ok("show")));
            // Back at the root leaves the file manager, and the editor keeps index.html because
            // nothing was saved under a new name.
            phone.Ok("back");
            phone.Until("activity: CodeActivity \"index.html\"");
        }

        [Fact]
        public void DrawerBrowsesTheFilesFolder_MakesRenamesDeletes_AndOpensAFile()
        {
            using var phone = new PhoneSession().StartEditor();
            File.WriteAllText(Path.Combine(phone.Example, ".hidden"), "");
            Directory.CreateDirectory(Path.Combine(phone.Example, "assets"));
            phone.Ok("drawer");
            // The dot file is not listed and the folder comes first; the other rows are the
            // example's three files.
            var rows = PhoneSession.Rows(phone.Until("drawer: open"));
            Assert.Equal("assets", rows[0]);
            Assert.Equal(new[] { "assets", "index.html", "styles.css", "textSetter.js" }, rows.OrderBy(r => r));

            phone.Ok("tap Create file");
            Assert.Contains("dialog: \"File name\"", phone.Ok("show"));
            // An empty file name creates nothing, so four rows remain.
            phone.Ok("dialog positive");
            Assert.Equal(4, PhoneSession.Rows(phone.Ok("show")).Count);
            phone.Ok("tap Create file");
            phone.Ok("text EditText app.js");
            phone.Ok("dialog positive");
            phone.Ok("tap Create folder");
            phone.Ok("text EditText lib");
            phone.Ok("dialog positive");
            rows = PhoneSession.Rows(phone.Ok("show"));
            Assert.Contains("app.js", rows);
            // Folders are listed ahead of files, so the new lib comes before app.js.
            Assert.True(rows.IndexOf("lib") < rows.IndexOf("app.js"));

            // Renaming onto index.html fails because that file is already in the folder. The
            // second try renames app.js to main.js, and a long press on lib then deletes it with
            // the positive button.
            phone.Item("ListView", "app.js", longPress: true);
            phone.Ok("text EditText index.html");
            phone.Ok("dialog negative");
            Assert.Contains("already exists", phone.Ok("show"));
            phone.Ok("dialog positive");
            phone.Item("ListView", "app.js", longPress: true);
            phone.Ok("text EditText main.js");
            phone.Ok("dialog negative");
            phone.Item("ListView", "lib", longPress: true);
            phone.Ok("dialog positive");
            rows = PhoneSession.Rows(phone.Ok("show"));
            Assert.Contains("main.js", rows);
            Assert.DoesNotContain("lib", rows);
            Assert.True(File.Exists(Path.Combine(phone.Example, "main.js")));

            phone.Item("ListView", "assets");
            Assert.Empty(PhoneSession.Rows(phone.Ok("show")));
            // The drawer's Back row goes up to the example folder, where main.js is still listed.
            phone.Ok("tap Back");
            Assert.Contains("main.js", PhoneSession.Rows(phone.Ok("show")));
            // Three presses climb from hello_world through examples and WebShell to the storage
            // root. The extra presses show that the list stays at the root, which holds only
            // WebShell.
            for (int i = 0; i < 6; i++) phone.Ok("back");
            Assert.Equal(new[] { "WebShell" }, PhoneSession.Rows(phone.Ok("show")));

            // Walking down again and tapping a file opens it in the editor and closes the drawer.
            phone.Item("ListView", "WebShell");
            phone.Item("ListView", "examples");
            phone.Item("ListView", "hello_world");
            phone.Item("ListView", "styles.css");
            var screen = phone.Until("activity: CodeActivity \"styles.css\"");
            Assert.DoesNotContain("drawer: open", screen);
            phone.UntilOk("click .view-lines ::-p-text(roundedButton)");
        }

        [Fact]
        public void TheFileOpenedLastIsShownOnTheNextStart()
        {
            string storage, data;
            // The first session quits when disposed. Its storage and data folders are then handed
            // to a new session, which must reopen textSetter.js without StartEditor.
            using (var phone = new PhoneSession().StartEditor())
            {
                (storage, data) = (phone.Storage, phone.Data);
                phone.Ok("drawer");
                phone.Item("ListView", "textSetter.js");
                phone.Until("activity: CodeActivity \"textSetter.js\"");
            }
            using var again = new PhoneSession(storage, data);
            again.Until("activity: CodeActivity \"textSetter.js\"");
            again.UntilOk("click .view-lines ::-p-text(getElementById)");
        }
    }
}
