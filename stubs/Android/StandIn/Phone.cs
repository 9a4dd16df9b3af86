// Stand-in machinery (no Android counterpart): the phone itself. It starts the app's launcher
// activity, keeps the activity stack and runs the lifecycle as Android does, shows dialogs and the
// drawer, logs toasts, ads and intents for other apps, and answers for system services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Mikepenz.MaterialDrawer;

namespace StandIn
{
    public static class Phone
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> log = new List<string>();
        static readonly Android.Views.InputMethods.InputMethodManager inputMethods = new Android.Views.InputMethods.InputMethodManager();
        static readonly ClipboardManager clipboard = new ClipboardManager();

        public static Assembly App { get; private set; }
        public static string AppDirectory => AppContext.BaseDirectory;
        public static string DataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("ANDROID_DATA");
                if (string.IsNullOrWhiteSpace(dir)) dir = Path.Combine(Path.GetTempPath(), "webshell-phone", "data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>True once no activity is left: the app has ended.</summary>
        public static bool Ended { get; private set; }
        public static Activity Top => stack.LastOrDefault(a => !a.finished);
        internal static IReadOnlyList<Activity> Activities => stack;
        internal static Dialog TopDialog => dialogs.LastOrDefault();
        internal static IReadOnlyList<Dialog> Dialogs => dialogs;
        /// <summary>The top activity's drawer when it is open: the only one shown.</summary>
        internal static Drawer OpenedDrawer => Top != null && Drawers.TryGetValue(Top, out var d) && d.IsDrawerOpen ? d : null;
        internal static readonly Dictionary<Activity, Drawer> Drawers = new Dictionary<Activity, Drawer>();

        /// <summary>Starts the UI thread and the activity whose [Activity] has MainLauncher = true.</summary>
        public static void Boot(Assembly app)
        {
            App = app;
            UiThread.Start();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(null, new Intent(Application.Context, launcher), -1);
        }

        public static void Log(string line)
        {
            lock (log) log.Add(line);
        }

        internal static List<string> TakeLog()
        {
            lock (log)
            {
                var lines = log.ToList();
                log.Clear();
                return lines;
            }
        }

        public static Java.Lang.Object GetSystemService(Context context, string name) => name switch
        {
            Context.InputMethodService => inputMethods,
            Context.ClipboardService => clipboard,
            Context.LayoutInflaterService => new LayoutInflater(context),
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            _ => null,
        };

        /// <summary>
        /// A permission counts as granted whenever the manifest lists it, with no runtime request
        /// that Android 6 and later need for dangerous permissions.
        /// </summary>
        public static Android.Content.PM.Permission CheckPermission(string permission)
            => AppManifest.Permissions.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        internal static ActivityAttribute AttributeOf(Type type) => type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();

        public static string LabelOf(Type type)
        {
            var label = AttributeOf(type).Label ?? AppManifest.Label;
            return label != null && label.StartsWith("@string/") ? ResourceFiles.GetString(label.Substring(8)) : label;
        }

        /// <summary>Queued, as on Android: the activity starts once the caller's current UI work is done.</summary>
        public static void StartActivity(Context from, Intent intent, int requestCode) => UiThread.Post(() => Launch(intent));

        /// <summary>
        /// An intent with no component is only logged; Android would resolve an implicit intent to
        /// a matching activity or throw ActivityNotFoundException.
        /// </summary>
        static void Launch(Intent intent)
        {
            if (intent.Component == null)
            {
                Log("intent: " + intent + " (no app on this phone handles it)");
                return;
            }
            var attr = AttributeOf(intent.Component);
            var top = Top;
            // SingleTask is the only launch mode handled; others, such as SingleTop, always create
            // a new instance here.
            if (attr.LaunchMode == Android.Content.PM.LaunchMode.SingleTask)
            {
                var existing = stack.FirstOrDefault(a => !a.finished && a.GetType() == intent.Component);
                if (existing != null)
                {
                    foreach (var above in stack.Skip(stack.IndexOf(existing) + 1).Where(a => !a.finished).Reverse().ToList()) Destroy(above);
                    existing.OnNewIntent(intent);
                    Resume(existing);
                    return;
                }
            }
            Pause(top);
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            stack.Add(activity);
            activity.created = true;
            // The saved-state bundle is always null, even when Rotate re-creates the activity, so
            // state that Android would pass back through OnSaveInstanceState is lost.
            activity.OnCreate(null);
            activity.OnStart();
            Resume(activity);
            if (top != null && !top.finished && AttributeOf(top.GetType()).NoHistory) Destroy(top);
        }

        static void Pause(Activity activity)
        {
            if (activity == null || !activity.resumed) return;
            activity.resumed = false;
            Keyboard.Hide();
            activity.OnPause();
        }

        static void Resume(Activity activity)
        {
            if (activity.resumed || activity.finished) return;
            activity.resumed = true;
            activity.OnResume();
            UiThread.Post(() => Screen.Layout(activity));
        }

        static void Destroy(Activity activity)
        {
            if (activity.finished && !stack.Contains(activity)) return;
            activity.finished = true;
            Pause(activity);
            activity.OnDestroy();
            stack.Remove(activity);
            foreach (var d in dialogs.Where(d => d.context == activity).ToList()) dialogs.Remove(d);
            Drawers.Remove(activity);
        }

        /// <summary>Finish is queued too; the activity below resumes, and with none left the app has ended.</summary>
        public static void Finish(Activity activity)
        {
            if (activity.finished) return;
            activity.finished = true;
            UiThread.Post(() =>
            {
                bool wasTop = stack.LastOrDefault() == activity;
                Destroy(activity);
                if (stack.Count == 0) { Ended = true; return; }
                if (wasTop) Resume(stack.Last());
            });
        }

        /// <summary>Turns the phone: screens that declare orientation changes get OnConfigurationChanged, others are made anew.</summary>
        internal static void Rotate()
        {
            Screen.Rotate();
            var top = Top;
            if (top == null) return;
            // Only the Orientation flag is checked; on Android an app targeting API 13 or higher
            // also needs ScreenSize in ConfigurationChanges to avoid being re-created.
            if ((AttributeOf(top.GetType()).ConfigurationChanges & Android.Content.PM.ConfigChanges.Orientation) != 0)
                top.OnConfigurationChanged(top.Resources.Configuration);
            else
            {
                var intent = top.Intent;
                Destroy(top);
                Launch(intent);
            }
            UiThread.Post(() => Screen.Layout(Top));
        }

        internal static void ShowDialog(Dialog dialog)
        {
            dialogs.Remove(dialog);
            dialogs.Add(dialog);
        }

        internal static void DismissDialog(Dialog dialog) => dialogs.Remove(dialog);

        /// <summary>The options menu as the activity makes and prepares it.</summary>
        public static Menu PrepareMenu(Activity activity)
        {
            if (activity.menu == null)
            {
                activity.menu = new Menu();
                // The return value of OnCreateOptionsMenu is ignored; on Android, false means no
                // menu is shown.
                activity.OnCreateOptionsMenu(activity.menu);
            }
            activity.OnPrepareOptionsMenu(activity.menu);
            return activity.menu;
        }
    }
}
