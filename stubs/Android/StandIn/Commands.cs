// Stand-in machinery (no Android counterpart): the phone's command language, what a person does
// with the phone, one command a line. Each command prints what happened and ends with `ok` or
// `error: ...`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Commands
    {
        public static string Execute(string line)
        {
            var output = new StringBuilder();
            line = line.Trim();
            if (line.Length == 0) return string.Empty;
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).TrimStart();
            try
            {
                if (Phone.Ended && verb != "quit") throw new CommandException("the app has ended");
                switch (verb)
                {
                    case "show": output.Append(UiThread.Invoke(Show)); break;
                    case "wait": Wait(int.Parse(rest)); break;
                    case "tap": OnUi(() => Tap(Find(rest))); break;
                    case "longtap": OnUi(() => { if (!Find(rest).PerformLongClick()) throw new CommandException("nothing took the long press"); }); break;
                    case "dialog": OnUi(() => PressDialog(rest)); break;
                    case "menu": OnUi(() => PickMenu(rest)); break;
                    case "back": OnUi(Back); break;
                    case "type": OnUi(() => Type(Unescape(rest))); break;
                    case "text": OnUi(() => SetText(rest)); break;
                    case "key": OnUi(() => Key(rest)); break;
                    case "check": OnUi(() => Tap(Find<CompoundButton>(rest))); break;
                    case "select": OnUi(() => { var (t, n) = Numbered(rest); Find<Spinner>(t).SetSelection(n); }); break;
                    case "progress": OnUi(() => Progress(rest)); break;
                    case "item": OnUi(() => { var (t, n) = Numbered(rest); Row(t, n).PerformItemClick(n); }); break;
                    case "longitem": OnUi(() => { var (t, n) = Numbered(rest); Row(t, n).PerformItemLongClick(n); }); break;
                    case "drawer": OnUi(OpenDrawer); break;
                    case "rotate": OnUi(Phone.Rotate); break;
                    case "click": WebPage().Click(rest); break;
                    case "scroll": WebPage().Scroll(int.Parse(rest)); break;
                    case "shot": WebPage().Shot(System.IO.Path.GetFullPath(rest)); break;
                    case "clip": Android.Content.ClipboardManager.Clip = Android.Content.ClipData.NewPlainText("", Unescape(rest)); break;
                    case "quit": OnUi(Quit); break;
                    default: throw new CommandException("unknown command '" + verb + "'");
                }
                UiThread.Idle();
                CheckCrash();
                output.AppendLine(Phone.Ended ? "ok (the app has ended: no activity is left)" : "ok");
            }
            catch (CommandException e)
            {
                output.AppendLine("error: " + e.Message);
            }
            catch (FormatException)
            {
                output.AppendLine("error: '" + rest + "' is not a number");
            }
            catch (Exception e) when (!(e is CrashException))
            {
                // The app's own code threw while handling what the person did: a crash.
                throw new CrashException(e);
            }
            return output.ToString();
        }

        public static void CheckCrash()
        {
            if (UiThread.Crash != null) throw new CrashException(UiThread.Crash);
        }

        static void OnUi(Action action) => UiThread.Invoke(action);

        static void Wait(int ms)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end && UiThread.Crash == null && !Phone.Ended) Thread.Sleep(Math.Min(20, ms));
        }

        static Activity Top => Phone.Top ?? throw new CommandException("no activity is shown");

        /// <summary>The roots a target is searched in: the top dialog, then the open drawer, then the activity.</summary>
        static IEnumerable<View> Roots()
        {
            if (Phone.TopDialog != null) yield return Phone.TopDialog.Window.DecorView;
            if (Phone.OpenedDrawer != null) yield return Phone.OpenedDrawer.DrawerLayout;
            yield return Top.Window.DecorView;
        }

        static IEnumerable<View> Visible(View v)
        {
            if (v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in Visible(c)) yield return d;
        }

        internal static string IdName(View v) => v.Id == -1 ? null : ResourceFiles.NameOf("Id", v.Id);

        /// <summary>A view by its id (Resource.Id name) or its visible text; a view with neither by its type, as `show` names it.</summary>
        internal static View Find(string target)
        {
            foreach (var root in Roots())
            {
                var found = Visible(root).FirstOrDefault(v => IdName(v) == target)
                    ?? Visible(root).FirstOrDefault(v => v is TextView t && t.Text.Trim() == target.Trim())
                    ?? Visible(root).FirstOrDefault(v => v.GetType().Name == target);
                if (found != null) return found;
            }
            throw new CommandException("no visible view '" + target + "'");
        }

        static T Find<T>(string target) where T : View
            => Find(target) as T ?? throw new CommandException("'" + target + "' is not a " + typeof(T).Name);

        /// <summary>"TARGET N": a view and a number, the number last.</summary>
        static (string, int) Numbered(string rest)
        {
            int space = rest.LastIndexOf(' ');
            if (space < 0) throw new CommandException("a target and a number are needed");
            return (rest.Substring(0, space), int.Parse(rest.Substring(space + 1)));
        }

        static ListView Row(string target, int n)
        {
            var list = Find<ListView>(target);
            if (n < 0 || n >= list.ChildCount) throw new CommandException($"the list has no row {n}");
            return list;
        }

        /// <summary>Escapes a person types: \n for Enter, \t for Tab, \\ for a backslash.</summary>
        static string Unescape(string text)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    sb.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else sb.Append(text[i]);
            }
            return sb.ToString();
        }

        static View Focused => (Phone.TopDialog?.Window ?? Top.Window).focus;

        /// <summary>Types into the focused view a key at a time, as the soft keyboard commits them.</summary>
        static void Type(string text)
        {
            var focused = Focused ?? throw new CommandException("no view has the focus");
            if (focused is Android.Webkit.WebView web) { web.page.Type(text); return; }
            var edit = focused as EditText ?? throw new CommandException("the focused view takes no text");
            foreach (var ch in text) edit.Insert(ch.ToString());
        }

        static void SetText(string rest)
        {
            int space = rest.IndexOf(' ');
            var target = space < 0 ? rest : rest.Substring(0, space);
            Find<EditText>(target).Text = space < 0 ? string.Empty : Unescape(rest.Substring(space + 1));
        }

        static void Key(string rest)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !Enum.TryParse<Keycode>(words[0], true, out var code)) throw new CommandException("no key '" + rest + "'");
            var meta = MetaKeyStates.None;
            if (words.Contains("ctrl")) meta |= MetaKeyStates.CtrlOn | MetaKeyStates.CtrlLeftOn;
            if (words.Contains("shift")) meta |= MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn;
            Top.DispatchKeyEvent(new KeyEvent(0, 0, KeyEventActions.Down, code, 0, meta));
            Top.DispatchKeyEvent(new KeyEvent(0, 0, KeyEventActions.Up, code, 0, meta));
        }

        static void Progress(string rest)
        {
            var (target, n) = Numbered(rest);
            var bar = Find<SeekBar>(target);
            bar.fromUser = true;
            try { bar.Progress = n; } finally { bar.fromUser = false; }
        }

        /// <summary>The page of the visible web view (asked for on the UI thread, driven from the command's).</summary>
        static BrowserPage WebPage() => UiThread.Invoke(() =>
            Roots().SelectMany(Visible).OfType<Android.Webkit.WebView>().FirstOrDefault(w => w.IsShown)?.page
            ?? throw new CommandException("no web view is shown"));

        static void OpenDrawer()
        {
            if (!Phone.Drawers.TryGetValue(Top, out var drawer)) throw new CommandException("this screen has no drawer");
            drawer.OpenDrawer();
        }

        static void Tap(View v)
        {
            if (!v.Enabled) throw new CommandException("'" + (IdName(v) ?? (v as TextView)?.Text) + "' is disabled");
            // A tap on a list row's content that takes no tap itself is the list's item click.
            for (var c = v; !c.Clickable && c.Parent != null; c = c.Parent)
                if (c.Parent is ListView list) { list.PerformItemClick(list.Children.ToList().IndexOf(c)); return; }
            v.Tap();
        }

        static void PressDialog(string which)
        {
            var dialog = Phone.TopDialog ?? throw new CommandException("no dialog is shown");
            if (!Enum.TryParse<DialogButton>(which, true, out var button) || !dialog.buttons.ContainsKey(button))
                throw new CommandException("the dialog has no " + which + " button");
            dialog.Press(button);
        }

        static void PickMenu(string id)
        {
            var activity = Top;
            var menu = Phone.PrepareMenu(activity);
            var itemId = ResourceFiles.IdOf("Id", id) ?? throw new CommandException("no Resource.Id." + id);
            var item = menu.FindItem(itemId) ?? throw new CommandException("the menu has no item " + id);
            if (!item.IsVisible) throw new CommandException("menu item " + id + " is hidden");
            activity.OnOptionsItemSelected(item);
        }

        static void Back()
        {
            var dialog = Phone.TopDialog;
            if (dialog != null)
            {
                if (dialog.cancelable) dialog.Cancel();
                return;
            }
            Top.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
            Top.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
        }

        static void Quit()
        {
            foreach (var a in Phone.Activities.ToList()) a.Finish();
        }

        static string Show()
        {
            var sb = new StringBuilder();
            var activity = Top;
            var bar = (activity as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
            sb.AppendLine($"activity: {activity.GetType().Name} \"{activity.Title}\"" + (bar == null ? "" : bar.IsShowing ? " (action bar shown)" : " (action bar hidden)"));
            Describe(sb, activity.Window.DecorView, 0);
            if (Phone.OpenedDrawer != null)
            {
                sb.AppendLine("drawer: open");
                Describe(sb, Phone.OpenedDrawer.DrawerLayout, 0);
            }
            foreach (var d in Phone.Dialogs)
            {
                sb.AppendLine("dialog:" + (d.title != null ? $" \"{d.title}\"" : "") + (d.message != null ? $" message \"{d.message}\"" : "")
                    + string.Concat(d.buttons.OrderBy(b => -(int)b.Key).Select(b => $" [{b.Key.ToString().ToLower()}: {b.Value.Text}]")));
                if (d.view != null) Describe(sb, d.view, 0);
            }
            sb.AppendLine(Keyboard.Shown
                ? $"keyboard: shown for {Label(Keyboard.Target)} (input type {Keyboard.Info.InputType}; ime {Keyboard.Info.ImeOptions})"
                : "keyboard: hidden");
            foreach (var l in Phone.TakeLog()) sb.AppendLine("log: " + l);
            return sb.ToString();
        }

        static string Label(View v) => IdName(v) ?? v.GetType().Name;

        static void Describe(StringBuilder sb, View v, int depth)
        {
            if (v.Visibility != ViewStates.Visible) return;
            if (!v.IsDecor)
            {
                var parts = new List<string> { IdName(v) != null ? $"{v.GetType().Name} {IdName(v)}" : v.GetType().Name };
                if (v is TextView t && !(v is EditText && t.Text.Length == 0)) parts.Add($"\"{Escape(t.Text)}\"");
                if (v is CompoundButton c) parts.Add(c.Checked ? "checked" : "unchecked");
                if (v is SeekBar s) parts.Add($"progress {s.Progress}/{s.Max}");
                if (v is Spinner sp && sp.Adapter is ArrayAdapter a && sp.SelectedItemPosition >= 0) parts.Add($"selected {sp.SelectedItemPosition} \"{a.GetItem(sp.SelectedItemPosition)}\"");
                if (v is Android.Webkit.WebView w) parts.Add("url " + (w.Url ?? "(none)"));
                if (v is ImageView i && i.ImageResource != 0) parts.Add("image " + ResourceFiles.NameOf("Drawable", i.ImageResource));
                if (!v.Enabled) parts.Add("disabled");
                if (v.IsFocused) parts.Add("focused");
                sb.Append(' ', 2 + depth * 2).AppendLine(string.Join(" ", parts));
                depth++;
            }
            if (v is ListView list)
            {
                for (int i = 0; i < list.ChildCount; i++)
                {
                    sb.Append(' ', 2 + depth * 2).AppendLine($"row {i}:");
                    Describe(sb, list.GetChildAt(i), depth + 1);
                }
                return;
            }
            if (v is Spinner || v is Android.Webkit.WebView) return;
            if (v is ViewGroup g)
                foreach (var child in g.Children.ToList()) Describe(sb, child, depth);
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n");
    }

    public class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    /// <summary>An exception the app left unhandled: it ends the run, as a crash would.</summary>
    public class CrashException : Exception
    {
        public CrashException(Exception inner) : base("the app crashed: " + inner, inner) { }
    }
}
