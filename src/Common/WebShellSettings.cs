/*
 * Holds app-wide settings as static properties and tracks a daily usage quota for advanced code
 * completion in the app's shared preferences. The quota getter reads a start time and a minute
 * counter from preferences and gets the current UTC time from a web clock or the device clock.
 * Once the window has run past 1,430 minutes, it clears the start, re-enables advanced completion
 * and resets the counter. A JSON model and a string-to-long converter decode the clock service
 * reply, and an emulator check inspects the build fingerprint and device identifiers.
 */
using Android.App;
using Plugin.CurrentActivity;
using System;
using System.Globalization;
using System.Net;
using Android.Provider;
using Android.Content;
using Android.Net;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using Android.Util;
using Android.OS;
using WebShell.Activities;
using Debug = System.Diagnostics.Debug;

namespace WebShell.Common
{
    /// <summary>
    /// Every member is static, so one set of values is shared by the whole process; properties with
    /// an internal setter can be assigned only from inside this assembly.
    /// </summary>
    public static class WebShellSettings
    {
        public static bool AutoFindEntry { get; set; } = true;
        public static bool WriteConsoleRead { get; set; } = true;
        public static bool LoadLastSavedSource { get; set; } = false;
        public static bool ShowCpuUsageWhileExecuting { get; set; } = true;
        public static bool EnableHtmlUi { get; set; } = true;
        public static bool EnableAndroidNativeUi { get; set; } = true;
        public static bool EnableBasicDebugging { get; internal set; } = false;
        public static bool AdjustEditorSizeOnOpenKeyboard { get; set; } = true;
        public static bool HideActionBarOnScrollDown { get; set; } = true;
        public static bool HideTabsOnScrollDown { get; set; } = true;
        public static bool HideBottomBarOnEditor { get; set; } = false;
        public static bool EnableInAppKeyboard { get; set; } = false;
        public static bool EnableCodeCompletion { get; set; } = true;
        public static bool EnableAdvancedCodeCompletion { get; set; } = true;
        public static bool EnableHardwareAcceleration { get; set; } = true;
        public static bool MultiArrayToJagged { get; set; } = false;
        public static bool EnableLiveErrorCheck { get; set; } = false;
        public static bool EnableUnsafeCode { get; set; } = false;
        public static bool OverrideEditorKeyboardEvents { get; set; } = false;
        public static bool AutoSaveSource { get; set; } = true;
        public static bool ShowUndoAndRedoAsIcons { get; internal set; } = true;
        public static bool EnableLineWrapping { get; internal set; } = false;
        public static bool IndentedLineWrapping { get; internal set; } = false;
        public static bool SerializeAndShowAsTree { get; internal set; } = false;
        public static bool EnableRoslynAdditionalDocumentsWorkaround { get; internal set; } = true;
        public static bool CompileWithRoslyn { get; internal set; } = true;
        public static bool AlignAutoCompleteToLeft { get; internal set; } = true;
        
        public static bool CenteredConsoleInputDialog { get; internal set; } = false;
        public static bool ShowDescriptionAtCursor { get; internal set; } = false;
        public static bool ForceGarbageCollectAfterRun { get; internal set; } = false;
        public static bool AlignAutoCompleteToTop { get; internal set; } = false;
        
        internal static DateTime LastDebugBannerUpdate { get; set; } = DateTime.MinValue;
        internal static DateTime LastCodeBannerUpdate { get; set; } = DateTime.MinValue;
        
        internal static bool ShowAds { get; set; }
        internal static bool RegenerateQuickSymbolBar { get; set; } = true;
        public static bool EnableQuickBar { get; internal set; } = true;
        public static bool UseDialogForConsoleInput { get; internal set; } = false;
        public static bool AppLightTheme { get; internal set; } = false;

        internal static bool InAppBillingsInited { get; set; } = false;

        public static bool LiveRoslynCompileErrors { get; internal set; } = false;
        public static int LiveRoslynCompileErrorsKeystrokesTrigger { get; internal set; }
        public static bool FullscreenMode { get; internal set; }
        public static bool ShowDescriptionAtCursorSingleLine { get; internal set; } = false;
        public static bool UseAlternativeInputConnection { get; internal set; } = false;
        public static bool UseUnmodifiedInputConnection { get; internal set; } = false;

