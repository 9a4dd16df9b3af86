/*
 * Lets the user view and change the web editor's settings, keeping each choice in the private
 * "WebShell" shared preferences and in the static WebShellSettings. OnCreate binds the layout
 * widgets, then calls LoadSettings, UpdateSettings and InitChangeEvents in that order. Loading
 * therefore fills the controls before any change handler is attached. After that, every change
 * writes the whole set of settings through SaveSettings, which in turn refreshes WebShellSettings.
 * Two dialogs edit the quick bar's symbol list and font multiplier, and OnBackPressed asks the
 * code editor to reinitialize when a setting that needs it has changed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using WebShell;
using WebShell.Common;

namespace WebShell.Activities
{
    [Activity(Label = "Settings")]
    public class SettingsActivity : SharpCompatActivity
    {
        /// <summary>
        /// Stored orientation code: -1 for "Unspecified", 1 for "Portrait", 0 for "Landscape". It
        /// is set from the spinner position and read back by InitOrientationSpinner.
        /// </summary>
        int orientation;
        CheckBox chkAllowEditorToControlInput;
        RadioButton radUseUnmodifiedInputConnection;
        RadioButton radAlternateCon;
        RadioButton radDefaultCon;
        CheckBox chkAppLightTheme;
        CheckBox chkEnableQuickBar;
        CheckBox chkAlignAutoCompleteToLeft;
        CheckBox chkAlignAutoCompleteToTop;
        CheckBox chkEnableLineWrapping;
        CheckBox chkIndentedLineWrapping;
        CheckBox chkShowUndoAndRedoAsIcons;
        Spinner spnOrientation;
        CheckBox chkOverrideEditorKeyboardEvents;
        CheckBox chkHideActionBarOnScrollDown;
        CheckBox chkHideBottomBarOnEditor;
        CheckBox chkEnableHardwareAcceleration;
        SeekBar sldEditorFontSizePt;
        TextView txtEditorFontSizePt;
        Spinner spnEditorTheme;
        CheckBox chkSaveOnExit;
        /// <summary>
        /// Declared as object and never assigned or read in this class.
        /// </summary>
        object chkHideTabsOnScroll;
        /// <summary>
        /// Item order here must match the position-to-code mapping in the orientation ItemSelected
        /// handler and in InitOrientationSpinner.
        /// </summary>
        List<string> lstOrientations = new List<string>();
        List<string> lstThemes = new List<string>();
        /// <summary>
        /// Theme name saved under "EditorTheme"; it is set from lstThemes by the theme spinner.
        /// </summary>
        string theme = null;
        /// <summary>
        /// Font size as read from preferences, before the slider's cap of 20 is applied.
        /// OnBackPressed compares it with the slider to decide whether the editor must be
        /// reinitialized.
        /// </summary>
        int initialFontSize = 0;
        Button btnQuickBarFontMultiplier;
        /// <summary>
        /// These two snapshots are taken at the end of LoadSettings. OnBackPressed uses them,
        /// together with initialFontSize, to detect alignment changes.
        /// </summary>
        bool initialAlignAutoCompleteToLeft;
        bool initialAlignAutoCompleteToTop;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Every FindViewById below depends on this layout being set first.
            SetContentView(Resource.Layout.activity_settings);
            var toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarSettings);
            SetSupportActionBar(toolbar);

            chkAllowEditorToControlInput = FindViewById<CheckBox>(Resource.Id.chkAllowEditorToControlInput);
            radUseUnmodifiedInputConnection = FindViewById<RadioButton>(Resource.Id.radUseUnmodifiedInputConnection);
            radAlternateCon = FindViewById<RadioButton>(Resource.Id.radAlternateCon);
            radDefaultCon = FindViewById<RadioButton>(Resource.Id.radDefaultCon);
            chkAppLightTheme = FindViewById<CheckBox>(Resource.Id.chkAppLightTheme);

            chkEnableQuickBar = FindViewById<CheckBox>(Resource.Id.chkEnableQuickBar);
            chkAlignAutoCompleteToLeft = FindViewById<CheckBox>(Resource.Id.chkAlignAutoCompleteToLeft);
            chkAlignAutoCompleteToTop = FindViewById<CheckBox>(Resource.Id.chkAlignAutoCompleteToTop);

            chkEnableLineWrapping = FindViewById<CheckBox>(Resource.Id.chkEnableLineWrapping);
            chkIndentedLineWrapping = FindViewById<CheckBox>(Resource.Id.chkIndentedLineWrapping);
            chkShowUndoAndRedoAsIcons = FindViewById<CheckBox>(Resource.Id.chkShowUndoAndRedoAsIcons);
            spnOrientation = FindViewById<Spinner>(Resource.Id.spnOrientation);
            chkOverrideEditorKeyboardEvents = FindViewById<CheckBox>(Resource.Id.chkOverrideEditorKeyboardEvents);
            // The checkbox is hidden, but LoadSettings still loads its value and SaveSettings
            // still writes it.
            chkOverrideEditorKeyboardEvents.Visibility = ViewStates.Gone;
            chkHideActionBarOnScrollDown = FindViewById<CheckBox>(Resource.Id.chkHideActionBarOnScrollDown);
            chkHideBottomBarOnEditor = FindViewById<CheckBox>(Resource.Id.chkHideBottomBarOnEditor);
            chkEnableHardwareAcceleration = FindViewById<CheckBox>(Resource.Id.chkEnableHardwareAcceleration);
            sldEditorFontSizePt = FindViewById<SeekBar>(Resource.Id.sldEditorFontSizePt);
            txtEditorFontSizePt = FindViewById<TextView>(Resource.Id.txtEditorFontSizePt);
            spnEditorTheme = FindViewById<Spinner>(Resource.Id.spnEditorTheme);
            chkSaveOnExit = FindViewById<CheckBox>(Resource.Id.chkSaveOnExit);

            var scrollView = FindViewById<ScrollView>(Resource.Id.scrollView);
            var layout = (RelativeLayout.LayoutParams)(scrollView.LayoutParameters);
            // Reserves a bottom margin of 16% of the screen height, so a 2000 px tall display
            // gives a 320 px margin. The cast assumes the scroll view sits inside a
            // RelativeLayout.
            layout.SetMargins(0, 0, 0, (int)(Resources.DisplayMetrics.HeightPixels * 0.16));
            scrollView.LayoutParameters = layout;

            // A zero fade duration with fading disabled keeps the scrollbar visible at all times.
            scrollView.ScrollBarFadeDuration = 0;
            scrollView.ScrollbarFadingEnabled = false;

            var btnEmail = FindViewById<Button>(Resource.Id.btnEmail);
            btnEmail.Click += (c, e) =>
            {
                // The version name and SDK level go into the subject line, e.g. "Web Shell (1.2,
                // 28)". The "message/rfc822" type limits the chooser to apps that handle email.
                var vInfo = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
                var intent = new Intent(Android.Content.Intent.ActionSend);
                intent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "support@mail.example" });
                intent.PutExtra(Android.Content.Intent.ExtraSubject, string.Format("Web Shell ({0}, {1})", vInfo.VersionName, Android.OS.Build.VERSION.SdkInt));
                intent.PutExtra(Android.Content.Intent.ExtraText, string.Empty);
                intent.SetType("message/rfc822");
                StartActivity(Intent.CreateChooser(intent, "Email"));
            };

            var btnAbout = FindViewById<Button>(Resource.Id.btnAbout);
            btnAbout.Click += (c, e) =>
            {
                StartActivity(new Intent(this, typeof(AboutActivity)));
            };

            var btnEditQuickBarSymbols = FindViewById<Button>(Resource.Id.btnEditQuickBarSymbols);
            btnEditQuickBarSymbols.Click += (c, e) => { EditQuickBarSymbols(); };

            btnQuickBarFontMultiplier = FindViewById<Button>(Resource.Id.btnQuickBarFontMultiplier);
            // The flag is set before the dialog opens, so it is true even if the user closes the
            // dialog without moving the slider.
            btnQuickBarFontMultiplier.Click += (c, e) => { WebShellSettings.RegenerateQuickSymbolBar = true; SetQuickBarFontMultiplier(); };

            // Handlers are attached last so that setting the controls in LoadSettings does not
            // trigger SaveSettings while only part of the state is loaded.
            LoadSettings();
            UpdateSettings();
            InitChangeEvents();
        }

        /// <summary>
        /// Shows a slider dialog that sets the quick bar symbol font multiplier from 0.5 to 3.0.
        /// Each move saves the value at once, so the OK button only closes the dialog.
        /// </summary>
        void SetQuickBarFontMultiplier()
        {
            var mul = GetSharedPreferences("WebShell", FileCreationMode.Private).GetFloat("QuickBarSymbolFontSizeMultiplier", 1.25f);
            var builder = new global::Android.Support.V7.App.AlertDialog.Builder(this);
            // The dialog field is reassigned each time a dialog is built, so this handler
            // dismisses whichever dialog was created last. Any exception from Dismiss is
            // swallowed.
            builder.SetPositiveButton("OK", (c, e) => { try { dialog.Dismiss(); } catch { } });

            var lyt = new LinearLayout(this);
            lyt.Orientation = Orientation.Vertical;

            var txtMul = new TextView(this);
            txtMul.SetTypeface(txtMul.Typeface, global::Android.Graphics.TypefaceStyle.Bold);
            // The preview text is sized in pixels as the button's own text size times the
            // multiplier, so it shows the resulting symbol size.
            txtMul.SetTextSize(global::Android.Util.ComplexUnitType.Px, btnQuickBarFontMultiplier.TextSize * mul);
            txtMul.Text = $"Quick bar font size multiplier: {mul}";

            var sldMul = new SeekBar(this);
            sldMul.Max = 300;
            // The slider holds the multiplier in hundredths. The default 1.25 becomes progress
            // 125, and Max 300 caps it at 3.0.
            sldMul.Progress = (int)(mul * 100);
            sldMul.ProgressChanged += (sdr, args) =>
            {
                // Values under 50 are clamped. Setting Progress to 50 raises this handler again
                // with 50, which gives mul = 0.5 and saves that value.
                if (args.Progress < 50)
                {
                    mul = 0.5f;
                    sldMul.Progress = 50;
                }
                else
                {
                    mul = ((float)args.Progress) / 100;
                }
                txtMul.Text = $"Quick bar font size multiplier: {mul}";
                txtMul.SetTextSize(global::Android.Util.ComplexUnitType.Px, btnQuickBarFontMultiplier.TextSize * mul);
                // Commit writes synchronously on every slider step, so the last position is kept
                // however the dialog is closed.
                using (var editor = GetSharedPreferences("WebShell", FileCreationMode.Private).Edit())
                {
                    editor.PutFloat("QuickBarSymbolFontSizeMultiplier", mul);
                    editor.Commit();
                }
            };

            txtMul.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            sldMul.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            lyt.AddView(sldMul);
            lyt.AddView(txtMul);

            builder.SetView(lyt);

            dialog = builder.Create();
            dialog.DismissEvent += (sdr, args) =>
            {
                // The dialog is disposed once it is dismissed; any error during disposal is
                // ignored.
                try { ((global::Android.Support.V7.App.AlertDialog)sdr).Dispose(); } catch { }
            };
            dialog.Show();
        }

        /// <summary>
        /// Edits the quick bar symbols as one string with one symbol per line. The bundled asset
        /// quick_bar_defaults.txt is used when nothing is stored.
        /// </summary>
        void EditQuickBarSymbols()
        {
            string defaults = string.Empty;
            using (var defs = Assets.Open("quick_bar_defaults.txt"))
            {
                using (var sr = new StreamReader(defs))
                {
                    defaults = sr.ReadToEnd();
                }
            }

            var builder = new global::Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("End of line separated symbols");
            var txtSymbols = new EditText(this);
            txtSymbols.SetSingleLine(false);
            txtSymbols.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
            var eolDelimitedSymbolString = GetSharedPreferences("WebShell", FileCreationMode.Private).GetString("QuickBarSymbolStr", string.Empty);
            // A stored value that is null, empty or whitespace counts as unset, so the dialog
            // opens with the defaults.
            txtSymbols.Text = string.IsNullOrWhiteSpace(eolDelimitedSymbolString) ? defaults : eolDelimitedSymbolString;
            builder.SetView(txtSymbols);
            builder.SetNegativeButton("Cancel", (c, e) => { try { dialog.Dismiss(); } catch { } });
            // Writes the asset defaults back to preferences. Text typed in the box is discarded,
            // and the dialog closes like it does for any AlertDialog button.
            builder.SetNeutralButton("Reset to dafaults", (c, e) => { 
                WebShellSettings.RegenerateQuickSymbolBar = true;
                using (var editor = GetSharedPreferences("WebShell", FileCreationMode.Private).Edit())
                {
                    editor.PutString("QuickBarSymbolStr", defaults);
                    editor.Commit();
                }
            });
            // Saves the box text exactly as typed, with no check for empty or duplicate lines. An
            // empty save is later shown as the defaults when this dialog reopens.
            builder.SetPositiveButton("Save", (c, e) => { 
                WebShellSettings.RegenerateQuickSymbolBar = true;
                using (var editor = GetSharedPreferences("WebShell", FileCreationMode.Private).Edit())
                {
                    editor.PutString("QuickBarSymbolStr", txtSymbols.Text);
                    editor.Commit();
                }
            });

            dialog = builder.Create();
            dialog.DismissEvent += (sdr, args) =>
            {
                try { ((global::Android.Support.V7.App.AlertDialog)sdr).Dispose(); } catch { }
            };
            dialog.Show();
        }

        void InitChangeEvents()
        {
            // Keeps the font size at 3 pt or more. Setting Progress raises this handler again with
            // 3, which saves that value; the label is then updated from the slider.
            sldEditorFontSizePt.ProgressChanged += (sdr, args) =>
            {
                if (args.Progress < 3) sldEditorFontSizePt.Progress = 3;
                SaveSettings();
                txtEditorFontSizePt.Text = string.Format("Editor font size {0}pt", sldEditorFontSizePt.Progress);
            };

            chkAllowEditorToControlInput.CheckedChange += (c, e) => { SaveSettings(); };
            chkAppLightTheme.CheckedChange += (c, e) => { SaveSettings(); };

            // The three radio buttons form one choice. Switching raises CheckedChange on both the
            // old and the new button, so SaveSettings may run twice.
            radUseUnmodifiedInputConnection.CheckedChange += (c, e) => { SaveSettings(); };
            radDefaultCon.CheckedChange += (c, e) => { SaveSettings(); };
            radAlternateCon.CheckedChange += (c, e) => { SaveSettings(); };

            chkEnableQuickBar.CheckedChange += (c, e) => { SaveSettings(); };

            chkAlignAutoCompleteToTop.CheckedChange += (c, e) => { SaveSettings(); };
            chkAlignAutoCompleteToLeft.CheckedChange += (c, e) => { SaveSettings(); };

            chkHideActionBarOnScrollDown.CheckedChange += (c, e) => { SaveSettings(); };
            chkHideBottomBarOnEditor.CheckedChange += (c, e) => { SaveSettings(); };
            chkEnableHardwareAcceleration.CheckedChange += (c, e) => { SaveSettings(); };
            chkEnableLineWrapping.CheckedChange += (c, e) => { SaveSettings(); };
            chkIndentedLineWrapping.CheckedChange += (c, e) => { SaveSettings(); };
            chkShowUndoAndRedoAsIcons.CheckedChange += (c, e) => { SaveSettings(); };
            chkSaveOnExit.CheckedChange += (c, e) => { SaveSettings(); };

            spnEditorTheme.ItemSelected += (sdr, e) =>
            {
                // Maps the spinner position straight to lstThemes, which InitThemeSpinner filled
                // in the same order as the adapter.
                theme = lstThemes[e.Position];
                SaveSettings();
            };

            spnOrientation.ItemSelected += (sdr, e) =>
            {
                // Turns the position into the stored orientation code. A position outside 0 to 2
                // keeps the previous code.
                if (e.Position == 0)
                {
                    orientation = -1;
                }
                else if (e.Position == 1)
                {
                    orientation = 1;
                }
                else if (e.Position == 2)
                {
                    orientation = 0;
                }

                SaveSettings();
            };
        }

        /// <summary>
        /// Writes every setting in one commit on each single change, then pushes the new values
        /// into WebShellSettings through UpdateSettings. The default-connection radio is not
        /// stored; it is implied when both input-connection flags are false.
        /// </summary>
        void SaveSettings()
        {
            using (var editor = Application.GetSharedPreferences("WebShell", FileCreationMode.Private).Edit())
            {
                editor.PutBoolean("AppLightTheme", chkAppLightTheme.Checked);
                editor.PutBoolean("UseUnmodifiedInputConnection", radUseUnmodifiedInputConnection.Checked);
                editor.PutBoolean("UseAlternativeInputConnection", radAlternateCon.Checked);
                editor.PutBoolean("EnableQuickBar", chkEnableQuickBar.Checked);
                editor.PutBoolean("AlignAutoCompleteToTop", chkAlignAutoCompleteToTop.Checked);
                editor.PutBoolean("AlignAutoCompleteToLeft", chkAlignAutoCompleteToLeft.Checked);
                editor.PutBoolean("HideActionBarOnScrollDown", chkHideActionBarOnScrollDown.Checked);
                editor.PutBoolean("HideBottomBarOnEditor", chkHideBottomBarOnEditor.Checked);
                editor.PutBoolean("EnableHardwareAcceleration", chkEnableHardwareAcceleration.Checked);
                editor.PutInt("EditorFontSizePt", sldEditorFontSizePt.Progress);
                // theme can be null only if the stored "EditorTheme" entry is null. It is
                // otherwise loaded with the "vs-dark" default.
                editor.PutString("EditorTheme", theme);
                editor.PutInt("Orientation", orientation);
                editor.PutBoolean("OverrideEditorKeyboardEvents", chkOverrideEditorKeyboardEvents.Checked);
                editor.PutBoolean("ShowUndoAndRedoAsIcons", chkShowUndoAndRedoAsIcons.Checked);
                editor.PutBoolean("EnableLineWrapping", chkEnableLineWrapping.Checked);
                editor.PutBoolean("IndentedLineWrapping", chkIndentedLineWrapping.Checked);
                editor.PutBoolean("SaveOnExit", chkSaveOnExit.Checked);
                editor.PutBoolean("AllowEditorToControlInput", chkAllowEditorToControlInput.Checked);
                editor.Commit();
            }
            UpdateSettings();
        }

        void LoadSettings()
        {
            var prefs = Application.GetSharedPreferences("WebShell", FileCreationMode.Private);
            // Only two flags encode the three radio choices. "Unmodified" takes precedence;
            // otherwise the alternative flag, which defaults to true, picks between alternate and
            // default.
            var unmodifiedInputConnection = prefs.GetBoolean("UseUnmodifiedInputConnection", false);
            var alternativeCon = prefs.GetBoolean("UseAlternativeInputConnection", true);
            if (unmodifiedInputConnection)
            {
                radAlternateCon.Checked = false;
                radDefaultCon.Checked = false;
                radUseUnmodifiedInputConnection.Checked = true;
            }
            else
            {
                radAlternateCon.Checked = alternativeCon;
                radDefaultCon.Checked = !alternativeCon;
            }

            chkAllowEditorToControlInput.Checked = prefs.GetBoolean("AllowEditorToControlInput", false);
            chkSaveOnExit.Checked = prefs.GetBoolean("SaveOnExit", true);
            chkAppLightTheme.Checked = prefs.GetBoolean("AppLightTheme", false);
            chkEnableQuickBar.Checked = prefs.GetBoolean("EnableQuickBar", true);
            chkAlignAutoCompleteToTop.Checked =  prefs.GetBoolean("AlignAutoCompleteToTop", false);
            chkAlignAutoCompleteToLeft.Checked = prefs.GetBoolean("AlignAutoCompleteToLeft", true);
            chkHideActionBarOnScrollDown.Checked = prefs.GetBoolean("HideActionBarOnScrollDown", false);
            chkHideBottomBarOnEditor.Checked = prefs.GetBoolean("HideBottomBarOnEditor", false);
            chkEnableHardwareAcceleration.Checked = prefs.GetBoolean("EnableHardwareAcceleration", true);
            chkOverrideEditorKeyboardEvents.Checked = prefs.GetBoolean("OverrideEditorKeyboardEvents", false);
            chkShowUndoAndRedoAsIcons.Checked = prefs.GetBoolean("ShowUndoAndRedoAsIcons", false);
            chkEnableLineWrapping.Checked = prefs.GetBoolean("EnableLineWrapping", false);
            chkIndentedLineWrapping.Checked = prefs.GetBoolean("IndentedLineWrapping", false);

            var fontSizePt = prefs.GetInt("EditorFontSizePt", 12);
            initialFontSize = fontSizePt;
            // The slider shows at most 20, so a stored 24 displays as 20. initialFontSize keeps
            // 24, so leaving with the back button still counts as a change.
            sldEditorFontSizePt.Progress = fontSizePt > 20 ? 20 : fontSizePt;

            theme = prefs.GetString("EditorTheme", "vs-dark"); //Default
            orientation = prefs.GetInt("Orientation", -1);

            // Fills WebShellSettings from the loaded controls. OnCreate calls UpdateSettings again
            // straight afterwards.
            UpdateSettings();
            txtEditorFontSizePt.Text = string.Format("Editor font size {0}pt", sldEditorFontSizePt.Progress);

            // The spinners are built after theme and orientation are loaded, because both select
            // their initial item from those fields.
            InitThemeSpinner();
            InitOrientationSpinner();

            // Taken after all controls are set, so the snapshots hold the loaded state.
            initialAlignAutoCompleteToLeft = chkAlignAutoCompleteToLeft.Checked;
            initialAlignAutoCompleteToTop = chkAlignAutoCompleteToTop.Checked;
        }

        public override void OnBackPressed()
        {
            
            // Only font size and autocomplete alignment trigger a reinit. Other settings are only
            // saved and copied into WebShellSettings.
            if (initialFontSize != sldEditorFontSizePt.Progress || 
                initialAlignAutoCompleteToLeft != chkAlignAutoCompleteToLeft.Checked || 
                initialAlignAutoCompleteToTop != chkAlignAutoCompleteToTop.Checked)
            {
                // Calls ReinitEditor on the instance held in CodeActivity.codeActivity.
                CodeActivity.codeActivity.ReinitEditor();
            }
            

            base.OnBackPressed();
        }

        /// <summary>
        /// Copies the current control states into the static WebShellSettings. Font size, theme and
        /// orientation are not copied here; they live only in preferences.
        /// </summary>
        void UpdateSettings()
        {
            WebShellSettings.AlignAutoCompleteToTop = chkAlignAutoCompleteToTop.Checked;
            WebShellSettings.AlignAutoCompleteToLeft = chkAlignAutoCompleteToLeft.Checked;
            WebShellSettings.EnableHardwareAcceleration = chkEnableHardwareAcceleration.Checked;
            WebShellSettings.HideActionBarOnScrollDown = chkHideActionBarOnScrollDown.Checked;
            WebShellSettings.HideBottomBarOnEditor = chkHideBottomBarOnEditor.Checked;
            WebShellSettings.ShowUndoAndRedoAsIcons = chkShowUndoAndRedoAsIcons.Checked;
            WebShellSettings.EnableLineWrapping = chkEnableLineWrapping.Checked;
            WebShellSettings.IndentedLineWrapping = chkIndentedLineWrapping.Checked;

            WebShellSettings.EnableQuickBar = chkEnableQuickBar.Checked;

            WebShellSettings.UseAlternativeInputConnection = radAlternateCon.Checked;
            WebShellSettings.UseUnmodifiedInputConnection = radUseUnmodifiedInputConnection.Checked;

            WebShellSettings.AppLightTheme = chkAppLightTheme.Checked;

            WebShellSettings.SaveOnExit = chkSaveOnExit.Checked;
            WebShellSettings.AllowEditorToControlInput = chkAllowEditorToControlInput.Checked;

            // These two are always forced to false, whatever the stored
            // "OverrideEditorKeyboardEvents" value is.
            WebShellSettings.FullscreenMode = false;
            WebShellSettings.OverrideEditorKeyboardEvents = false;
        }

        void InitOrientationSpinner()
        {
            // The list is cleared first so that repeated calls do not add the entries twice.
            lstOrientations.Clear();
            lstOrientations.Add("Unspecified");
            lstOrientations.Add("Portrait");
            lstOrientations.Add("Landscape");

            var spinnerAdapter = new ArrayAdapter<string>(this, global::Android.Resource.Layout.SimpleSpinnerItem, lstOrientations);
            spinnerAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnOrientation.Adapter = spinnerAdapter;

            // Reverse of the ItemSelected mapping. A stored code other than -1, 1 or 0 selects
            // nothing, and the spinner keeps its first item.
            if (orientation == -1)
            {
                spnOrientation.SetSelection(0);
            }
            else if (orientation == 1)
            {
                spnOrientation.SetSelection(1);
            }
            else if (orientation == 0)
            {
                spnOrientation.SetSelection(2);
            }
        }

        void InitThemeSpinner()
        {
            lstThemes.Clear();
            lstThemes.Add("vs");
            lstThemes.Add("vs-dark");

            var spinnerAdapter = new ArrayAdapter<string>(this, global::Android.Resource.Layout.SimpleSpinnerItem, lstThemes);
            spinnerAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnEditorTheme.Adapter = spinnerAdapter;

            // Selects the item that matches the loaded theme. A theme not in the list leaves the
            // spinner on its first item.
            for (var i = 0; i < lstThemes.Count; i++)
            {
                if (lstThemes[i] == theme) spnEditorTheme.SetSelection(i);
            }
        }
    }
}
