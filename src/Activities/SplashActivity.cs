/*
 * Startup screen that copies stored preferences into the static WebShellSettings, decides whether
 * ads show from the in-app purchase state, asks for storage and location permission, writes a
 * sample web project to external storage, then opens CodeActivity and closes itself. LoadSettings
 * runs synchronously in OnCreate, and the remaining steps run in order inside one UI-thread async
 * block. The purchase check comes before the permission request, and the sample is written only
 * after that request has finished, since writing needs storage access. LoadSettings and
 * IsAppBought share the private "WebShell" preferences file, where IsAppBought caches the last
 * purchase for offline use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Content.Res;
using Android.Views;
using Android.Provider;

using Newtonsoft.Json;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Android.Runtime;

using WebShell.Common;

using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

using Plugin.CurrentActivity;

using static Android.Support.V4.App.ActivityCompat;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;

namespace WebShell.Activities
{
    /// <summary>
    /// NoHistory keeps this screen out of the back stack, so Back from CodeActivity does not return
    /// here. The listed configuration changes are handled by the activity rather than recreating
    /// it, so the startup block in OnCreate does not run a second time on rotation.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", MainLauncher = true, NoHistory =true, ScreenOrientation=global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Holds the permission names that RequestPermissionsManually finds not granted, so they
        /// can be requested in one call.
        /// </summary>
        List<string> _permission;
        bool permissionsDone;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetTheme(Resource.Style.Theme_NoTitleBarActivity);
            SetContentView(Resource.Layout.SplashActivity);
            // Registers this activity with the CurrentActivity plugin, which the permission and
            // billing plugins use to show their dialogs; it must happen before the async block
            // below calls them.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            LoadSettings();

            // The lambda is async void, so its awaits resume on the UI thread, and the Toasts and
            // StartActivity calls it reaches run there. Exceptions escaping it would not be
            // observed, which is why each awaited helper catches its own.
            RunOnUiThread(async () =>
            {
                bool isAppBought = await IsAppBought();
                WebShellSettings.ShowAds = !isAppBought;
                await CheckAndGrantPermissions();

                string directory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                string helloWorldExample = System.IO.Path.Combine(directory, "WebShell", "examples", "hello_world");
                try
                {
                    // Any I/O error, for example when storage permission was refused, is swallowed
                    // so the editor still opens without the sample.
                    if (!System.IO.Directory.Exists(helloWorldExample)) CreateHelloWorldExample();
                }
                catch (Exception)
                {
                }
                StartActivity(new Intent(this, typeof(CodeActivity)));
                // Finish runs two seconds after CodeActivity is started, so the splash closes only
                // after that delay.
                await Task.Delay(2000);
                Finish();
            });
        }

        /// <summary>
        /// Public and static so it can be called from elsewhere without this activity.
        /// CreateDirectory also builds the missing WebShell and examples folders and does nothing
        /// if the folder exists, and WriteAllText replaces existing files, so calling it again
        /// resets the sample to this content.
        /// </summary>
        public static void CreateHelloWorldExample()
        {
            string directory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            string helloWorldExample = System.IO.Path.Combine(directory, "WebShell", "examples", "hello_world");
            System.IO.Directory.CreateDirectory(helloWorldExample);

            // The page loads styles.css and textSetter.js by relative name, so those two file
            // names must match the ones written below.
            System.IO.File.WriteAllText(System.IO.Path.Combine(helloWorldExample, "index.html"),
@"<html>
  <header>
    <title>This is title</title>
	<link rel='stylesheet' href='styles.css'>
    <script src='textSetter.js'></script>
  </header>
  <body>
    <div id='hello'>Hello world</div>
    <button class='roundedButton' onclick=""setText('Button clicked')"">Click me </button >
  </body>
</html>");
            System.IO.File.WriteAllText(System.IO.Path.Combine(helloWorldExample, "styles.css"),
@"/* Make the rounded button class have rounded borders */
.roundedButton {
border-radius: 40%;
}