        /// <summary>
        /// Needs a current activity from CrossCurrentActivity to open the private WebShell
        /// preferences, in both the getter and the setter.
        /// </summary>
        internal static int AdvancedAutoCompletionMinutesToday {
            get
            {
                var activity = CrossCurrentActivity.Current.Activity;
                var prefs = activity.GetSharedPreferences("WebShell", FileCreationMode.Private);

                int result;
                // The window check runs only on the first read in a process; later reads go
                // straight to returning the stored counter.
                if (AdvancedAutoCompletionMinutesTodayInited == false)
                {
                    using (var editor = prefs.Edit())
                    {
                        // get current date time
                        var currentDateTime = GetCurrentUtcTime();
                        // An empty stored start means no window is open, so the current time
                        // becomes the start and the elapsed time comes out as zero.
                        var startDateTimeString = prefs.GetString("AdvancedCompletionQuotaStartDateTime", string.Empty);
                        if (string.IsNullOrWhiteSpace(startDateTimeString))
                        {
                            startDateTimeString = currentDateTime;
                            editor.PutString("AdvancedCompletionQuotaStartDateTime", startDateTimeString);
                        }

                        // Both strings must match dateFormat exactly; a mismatch makes ParseExact
                        // throw out of the getter before Commit, leaving preferences and the
                        // inited flag unchanged.
                        var i1 = DateTime.ParseExact(currentDateTime, dateFormat, CultureInfo.InvariantCulture);
                        var i2 = DateTime.ParseExact(startDateTimeString, dateFormat, CultureInfo.InvariantCulture);

                        var timeDiff = i1.Subtract(i2);
                        var minutesPassed = timeDiff.TotalMinutes;
                        // 1,430 minutes is 23 hours 50 minutes; for example, a gap of 1,435
                        // minutes resets the quota, while a gap of 1,200 minutes keeps it.
                        if (minutesPassed >= 23 * 60 + 50)
                        {
                            // reset time
                            editor.PutString("AdvancedCompletionQuotaStartDateTime", string.Empty);
                            // The start is cleared rather than set to now, so a new window opens
                            // on the first read of a later process, because this process marks
                            // itself inited below.
                            editor.PutBoolean("EnableAdvancedCodeCompletion", true);
                            EnableAdvancedCodeCompletion = true;
                            minutesPassed = 0;
                        }
                        else
                        {
                            // Inside the window this variable takes the stored counter, not the
                            // elapsed minutes, so the counter is written back unchanged.
                            minutesPassed = prefs.GetInt("AdvancedAutoCompletionMinutesToday", 0);
                        }
                        editor.PutInt("AdvancedAutoCompletionMinutesToday", (int)minutesPassed);
                        editor.Commit();
                        AdvancedAutoCompletionMinutesTodayInited = true;
                        result = (int)minutesPassed;
                    }
                }
                else
                {
                    return prefs.GetInt("AdvancedAutoCompletionMinutesToday", 0);
                }
                return result;
            }
            // Writes the counter straight to preferences; it leaves the start time and the inited
            // flag alone, so it never triggers a reset.
            set
            {
                var activity = CrossCurrentActivity.Current.Activity;
                var prefs = activity.GetSharedPreferences("WebShell", FileCreationMode.Private);
                using (var editor = prefs.Edit())
                {
                    editor.PutInt("AdvancedAutoCompletionMinutesToday", value);
                    editor.Commit();
                }
            }
        }

        public static bool SaveOnExit { get; internal set; } = false;
        public static bool AllowEditorToControlInput { get; internal set; } = false;

        /// <summary>
        /// Neither T nor Z is a format specifier, so both are matched as literal characters;
        /// minutes are the finest unit kept.
        /// </summary>
        static string dateFormat = "yyyy-MM-ddTHH:mmZ";
        /// <summary>
        /// Only the getter sets this, and nothing here sets it back to false, so the window check
        /// runs once per process.
        /// </summary>
        static bool AdvancedAutoCompletionMinutesTodayInited = false;

