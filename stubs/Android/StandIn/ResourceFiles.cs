// Stand-in machinery for Android's resource system: maps the app's Resource ids to names and
// reads the resource files (layout, menu, values) and the manifest from the app's output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class ResourceFiles
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        static Type Class(string name)
            => Phone.App.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null).GetNestedType(name);

        public static string NameOf(string kind, int value)
            => Class(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == value)?.Name;

        public static int? IdOf(string kind, string name)
        {
            var field = Class(kind)?.GetField(name);
            return field == null ? null : (int?)(int)field.GetRawConstantValue();
        }

        static XElement Load(string folder, string name) => XElement.Load(Path.Combine(Phone.AppDirectory, "Resources", folder, name + ".xml"));

        /// <summary>
        /// A missing string gives null here; Android throws Resources.NotFoundException.
        /// </summary>
        public static string GetString(int id) => GetString(NameOf("String", id));

        public static string GetString(string name)
            => Load("values", "strings").Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;

        static string Text(string value) => value != null && value.StartsWith("@string/") ? GetString(value.Substring(8)) : value;

        static int IdFrom(string value) => IdOf("Id", value.Substring(value.IndexOf('/') + 1)) ?? throw new InvalidOperationException("no Resource.Id." + value);

        public static IEnumerable<(int Id, string Title)> MenuItems(int menuRes)
            => Load("menu", NameOf("Menu", menuRes)).Elements("item")
                .Select(e => (IdFrom((string)e.Attribute(android + "id")), Text((string)e.Attribute(android + "title"))));

        static readonly Dictionary<string, Type> widgets = new Dictionary<string, Type>
        {
            ["FrameLayout"] = typeof(FrameLayout), ["LinearLayout"] = typeof(LinearLayout), ["RelativeLayout"] = typeof(RelativeLayout),
            ["TextView"] = typeof(TextView), ["Button"] = typeof(Button), ["EditText"] = typeof(EditText), ["CheckBox"] = typeof(CheckBox),
            ["RadioGroup"] = typeof(RadioGroup), ["RadioButton"] = typeof(RadioButton), ["Spinner"] = typeof(Spinner), ["SeekBar"] = typeof(SeekBar),
            ["ScrollView"] = typeof(ScrollView), ["HorizontalScrollView"] = typeof(HorizontalScrollView), ["ListView"] = typeof(ListView),
            ["ImageView"] = typeof(ImageView), ["WebView"] = typeof(Android.Webkit.WebView),
            ["android.support.v7.widget.Toolbar"] = typeof(Android.Support.V7.Widget.Toolbar),
            ["com.google.android.gms.ads.AdView"] = typeof(Android.Gms.Ads.AdView),
        };

        public static View InflateLayout(Context context, int layoutRes, ViewGroup parent)
            => Create(context, Load("layout", NameOf("Layout", layoutRes)), parent);

        static int Size(string value) => value switch
        {
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            _ => int.Parse(new string(value.TakeWhile(char.IsDigit).ToArray())),
        };

        /// <summary>Makes a view from its tag (a stand-in widget, or an app class by namespace and name) with its (Context, IAttributeSet) constructor.</summary>
        static View Create(Context context, XElement element, ViewGroup parent)
        {
            var tag = element.Name.LocalName;
            var type = widgets.TryGetValue(tag, out var known) ? known : Phone.App.GetType(tag, true);
            // The attribute set is always null, so app views read none of their custom XML
            // attributes as they would on Android.
            var view = (View)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { context, null }, null);
            string Attr(string name) => (string)element.Attribute(android + name);

            // Only id, text, checked, max, orientation, visibility and the layout sizes are read;
            // every other attribute is ignored.
            if (Attr("id") != null) view.Id = IdFrom(Attr("id"));
            if (view is TextView text && Attr("text") != null) text.Text = Text(Attr("text"));
            if (view is CompoundButton button && Attr("checked") != null) button.Checked = Attr("checked") == "true";
            if (view is ProgressBar bar && Attr("max") != null) bar.Max = int.Parse(Attr("max"));
            if (view is LinearLayout linear) linear.Orientation = Attr("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (Attr("visibility") != null) view.Visibility = Enum.Parse<ViewStates>(Attr("visibility"), true);
            var lp = parent?.GenerateDefaultLayoutParams() ?? new ViewGroup.LayoutParams(0, 0);
            lp.Width = Size(Attr("layout_width"));
            lp.Height = Size(Attr("layout_height"));
            view.LayoutParameters = lp;

            if (view is ViewGroup group)
                foreach (var child in element.Elements()) group.AddView(Create(context, child, group));
            return view;
        }
    }

    /// <summary>Properties/AndroidManifest.xml: the package, its version, its label and the permissions it asks for.</summary>
    public static class AppManifest
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static XElement Root => XElement.Load(Path.Combine(Phone.AppDirectory, "Properties", "AndroidManifest.xml"));
        public static string Package => (string)Root.Attribute("package");
        public static string VersionName => (string)Root.Attribute(android + "versionName");
        public static string Label => (string)Root.Element("application")?.Attribute(android + "label");
        public static HashSet<string> Permissions
            => Root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToHashSet();
    }
}