/* Change button color while it is being clicked */
button:active {
  background-color: darkgray;
} ");
            System.IO.File.WriteAllText(System.IO.Path.Combine(helloWorldExample, "textSetter.js"),
@"function setText(val)
{
  var elem = document.getElementById('hello'); //get the html element with id 'hello'
  elem.innerHTML = val;
  elem.style.color = 'red';
  console.log(val);
}");
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Returns at once if storage is already granted. Otherwise it asks for storage and
        /// location together, and only the storage result decides whether the warning Toast
        /// appears, so a refused location permission shows nothing. Any plugin exception is
        /// swallowed and startup continues.
        /// </summary>
        async Task CheckAndGrantPermissions()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status == PermissionStatus.Granted) return;

                if (status != PermissionStatus.Granted)
                {
                    bool shouldShowStoragePermissionRationale = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage)
                    || await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location);
                    // If the result map has no storage entry, status keeps the value from the
                    // earlier check and so still counts as not granted.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage, Permission.Location);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }

                if (status != PermissionStatus.Granted)
                {
                    Toast.MakeText(this, "Storage permission not granted", ToastLength.Long).Show();
                }
            }
            catch (Exception)
            {
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Passes the system result to the permissions plugin; this is what completes the task
            // awaited by RequestPermissionsAsync in CheckAndGrantPermissions.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Checks five manifest permissions one by one and requests only those not yet granted. The
        /// request code passed is the number of permissions requested, for example 2 when only the
        /// two storage permissions are missing.
        /// </summary>
        void RequestPermissionsManually()
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    _permission.Add(Android.Manifest.Permission.ReadExternalStorage);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    _permission.Add(Android.Manifest.Permission.WriteExternalStorage);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Internet) != Android.Content.PM.Permission.Granted)
                {
                    _permission.Add(Android.Manifest.Permission.Internet);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted)
                {
                    _permission.Add(Android.Manifest.Permission.AccessCoarseLocation);
                }
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    _permission.Add(Android.Manifest.Permission.AccessFineLocation);
                }
                if (_permission.Count > 0)
                {
                    var permArray = _permission.ToArray();
                    RequestPermissions(permArray, permArray.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when a "remove_all_ads" purchase is Purchased or PaymentPending. If
        /// connecting or querying fails, it falls back to the purchase cached in preferences. The
        /// finally block runs on every return path.
        /// </summary>
        async Task<bool> IsAppBought()
        {
            try
            {
                try
                {
                    var android_uid = Android.Provider.Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
                    var cx_serial = Build.Serial;
                    // For these two fixed AndroidId and serial pairs the result is false without
                    // contacting billing; the finally block still disconnects and sets the init
                    // flag.
                    if ((android_uid == "0000000000000001" && cx_serial == "DEVICE_SERIAL_1") || (android_uid == "0000000000000002" && cx_serial == "DEVICE_SERIAL_2"))
                    {
                        return false;
                    }

                    var connected = await CrossInAppBilling.Current.ConnectAsync();

                    // A failed connection is turned into an exception so that control goes to the
                    // cached-purchase fallback below.
                    if (!connected)
                    {
                        //Couldn't connect
                        throw new ApplicationException("Failed to connect to Google servers");
                    }

                    var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
                    if(purchases!=null && purchases.Count() > 0)
                    {
                        // Filters only a non-empty list. Where is lazy, so the Count and First
                        // calls below enumerate the filtered sequence again.
                        purchases = purchases.Where(x => x.ProductId == "remove_all_ads");
                    }
                    if (purchases != null && purchases.Count() != 0)
                    {
                        // Only the first matching purchase is checked, even if there are several.
                        var purchase = purchases.First();
                        if (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.PaymentPending)
                        {
                            try
                            {
                                // Caches the whole purchase as JSON so that a later offline start
                                // can still treat the app as bought.
                                var prefs = GetSharedPreferences("WebShell", FileCreationMode.Private);
                                using (var edit = prefs.Edit())
                                {
                                    edit.PutString("PurchaseInfo", JsonConvert.SerializeObject(purchase));
                                    edit.Commit();
                                }
                            }
                            catch
                            {
                            }
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception exc)
                {
                    // Shows the exception message, for example the connection failure text, before
                    // trying the cache.
                    Toast.MakeText(this, exc.Message, ToastLength.Long).Show();
                    try
                    {
                        var prefs = GetSharedPreferences("WebShell", FileCreationMode.Private);
                        // With nothing cached the empty string deserializes to null, so reading
                        // State throws, the catch below absorbs it, and the method returns false.
                        var purchase = JsonConvert.DeserializeObject<InAppBillingPurchase>(prefs.GetString("PurchaseInfo", string.Empty));
                        return (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.PaymentPending);
                    }
                    catch
                    {
                    }
                    return false;
                }
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                await CrossInAppBilling.Current.DisconnectAsync();
                // Set whether or not the purchase check succeeded, so it only means the check has
                // finished.
                WebShellSettings.InAppBillingsInited = true;
            }
        }

        /// <summary>
        /// Runs a one-time migration of two input settings, then copies each preference into
        /// WebShellSettings. Each read uses the second argument as the default when the key was
        /// never stored.
        /// </summary>
        void LoadSettings()
        {
            var prefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);
            // The flag defaults to true, so this block runs once per install or data wipe and then
            // clears the flag.
            if (prefs.GetBoolean("FirstStartSinceMajorUpdate1", true))
            {
                using (var editor = prefs.Edit())
                {
                    // Example: with UseAlternativeInputConnection stored as false and
                    // UseUnmodifiedInputConnection as true, both are rewritten to true and false.
                    // Any other stored combination is left unchanged.
                    if (!prefs.GetBoolean("UseAlternativeInputConnection", true) && prefs.GetBoolean("UseUnmodifiedInputConnection", false))
                    {
                        editor.PutBoolean("UseAlternativeInputConnection", true);
                        editor.PutBoolean("UseUnmodifiedInputConnection", false);
                    }
                    editor.PutBoolean("FirstStartSinceMajorUpdate1", false);
                    // Committed synchronously before the reads below, so the input-connection
                    // settings already see the migrated values.
                    editor.Commit();
                }
            }

            WebShellSettings.LiveRoslynCompileErrorsKeystrokesTrigger = prefs.GetInt("LiveRoslynCompileErrorsKeystrokesTrigger", 5);
            WebShellSettings.LiveRoslynCompileErrors = prefs.GetBoolean("LiveRoslynCompileErrors", false);
            WebShellSettings.AlignAutoCompleteToTop = prefs.GetBoolean("AlignAutoCompleteToTop", false);
            WebShellSettings.AlignAutoCompleteToLeft = prefs.GetBoolean("AlignAutoCompleteToLeft", true);
            WebShellSettings.CompileWithRoslyn = prefs.GetBoolean("CompileWithRoslyn", true);
            WebShellSettings.EnableHardwareAcceleration = prefs.GetBoolean("EnableHardwareAcceleration", true);
            WebShellSettings.AutoFindEntry = prefs.GetBoolean("AutoFindEntry", true);
            WebShellSettings.WriteConsoleRead = prefs.GetBoolean("WriteConsoleRead", true);
            WebShellSettings.LoadLastSavedSource = prefs.GetBoolean("LoadLastSavedSource", true);
            WebShellSettings.ShowCpuUsageWhileExecuting = prefs.GetBoolean("ShowCpuUsageWhileExecuting", true);
            WebShellSettings.EnableHtmlUi = prefs.GetBoolean("EnableHtmlUi", true);
            WebShellSettings.EnableAndroidNativeUi = prefs.GetBoolean("EnableAndroidNativeUi", true);
            WebShellSettings.HideActionBarOnScrollDown = prefs.GetBoolean("HideActionBarOnScrollDown", false);
            WebShellSettings.HideBottomBarOnEditor = prefs.GetBoolean("HideBottomBarOnEditor", false);
            WebShellSettings.EnableInAppKeyboard = prefs.GetBoolean("EnableInAppKeyboard", false);
            WebShellSettings.EnableCodeCompletion = prefs.GetBoolean("EnableCodeCompletion", true);
            WebShellSettings.EnableAdvancedCodeCompletion = prefs.GetBoolean("EnableAdvancedCodeCompletion", true);
            WebShellSettings.MultiArrayToJagged = prefs.GetBoolean("MultiArrayToJagged", false);
            WebShellSettings.EnableLiveErrorCheck = prefs.GetBoolean("EnableLiveErrorCheck", false);
            WebShellSettings.EnableUnsafeCode = prefs.GetBoolean("EnableUnsafeCode", true);
            WebShellSettings.OverrideEditorKeyboardEvents = prefs.GetBoolean("OverrideEditorKeyboardEvents", false);
            WebShellSettings.AutoSaveSource = prefs.GetBoolean("AutoSaveSource", false);
            WebShellSettings.ShowUndoAndRedoAsIcons = prefs.GetBoolean("ShowUndoAndRedoAsIcons", false);
            WebShellSettings.EnableLineWrapping = prefs.GetBoolean("EnableLineWrapping", false);
            WebShellSettings.IndentedLineWrapping = prefs.GetBoolean("IndentedLineWrapping", false);
            WebShellSettings.EnableRoslynAdditionalDocumentsWorkaround = prefs.GetBoolean("EnableRoslynAdditionalDocumentsWorkaround", true);
            WebShellSettings.EnableBasicDebugging = prefs.GetBoolean("EnableBasicDebugging", false);
            WebShellSettings.SerializeAndShowAsTree = prefs.GetBoolean("SerializeAndShowAsTree", true);
            WebShellSettings.CenteredConsoleInputDialog = prefs.GetBoolean("CenteredConsoleInputDialog", false);
            WebShellSettings.ForceGarbageCollectAfterRun = prefs.GetBoolean("ForceGarbageCollectAfterRun", false);
            WebShellSettings.ShowDescriptionAtCursor = prefs.GetBoolean("ShowDescriptionAtCursor", true);
            WebShellSettings.FullscreenMode = prefs.GetBoolean("FullscreenMode", false);
            WebShellSettings.AdjustEditorSizeOnOpenKeyboard = prefs.GetBoolean("AdjustEditorSizeOnOpenKeyboard", true);
            WebShellSettings.EnableQuickBar = prefs.GetBoolean("EnableQuickBar", true);
            WebShellSettings.ShowDescriptionAtCursorSingleLine = prefs.GetBoolean("ShowDescriptionAtCursorSingleLine", true);
            WebShellSettings.UseAlternativeInputConnection = prefs.GetBoolean("UseAlternativeInputConnection", true);
            WebShellSettings.UseUnmodifiedInputConnection = prefs.GetBoolean("UseUnmodifiedInputConnection", false);
            WebShellSettings.UseDialogForConsoleInput = prefs.GetBoolean("UseDialogForConsoleInput", false);
            WebShellSettings.AppLightTheme = prefs.GetBoolean("AppLightTheme", false);
            WebShellSettings.SaveOnExit = prefs.GetBoolean("SaveOnExit", true);
            WebShellSettings.AllowEditorToControlInput = prefs.GetBoolean("AllowEditorToControlInput", false);
            // These two are forced off at every start, overriding the stored values read above.
            WebShellSettings.FullscreenMode = false;
            WebShellSettings.OverrideEditorKeyboardEvents = false;
        }

        /// <summary>
        /// Because the attribute declares orientation and screen-size changes as handled, they
        /// arrive here instead of recreating the activity, and the method only passes them to the
        /// base class.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }
    }
}