        /// <summary>
        /// Returns the clock service's currentDateTime string as received, so it must already be in
        /// dateFormat for the getter to parse it.
        /// </summary>
        private static string GetCurrentUtcTime()
        {
            try
            {
                ConnectivityManager cm = (ConnectivityManager)((Context)CrossCurrentActivity.Current.Activity).GetSystemService(Context.ConnectivityService);
                // Throwing here sends a device without a connected network straight to the
                // device-clock fallback.
                if (cm.ActiveNetworkInfo == null || !cm.ActiveNetworkInfo.IsConnected)
                    throw new ApplicationException("No internet connection");

                using (var client = new WebClient())
                {
                    // Any failure here, in the download or in deserializing, is also caught and
                    // replaced by the device clock.
                    var res = client.DownloadString("http://worldclockapi.com/api/json/utc/now");
                    var webResponse = JsonConvert.DeserializeObject<WorldClockApiResponse>(res);

                    return webResponse.CurrentDateTime;
                }
            }
            catch(Exception)
            {
                // otherwise, use the device clock
                return DateTime.UtcNow.ToString(dateFormat, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns false when the fingerprint is null; otherwise it returns true if the fingerprint
        /// contains either listed substring or the device matches one of two fixed Android ID and
        /// serial pairs.
        /// </summary>
        public static bool isEmulator()
        {
            var fingerprint = Android.OS.Build.Fingerprint;
            bool result = false;
            if (fingerprint != null)
            {
                string androidId = Android.Provider.Settings.Secure.GetString(CrossCurrentActivity.Current.Activity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                string serNumb = Android.OS.Build.Serial;

                // Both values must match within one pair; a matching ID combined with the other
                // pair's serial does not count.
                bool knownEmulatorSerial = (androidId == "f32d6c92c4a21818" && serNumb == "W3D7N16527000573") ||
                                           (androidId == "23e776384f50d2b2" && serNumb == "YOGA516D5B01");


                /*
                 * cheap method to detect android emulators 
                 */
                result = fingerprint.Contains("vbox") || fingerprint.Contains("vsemu") || knownEmulatorSerial;
            }

            return result;


        }
    }

    /// <summary>
    /// Shape of the clock service's JSON reply; only CurrentDateTime is read by the code here.
    /// </summary>
    class WorldClockApiResponse
    {
        /// <summary>
        /// ParseStringConverter reads this value as a string and parses it to a long, so a quoted
        /// number is expected.
        /// </summary>
        [JsonProperty("$id")]
        [JsonConverter(typeof(ParseStringConverter))]
        public long Id { get; set; }

        [JsonProperty("currentDateTime")]
        public string CurrentDateTime { get; set; }

        [JsonProperty("utcOffset")]
        public DateTimeOffset UtcOffset { get; set; }

        [JsonProperty("isDayLightSavingsTime")]
        public bool IsDayLightSavingsTime { get; set; }

        [JsonProperty("dayOfTheWeek")]
        public string DayOfTheWeek { get; set; }

        [JsonProperty("timeZoneName")]
        public string TimeZoneName { get; set; }

        [JsonProperty("currentFileTime")]
        public long CurrentFileTime { get; set; }

        [JsonProperty("ordinalDate")]
        public string OrdinalDate { get; set; }

        [JsonProperty("serviceResponse")]
        public object ServiceResponse { get; set; }
    }

    /// <summary>
    /// Maps longs to and from JSON strings: reading parses a string token with Int64.TryParse, and
    /// writing emits the number's decimal text.
    /// </summary>
    internal class ParseStringConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(long) || t == typeof(long?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null without reading further.
            if (reader.TokenType == JsonToken.Null) return null;
            // For example, the token "42" gives 42, while "4x" fails TryParse and throws below.
            var value = serializer.Deserialize<string>(reader);
            long l;
            if (Int64.TryParse(value, out l))
            {
                return l;
            }
            throw new Exception("Cannot unmarshal type long");
        }

        /// <summary>
        /// Mirror of ReadJson: null stays null, and 42 is written as the string "42".
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            var value = (long)untypedValue;
            serializer.Serialize(writer, value.ToString());
            return;
        }

        /// <summary>
        /// A shared instance; the attribute on Id refers to the converter by type, not through this
        /// field.
        /// </summary>
        public static readonly ParseStringConverter Singleton = new ParseStringConverter();
    }
}
