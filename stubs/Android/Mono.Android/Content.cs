// Stand-in for Mono.Android's Android.Content (contexts, intents, shared preferences, clipboard),
// Android.Content.PM and Android.Content.Res. Preferences live in files under ANDROID_DATA;
// assets and strings are read from the app's output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2 }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ClipboardService = "clipboard";
        public const string LayoutInflaterService = "layout_inflater";
        public const string ConnectivityService = "connectivity";

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(this, name);
        /// <summary>
        /// The mode is ignored, so every name maps to the same store whatever mode is passed.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public Res.AssetManager Assets => Res.AssetManager.Instance;
        public Res.Resources Resources => Res.Resources.Instance;
        public Java.IO.File FilesDir
        {
            get
            {
                var dir = Path.Combine(Phone.DataDirectory, "files");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }
        public Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => AppManifest.Package;
        public PM.PackageManager PackageManager => new PM.PackageManager();
        public ContentResolver ContentResolver => new ContentResolver();
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);
    }

    public class ContentResolver
    {
        public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags flags) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Type Component { get; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        T Get<T>(string name, T fallback) => Extras.TryGetValue(name, out var v) && v is T t ? t : fallback;
        public string GetStringExtra(string name) => Get<string>(name, null);
        public string[] GetStringArrayExtra(string name) => Get<string[]>(name, null);
        public int GetIntExtra(string name, int fallback) => Get(name, fallback);
        public bool GetBooleanExtra(string name, bool fallback) => Get(name, fallback);

        public static Intent CreateChooser(Intent target, string title)
            => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>How the phone logs an intent it hands to no app of its own.</summary>
        public override string ToString()
        {
            var inner = Get<Intent>(ExtraIntent, null);
            var parts = new List<string> { "action=" + Action };
            if (Type != null) parts.Add("type=" + Type);
            if (Data != null) parts.Add("data=" + Data);
            foreach (var e in Extras.Where(e => e.Key != ExtraIntent))
                parts.Add(e.Key + "=" + (e.Value is string[] a ? "[" + string.Join(", ", a) + "]" : Convert.ToString(e.Value)));
            return string.Join(" ", parts) + (inner != null ? " { " + inner + " }" : "");
        }
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        float GetFloat(string key, float defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    public class ClipData : Java.Lang.Object
    {
        readonly Item item;
        ClipData(string text) { item = new Item(text); }
        /// <summary>
        /// The label is dropped in this stub; Android's ClipData keeps it in the clip's
        /// description.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData(text);
        /// <summary>
        /// Any index returns the single item in this stub, whereas Android's ClipData throws for an
        /// index past its items.
        /// </summary>
        public Item GetItemAt(int index) => item;

        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public string Text { get; }
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static ClipData Clip;
        public bool HasPrimaryClip => Clip != null;
        public ClipData PrimaryClip { get => Clip; set => Clip = value; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
        public string PackageName { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// The package name is ignored, so even an unknown name gets this app's info, whereas
        /// Android's PackageManager throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
            => new PackageInfo { PackageName = AppManifest.Package, VersionName = AppManifest.VersionName };
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public int ScreenWidthDp { get; set; }
        public int ScreenHeightDp { get; set; }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Phone.AppDirectory, "Assets", fileName));
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { WidthPixels = Screen.Width, HeightPixels = Screen.Height };
        /// <summary>
        /// The same screen values serve as pixels above and as dp here, as if the density were 1;
        /// on Android the dp sizes are the pixel sizes divided by the density.
        /// </summary>
        public Configuration Configuration => new Configuration { ScreenWidthDp = Screen.Width, ScreenHeightDp = Screen.Height };
        public string GetString(int id) => ResourceFiles.GetString(id);
    }
}
