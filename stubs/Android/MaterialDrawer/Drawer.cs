// Stand-in for the MaterialDrawer library (Mikepenz.MaterialDrawer): a navigation drawer whose
// content is its container items' views. The phone's `drawer` command opens it.
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mikepenz.MaterialDrawer.Holders;
using Mikepenz.MaterialDrawer.Models.Interfaces;
using StandIn;

namespace Mikepenz.MaterialDrawer
{
    public class Drawer : Java.Lang.Object
    {
        internal Drawer(Activity activity, List<IDrawerItem> items, IOnDrawerListener listener)
        {
            Listener = listener;
            DrawerLayout = new LinearLayout(activity) { Orientation = Orientation.Vertical };
            RecyclerView = new Android.Support.V7.Widget.RecyclerView(activity);
            // Only container items that carry a view are added, so primary and other item kinds
            // are never drawn here, whereas MaterialDrawer lists every item it is given.
            foreach (var item in items)
                if (item is Models.ContainerDrawerItem c && c.View != null) DrawerLayout.AddView(c.View);
            new Window(activity).SetContent(DrawerLayout);
            Phone.Drawers[activity] = this;
        }

        internal IOnDrawerListener Listener { get; }
        public ViewGroup DrawerLayout { get; }
        public Android.Support.V7.Widget.RecyclerView RecyclerView { get; }
        public bool IsDrawerOpen { get; private set; }

        public void OpenDrawer()
        {
            if (IsDrawerOpen) return;
            IsDrawerOpen = true;
            Listener?.OnDrawerOpened(DrawerLayout);
        }

        public void CloseDrawer()
        {
            if (!IsDrawerOpen) return;
            IsDrawerOpen = false;
            Listener?.OnDrawerClosed(DrawerLayout);
        }

        /// <summary>
        /// Both do nothing in this stub; in MaterialDrawer, SetSelection selects the item with that
        /// identifier and UpdateBadge changes that item's badge.
        /// </summary>
        public void SetSelection(long identifier, bool fireOnClick) { }
        public void UpdateBadge(long identifier, StringHolder badge) { }

        public interface IOnDrawerItemClickListener { bool OnItemClick(View view, int position, IDrawerItem drawerItem); }

        public interface IOnDrawerListener
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
        }
    }

    public class DrawerBuilder : Java.Lang.Object
    {
        Activity activity;
        Drawer.IOnDrawerListener listener;
        readonly List<IDrawerItem> items = new List<IDrawerItem>();

        public DrawerBuilder WithActivity(Activity activity) { this.activity = activity; return this; }
        /// <summary>
        /// The toolbar, saved state, first-launch, fullscreen and width settings are all ignored by
        /// this stub.
        /// </summary>
        public DrawerBuilder WithToolbar(Android.Support.V7.Widget.Toolbar toolbar) => this;
        public DrawerBuilder AddDrawerItems(params IDrawerItem[] drawerItems) { items.AddRange(drawerItems); return this; }
        public DrawerBuilder WithOnDrawerListener(Drawer.IOnDrawerListener onDrawerListener) { listener = onDrawerListener; return this; }
        public DrawerBuilder WithSavedInstance(Bundle savedInstance) => this;
        public DrawerBuilder WithShowDrawerOnFirstLaunch(bool show) => this;
        public DrawerBuilder WithFullscreen(bool fullscreen) => this;
        public DrawerBuilder WithDrawerWidthPx(int drawerWidthPx) => this;
        public Drawer Build() => new Drawer(activity, items, listener);
    }
}

namespace Mikepenz.MaterialDrawer.Holders
{
    public class StringHolder : Java.Lang.Object
    {
        public StringHolder(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Mikepenz.MaterialDrawer.Models.Interfaces
{
    public interface IDrawerItem { }
}

namespace Mikepenz.MaterialDrawer.Models
{
    public class ContainerDrawerItem : Java.Lang.Object, IDrawerItem
    {
        public View View { get; private set; }
        public ContainerDrawerItem WithView(View view) { View = view; return this; }
    }

    public class PrimaryDrawerItem : Java.Lang.Object, IDrawerItem
    {
        public StringHolder Name { get; } = new StringHolder(string.Empty);
    }
}

namespace Mikepenz.MaterialDrawer.Utils
{
    public class RecyclerViewCacheUtil : Java.Lang.Object
    {
        public static RecyclerViewCacheUtil Instance { get; } = new RecyclerViewCacheUtil();
        public RecyclerViewCacheUtil WithCacheSize(int cacheSize) => this;
        public void Init(Drawer drawer) { }
    }
}
