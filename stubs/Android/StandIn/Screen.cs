// Stand-in machinery (no Android counterpart): the screen (1080 x 1920 px) and the soft keyboard,
// which takes 40% of the screen off the window while it shows.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;

namespace StandIn
{
    public static class Screen
    {
        public static int Width { get; private set; } = 1080;
        public static int Height { get; private set; } = 1920;
        public static int WindowHeight => Height - (Keyboard.Shown ? (int)(Height * 0.4) : 0);

        internal static void Rotate()
        {
            (Width, Height) = (Height, Width);
        }

        static IEnumerable<View> Tree(View v)
        {
            yield return v;
            if (v is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in Tree(c)) yield return d;
        }

        /// <summary>Runs a change of the window's size: views whose size changed get OnSizeChanged, then the global layout listeners run.</summary>
        internal static void Resize(System.Action change)
        {
            var activity = Phone.Top;
            if (activity == null) { change(); return; }
            var views = Tree(activity.Window.DecorView).ToList();
            var before = views.ToDictionary(v => v, v => (v.Width, v.Height));
            change();
            foreach (var v in views)
            {
                var (w, h) = before[v];
                if (v.Width != w || v.Height != h) v.OnSizeChanged(v.Width, v.Height, w, h);
            }
            Layout(activity);
        }

        internal static void Layout(Activity activity)
        {
            if (activity == null || activity.finished) return;
            activity.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        }
    }

    public static class Keyboard
    {
        public static bool Shown { get; private set; }
        public static View Target { get; private set; }
        public static EditorInfo Info { get; private set; }

        /// <summary>Shows the keyboard for a view; a new view is asked for its input connection, as an IME does.</summary>
        internal static void Show(View view)
        {
            if (Target != view || !Shown)
            {
                var info = new EditorInfo();
                view.OnCreateInputConnection(info);
                Target = view;
                Info = info;
            }
            if (!Shown) UiThread.Run(() => Screen.Resize(() => Shown = true));
        }

        internal static void Hide()
        {
            if (!Shown) return;
            UiThread.Run(() => Screen.Resize(() => { Shown = false; Target = null; }));
        }
    }
}
