/*
 * Lets the user browse device storage as a folder list and pick a file, with dialogs to create,
 * delete and rename files and folders. Init splits the start folder into currentPath, the list of
 * path segments that every handler joins with "/" to rebuild the current folder. ShowFolder fills
 * entries and the list view from that folder, and item clicks, Back and the create dialog update
 * currentPath and selectedFile before listing again. The chosen path leaves through the static
 * OnExit and OnFileSelected events when they have subscribers, and otherwise as a file URI in the
 * activity result. The mode, filter, title and rootpath intent extras set the titles, the button
 * text, which files are listed and where browsing starts.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Provider;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebShell.Common;

namespace WebShell.Activities {

    /// <summary>
    /// NoHistory drops the activity from the back stack once the user leaves it, and handling
    /// orientation and screen size changes itself keeps it from being recreated, so currentPath and
    /// selectedFile survive a configuration change.
    /// </summary>
    [Android.App.Activity(Label = "File Manager",
        Icon = "@drawable/icon",
        NoHistory = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class FileManagerActivity : SharpCompatActivity {

        public delegate void OnExitEventHandler(string path);
        /// <summary>
        /// Static, so a caller subscribes before starting the activity and the subscription is
        /// shared by every instance; it is set to null right after it is raised, so each
        /// subscription fires at most once.
        /// </summary>
        public static event OnExitEventHandler OnExit;

        public delegate void OnFileSelectedEventHandler(string text);
        /// <summary>
        /// When subscribed, choosing a file raises this and finishes the activity without building
        /// a result intent.
        /// </summary>
        public static event OnFileSelectedEventHandler OnFileSelected;

        private Button btnChooseFile;
        private ListView lv;
        private MyAdapter adapter;
        /// <summary>
        /// Bare file name relative to the folder in currentPath; empty when nothing is chosen.
        /// </summary>
        private string selectedFile;
        /// <summary>
        /// Kept in the same order as the list rows, so a click position indexes it directly.
        /// </summary>
        private List<Entry> entries = new List<Entry>();
        /// <summary>
        /// For "/storage/emulated/0" this holds "", "storage", "emulated", "0"; the leading empty
        /// segment puts the slash back when joined with "/".
        /// </summary>
        private List<string> currentPath = new List<string>();
        private string root = @"/";

        private bool init;

        /// <summary>
        /// Read from the "mode" extra: 1 gives open wording, 2 gives save wording, and any other
        /// value, including the default 0, gives plain choose wording.
        /// </summary>
        private int fileManagerMode;

        /// <summary>
        /// Full path of the last choice, handed to OnExit from OnDestroy.
        /// </summary>
        private string selectedPath;
        /// <summary>
        /// Extensions from the "filter" extra; null or empty lists every file.
        /// </summary>
        private string[] filter;

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.file_manager_activity);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar1);
            SetSupportActionBar(toolbar);
            var btnNewFile = FindViewById<Button>(Resource.Id.btnSdcard);
            var btnNewFolder = FindViewById<Button>(Resource.Id.btnInternal);
            btnChooseFile = FindViewById<Button>(Resource.Id.btnChoose);
            this.btnChooseFile.Click += BtnChooseFile_Click;
            // Stays disabled until a file is clicked or created, so a folder alone can never be
            // returned.
            btnChooseFile.Enabled = false;

            this.fileManagerMode = Intent.GetIntExtra("mode", 0);
            filter = Intent.GetStringArrayExtra("filter");
            var title = Intent.GetStringExtra("title");
            if (this.fileManagerMode == 1) {
                this.Title = "Open file";
            }
            else if (this.fileManagerMode == 2) {
                this.Title = "Save file";
            }
            // A non-blank "title" extra replaces the title chosen from the mode.
            if (!string.IsNullOrWhiteSpace(title)) {
                this.Title = title;
            }
            if (this.fileManagerMode == 2) {
                this.btnChooseFile.Text = $"Create and select file";
            }

            // The buttons whose ids name the card and internal storage open the new file and new
            // folder dialogs, not the storage locations.
            btnNewFile.Click += (c, e) => {
                Create(true);
            };

            btnNewFolder.Click += (c, e) => {
                Create(false);
            };

            lv = FindViewById<ListView>(Resource.Id.listView1);

            lv.ItemClick += Lv_ItemClick;
            lv.ItemLongClick += Lv_ItemLongClick;

            // If the start folder cannot be listed, the error is dropped and the activity opens
            // with an empty list.
            try {
                Init();
            }
            catch { }
        }

        protected override void OnDestroy() {
            // Closing without choosing still raises OnExit, with a null path; clearing the static
            // events afterwards stops them from firing again for a later instance.
            if (OnExit != null) {
                OnExit(selectedPath);
                OnExit = null;
            }
            OnFileSelected = null;
            base.OnDestroy();
        }

        public override bool OnPrepareOptionsMenu(IMenu menu) {
            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Opens the system folder tree picker; the request code 88 is the one OnActivityResult
        /// checks for.
        /// </summary>
        private void GrantExternalStoragePermissions() {
            Intent intent = new Intent(Intent.ActionOpenDocumentTree);
            StartActivityForResult(intent, 88);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent resultData) {
            base.OnActivityResult(requestCode, resultCode, resultData);

            if (requestCode == 88) {
                if (resultCode != Android.App.Result.Ok) {
                    return;
                }
                var uri = resultData.Data;
                var sdDir = DocumentFile.FromTreeUri(this, uri);
                // The persistable grant keeps read and write access to the chosen tree after the
                // app restarts.
                this.GrantUriPermission(PackageName, uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                ContentResolver.TakePersistableUriPermission(uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

                var preferences = Application.GetSharedPreferences("CSharp_Shell", FileCreationMode.Private);
                using (var writer = preferences.Edit()) {
                    var name = uri.LastPathSegment;
                    // The trailing colon of the tree segment is cut, so "ABCD:" is stored as
                    // "ABCD".
                    if (name.EndsWith(":")) {
                        name = name.Substring(0, name.Length - 1);
                    }
                    writer.PutString("sdcardName", name);
                    writer.Commit();
                }
            }
        }

        /// <summary>
        /// Lists the default external storage root again, unless the rootpath extra overrides it.
        /// </summary>
        private void SetDirToInternalStorage() {

            Init();
        }

        /// <summary>
        /// With no stored name, this only asks for tree access and returns; the folder opens on a
        /// later call, after OnActivityResult has saved the name.
        /// </summary>
        private void SetDirToExternalSdCard() {
            var preferences = Application.GetSharedPreferences("CSharp_Shell", FileCreationMode.Private);
            var name = preferences.GetString("sdcardName", string.Empty);
            if (string.IsNullOrWhiteSpace(name)) {
                this.GrantExternalStoragePermissions();
                return;
            }
            // For the name "ABCD" this gives "storage/ABCD", a relative path without a leading
            // slash.
            var path = System.IO.Path.Combine("storage", name);
            Init(path);
        }

        private void BtnChooseFile_Click(object sender, EventArgs e) {
            // With currentPath "", "storage", "emulated", "0" and "a.txt" selected, this yields
            // "/storage/emulated/0/a.txt".
            var path = Path.Combine(string.Join("/", currentPath), selectedFile);
            selectedPath = path;
            // OnExit is nulled after the call so OnDestroy does not raise it again; Finish is left
            // to the OnFileSelected branch when that event is also subscribed.
            if (OnExit != null) {
                OnExit(path);
                if (OnFileSelected == null) {
                    this.Finish();
                }
                OnExit = null;
            }
            if (OnFileSelected != null) {
                OnFileSelected(path);

                OnFileSelected = null;
                OnExit = null;
                this.Finish();
                return;
            }
            // With no subscriber to either event, the path goes back to the starting activity as a
            // file URI.
            var intent = new Intent();
            Java.IO.File file = new Java.IO.File(path);

            intent.SetData(Android.Net.Uri.FromFile(file));
            SetResult(Android.App.Result.Ok, intent);
            this.Finish();
        }

        /// <summary>
        /// The rootpath extra beats both dirPath and the default storage root, so it decides where
        /// browsing starts whenever it is set.
        /// </summary>
        private void Init(string dirPath = null) {
            currentPath.Clear();
            if (string.IsNullOrWhiteSpace(dirPath)) {
                root = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }
            else {
                root = dirPath;
            }
            var startPath = this.Intent.GetStringExtra("rootpath");
            if (!string.IsNullOrWhiteSpace(startPath)) {
                root = startPath;
            }
            // "/storage/emulated/0" splits into "", "storage", "emulated", "0"; a relative root
            // such as "storage/ABCD" splits into "storage", "ABCD".
            var split = root.Split('/');
            if (split != null && split.Length > 0) {
                currentPath.AddRange(split);
            }
            ShowFolder(root);
            init = true;
        }

        public override void OnBackPressed() {
            var path = string.Join("/", currentPath);
            // The joined segments are compared with and without a leading slash, so the root is
            // recognised in either form; only at the root does Back close the activity.
            if (path == root || "/" + path == root) {
                base.OnBackPressed();
                return;
            }
            else {
                Back();
            }
        }

        private void Back() {
            // Stepping up a folder clears the choice, as entering one does.
            selectedFile = string.Empty;
            btnChooseFile.Enabled = false;
            btnChooseFile.Text = this.fileManagerMode == 2 ? "Create and select file" : "Select file";
            // The root check in OnBackPressed stops this from removing segments above the starting
            // folder.
            currentPath.RemoveAt(currentPath.Count - 1);
            ShowFolder(string.Join("/", currentPath));
        }

        private void CreateNewMessageBox(string message = null, string title = null) {
            // Posting to the UI thread lets the dialog callbacks call this.
            RunOnUiThread(() => {
                AlertDialog.Builder b = new AlertDialog.Builder(this);
                b.SetMessage(message);
                b.SetTitle("Error");
                b.SetPositiveButton("OK", (c, e) => { });
                b.SetCancelable(true);
                b.Create().Show();
            });
        }

        /// <summary>
        /// A blank name does nothing; any IO error is shown in a message box, and the listing is
        /// left as it was.
        /// </summary>
        private void Create(bool file = true) {
            var builder = new AlertDialog.Builder(this);
            var input = new EditText(this);
            input.InputType = InputTypes.ClassText;
            if (file) {
                builder.SetTitle("File name");
            }
            else {
                builder.SetTitle("Folder name");
            }
            builder.SetView(input);
            builder.SetCancelable(false);
            builder.SetPositiveButton("OK", (c, e) => {
                try {
                    if (!string.IsNullOrWhiteSpace(input.Text)) {
                        var path = string.Join("/", currentPath);
                        var newPath = Path.Combine(path, input.Text);
                        if (file) {
                            // CreateText truncates an existing file of the same name to empty;
                            // Close releases the handle at once.
                            File.CreateText(newPath).Close();
                            // A newly created file becomes the selection, so it can be returned
                            // straight away.
                            this.selectedFile = input.Text;
                            this.btnChooseFile.Enabled = true;
                            this.btnChooseFile.Text = $"Choose {this.selectedFile}";
                            if (this.fileManagerMode == 1) {
                                this.btnChooseFile.Text = $"Open {this.selectedFile}";
                            }
                            else if (this.fileManagerMode == 2) {
                                this.btnChooseFile.Text = $"Save as {this.selectedFile}";
                            }
                        }
                        else {
                            Directory.CreateDirectory(newPath);
                        }
                        // The new entry is created in the current folder, so currentPath stays as
                        // it is and only the listing is refreshed.
                        ShowFolder(path);
                    }
                }
                catch (Exception ec) {
                    this.CreateNewMessageBox(ec.Message);
                }
            });
            builder.SetNegativeButton("Cancel", (c, e) => {
                return;
            });
            builder.Show();
        }

        /// <summary>
        /// Lists folders first and then files, hides names that start with a dot, and applies the
        /// filter only to files; Directory.GetFiles throws for a missing or unreadable folder,
        /// which its callers catch.
        /// </summary>
        private void ShowFolder(string path) {
            entries.Clear();
            string[] files = Directory.GetFiles(path);
            var dirs = Directory.GetDirectories(path);
            // EndsWith compares case-sensitively here, so with filter "cs", "A.CS" is dropped
            // while "a.cs" is kept.
            if (filter != null && filter.Length > 0) {
                IEnumerable<string> x = new List<string>();
                foreach (var ext in filter) {
                    // Each extension is matched after one dot, so "cs" and ".cs" in the filter give
                    // the same result; Distinct keeps a file that matches two extensions from being
                    // listed twice.
                    x = x.Concat(files.Where(q => q.EndsWith("." + ext.TrimStart('.')))).Distinct();
                }
                files = x.ToArray();
            }
            foreach (var item in dirs) {
                Entry e = new Entry();
                e.Name = new FileInfo(item).Name;
                if (!e.Name.StartsWith(".")) {
                    e.isFolder = IsFolder(item);
                    e.Icon = e.isFolder ? Resource.Drawable.folder : Resource.Drawable.file;
                    entries.Add(e);
                }
            }
            foreach (var item in files) {
                Entry e = new Entry();
                e.Name = new FileInfo(item).Name;
                if (!e.Name.StartsWith(".")) {
                    e.isFolder = IsFolder(item);
                    e.Icon = e.isFolder ? Resource.Drawable.folder : Resource.Drawable.file;
                    entries.Add(e);
                }
            }
            // A new adapter is built on every listing, so the rows always follow the current
            // entries.
            adapter = new MyAdapter(this, Resource.Layout.listview, entries);
            lv.Adapter = adapter;
        }

        /// <summary>
        /// A click on a folder enters it and clears the selection, while a click on a file selects
        /// it; the button state is then derived from selectedFile.
        /// </summary>
        private void Lv_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
            var path = string.Join("/", currentPath);
            string name = entries[e.Position].Name;
            var fName = Path.Combine(path, name);
            // The folder is shown before its name is pushed onto currentPath, so if ShowFolder
            // throws on an unreadable or vanished folder, the error is shown and the parent,
            // which currentPath still points at, is listed again.
            if (IsFolder(fName)) {
                selectedFile = string.Empty;
                try {
                    ShowFolder(fName);
                    currentPath.Add(name);
                }
                catch (Exception ex) {
                    this.CreateNewMessageBox(ex.Message);
                    ShowFolder(path);
                }
            }
            else {
                selectedFile = entries[e.Position].Name;
                // Marks the clicked row so the chosen file stays highlighted.
                e.View.Selected = true;
            }
            // The button label follows the mode: "Open name" for mode 1, "Save as name" for mode
            // 2, and "Choose name" otherwise.
            if (string.IsNullOrWhiteSpace(selectedFile)) {
                btnChooseFile.Enabled = false;
                btnChooseFile.Text = "Select file";
                if (this.fileManagerMode == 2) {
                    this.btnChooseFile.Text = $"Create and select file";
                }
            }
            else {
                btnChooseFile.Enabled = true;
                btnChooseFile.Text = $"Choose {this.selectedFile}";
                if (this.fileManagerMode == 1) {
                    this.btnChooseFile.Text = $"Open {this.selectedFile}";
                }
                else if (this.fileManagerMode == 2) {
                    this.btnChooseFile.Text = $"Save as {this.selectedFile}";
                }
            }
            return;
        }

        /// <summary>
        /// The dialog shows the entry name above a text field; Delete ignores the field, while
        /// Rename reads the new name from it.
        /// </summary>
        private void Lv_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e) {
            var path = string.Join("/", currentPath);
            var name = entries[e.Position].Name;
            path = Path.Combine(string.Join("/", currentPath), name);
            // Whether the entry is a folder is decided once, when the dialog opens, and both
            // buttons use that result.
            var isFolder = IsFolder(path);
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetMessage(name);
            var input = new EditText(this);
            input.InputType = InputTypes.ClassText;
            builder.SetCancelable(false);
            builder.SetView(input);
            builder.SetPositiveButton("Delete", (c, v) => {
                try {
                    if (isFolder) {
                        // Folders are deleted recursively, together with their contents.
                        Directory.Delete(path, true);
                    }
                    else {
                        File.Delete(path);
                    }
                    ShowFolder(string.Join("/", currentPath));
                }
                catch (Exception ex) {
                    this.CreateNewMessageBox(ex.Message);
                }
            });
            builder.SetNegativeButton("Rename", (c, q) => {
                // The new name is placed in the same folder; as with Delete, a failing move is
                // shown in a message box.
                try {
                    if (!string.IsNullOrWhiteSpace(input.Text)) {
                        var newPath = Path.Combine(string.Join("/", currentPath), input.Text);
                        if (isFolder) {
                            Directory.Move(path, newPath);
                        }
                        else {
                            System.IO.File.Move(path, newPath);
                        }
                        ShowFolder(string.Join("/", currentPath));
                    }
                }
                catch (Exception ex) {
                    this.CreateNewMessageBox(ex.Message);
                }
            });
            builder.SetNeutralButton("Cancel", (c, v) => {
                return;
            });
            builder.Show();
            return;
        }

        /// <summary>
        /// Any path that is not an existing file counts as a folder, including one that no longer
        /// exists, so clicking a vanished file tries to list it as a folder, and the exception is
        /// then shown.
        /// </summary>
        private bool IsFolder(string path) {
            if (File.Exists(path)) {
                return false;
            }
            else {
                return true;
            }
        }
    }
}
