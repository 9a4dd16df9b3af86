// Stand-in for Mono.Android's small namespaces: Android.OS, Android.Provider, Android.Net,
// Android.Net.Http, Android.Manifest, Android.Resource, Android.Graphics, Android.Util and
// Android.Text. Device facts are fixed stand-in values; no network is connected.
using System;
using System.IO;

namespace Android.OS
{
    /// <summary>
    /// Holds no values in this stub, unlike Android's Bundle, which stores keyed values for saved
    /// state and extras.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public static class Build
    {
        public static string Serial => "STANDIN0001";
        public static string Fingerprint => "standin/phone/phone:10/QQ1A/1:user/release-keys";

        public static class VERSION
        {
            /// <summary>API level 29 (Android 10).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)29;
        }
    }

    public enum BuildVersionCodes { }

    public static class Environment
    {
        /// <summary>The folder named by EXTERNAL_STORAGE, or one under the system temp folder.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                if (string.IsNullOrWhiteSpace(dir)) dir = Path.Combine(Path.GetTempPath(), "webshell-phone", "sdcard");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(Path.GetFullPath(dir).TrimEnd('/'));
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(Android.Content.ContentResolver resolver, string name)
                => name == AndroidId ? "5ad0000000000001" : null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        /// <summary>
        /// Takes whatever follows the last slash of the whole text, so a trailing slash gives an
        /// empty segment; Android's Uri skips empty segments and returns the last named one.
        /// </summary>
        public string LastPathSegment => text.Substring(text.LastIndexOf('/') + 1);
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => false;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>The stand-in phone has no network connected.</summary>
        public NetworkInfo ActiveNetworkInfo => null;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object { }

    public class SslErrorHandler : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub; on Android it stops the page load that ran into the SSL
        /// error.
        /// </summary>
        public void Cancel() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    /// <summary>Framework resources the app names: stand-in constants.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842872;
        }
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

    public class Typeface : Java.Lang.Object
    {
        public static readonly Typeface Default = new Typeface();
    }

    public struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
        public static Color Transparent => new Color(0, 0, 0, 0);
        public override string ToString() => $"#{A:x2}{R:x2}{G:x2}{B:x2}";
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
    }

    public class Bitmap : Java.Lang.Object { }

    public class Paint : Java.Lang.Object { }

    namespace Drawables
    {
        public class Drawable : Java.Lang.Object
        {
            public int Alpha { get; set; } = 255;
        }

        public class ColorDrawable : Drawable
        {
            public ColorDrawable(Color color) { Color = color; }
            public Color Color { get; }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        MaskClass = 0xf,
        MaskVariation = 0xff0,
        TextVariationPersonName = 0x60,
        TextVariationVisiblePassword = 0x90,
        MaskFlags = 0xfff000,
        TextFlagCapSentences = 0x4000,
        TextFlagMultiLine = 0x20000,
        TextFlagNoSuggestions = 0x80000,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount;
        }
        public System.Collections.Generic.IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    namespace Method
    {
        public class ScrollingMovementMethod : Java.Lang.Object { }
    }
}
