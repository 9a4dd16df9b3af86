/*
 * Base activity for the app's screens. On creation and on resume it registers itself as the
 * current activity with the CurrentActivity plugin, which other helpers use to build dialogs. On
 * creation it also applies the light or dark theme, restores the saved screen orientation when the
 * code screen exists, and asks for storage permission. It turns off transition animations and
 * offers a blocking progress dialog and an error box that subclasses can call from any thread.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Plugin.Permissions.Abstractions;
using WebShell.Activities;
using Android.Content.Res;
using System.Threading.Tasks;
using System;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace WebShell.Common
{
    [Activity(ResizeableActivity = true)]
    public class SharpCompatActivity : AppCompatActivity
    {
        /// <summary>
        /// Holds the latest dialog from CreateProgressDialog so a subclass can dismiss it; it is
        /// assigned inside a posted UI action, so it can still be null right after the call
        /// returns.
        /// </summary>
        public AlertDialog progress = null;
        /// <summary>
        /// Holds the latest box from CreateNewMessageBox, which is assigned in the same posted way.
        /// </summary>
        public AlertDialog dialog = null;
        /// <summary>
        /// Message view of the latest progress dialog, so its text can be changed while the dialog
        /// is open.
        /// </summary>
        public TextView txtProgressMsg = null;

        /// <summary>
        /// Declared async void because the override must keep the base signature; the awaited
        /// permission check is the last step of creation.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Passing 0 for both animations turns off the transition into this screen; OnPause
            // does the same when leaving it.
            this.OverridePendingTransition(0, 0);

            //Get current activity instance
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            if (WebShellSettings.AppLightTheme == true)
            {
                this.SetTheme(Resource.Style.AppTheme);
            }
            else
            {
                this.SetTheme(Resource.Style.AppTheme_Dark);
            }

            //Try to set screen orientation
            if (CodeActivity.codeActivity != null)
            {
                // Reads the orientation from the "WebShell" preferences and casts it directly to
                // ScreenOrientation; the default -1 matches Unspecified, which lets the system
                // choose.
                var prefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);
                //default to unspecified
                int orientation = prefs.GetInt("Orientation", -1);
                RequestedOrientation = (ScreenOrientation)orientation;
            }

            //Request permissions from the user
            await CheckAndGrantPermissions();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Registering again on resume keeps the plugin pointed at the visible screen after
            // returning from another activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            //Try to set screen orientation if changed in previous activity
            try
            {
                // Repeats the orientation lookup from creation so a change made on another screen
                // takes effect on return; any failure is ignored.
                if (CodeActivity.codeActivity != null)
                {
                    var prefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);
                    //default to unspecified
                    int orientation = prefs.GetInt("Orientation", -1);
                    RequestedOrientation = (ScreenOrientation)orientation;
                }
            }
            catch
            {

            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            this.OverridePendingTransition(0, 0);
        }

        async Task CheckAndGrantPermissions()
        {
            try
            {

                // Requests storage permission only when it is not already granted. The request is
                // awaited through the plugin, which receives the answer through
                // OnRequestPermissionsResult. Any exception is swallowed, so permissions cannot
                // make creation fail.
                PermissionStatus status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage);
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Makes the same storage request as CheckAndGrantPermissions, but takes the status from
        /// the caller and registers this activity first.
        /// </summary>
        async System.Threading.Tasks.Task RequestPermissions(PermissionStatus status)
        {
            //Get current activity instance
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            if (status != PermissionStatus.Granted)
            {
                await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage);

                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Storage))
                    status = results[Permission.Storage];
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Forwards the result so the plugin receives the user's answer and can complete its
            // pending request.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public virtual void CreateProgressDialog(string message)
        {
            // Builds the dialog on the UI thread, so callers can invoke this from background work.
            this.RunOnUiThread(() =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);

                //Set layout
                LinearLayout layout = new LinearLayout(this);
                layout.Orientation = Android.Widget.Orientation.Vertical;

                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent
                );

                ProgressBar prgBar = new ProgressBar(this, null, Android.Resource.Attribute.ProgressBarStyleHorizontal)
                {
                    Progress = 50,
                    Indeterminate = true,
                    LayoutParameters = lp
                };
                layout.AddView(prgBar);

                txtProgressMsg = new TextView(this);
                txtProgressMsg.Text = message;
                txtProgressMsg.VerticalScrollBarEnabled = true;
                // Scrolling movement lets a long message scroll inside the dialog.
                txtProgressMsg.MovementMethod = new Android.Text.Method.ScrollingMovementMethod();
                txtProgressMsg.Gravity = GravityFlags.Center;
                layout.AddView(txtProgressMsg);

                builder.SetView(layout);
                // The dialog cannot be cancelled, so the user cannot close it; the caller must
                // dismiss progress.
                builder.SetCancelable(false);

                progress = builder.Create();
                // Top gravity places the dialog at the top of the screen.
                progress.Window.SetGravity(GravityFlags.Top);
                // The bar and the dialog are disposed once dismissed, so a dismissed progress
                // dialog is not shown again.
                progress.DismissEvent += (sdr, args) =>
                {
                    try
                    {
                        prgBar.Dispose();
                        ((AlertDialog)sdr).Dispose();
                    }
                    catch { }
                };
                progress.Show();
            });
        }

        /// <summary>
        /// Shows a box on the UI thread; title falls back to "Error" when null.
        /// </summary>
        public virtual void CreateNewMessageBox(string message = null, string title = null)
        {
            //Show error popup
            RunOnUiThread(() =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                AlertDialog box = null;

                // box is read in the click handler, which can only run after Create has assigned
                // it.
                builder.SetPositiveButton("OK", (c, e) =>
                {
                    try
                    {
                        box.Dismiss();
                    }
                    catch { }
                });

                // Copies the full message as both the clip label and the clip text.
                builder.SetNeutralButton("Copy to clipboard", (c, e) =>
                {
                    //Copy to clipboard
                    ClipboardManager cman = (ClipboardManager)GetSystemService(Context.ClipboardService);
                    ClipData cData = ClipData.NewPlainText(message, message);
                    Toast.MakeText(this, "Copied to clipboard", ToastLength.Short).Show();
                    cman.PrimaryClip = cData;
                });

                builder.SetTitle(title == null ? "Error" : title);

                builder.SetMessage(message);

                dialog = box = builder.Create();
                // Disposes the box once it is dismissed.
                dialog.DismissEvent += (sdr, args) =>
                {
                    try
                    {
                        //Dispose resources
                        ((AlertDialog)sdr).Dispose();
                    }
                    catch { }
                };
                dialog.Show();
            });
        }
    }
}
