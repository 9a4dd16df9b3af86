using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using WebShell.Activities;
using WebShell.Common;

namespace webshell
{
    /// <summary>
    /// Editor EditText (for global use)
    /// </summary>
    internal class EditorInputEditText : Android.Support.V7.Widget.AppCompatEditText
    {
        public EditorInputEditText(Context context) : base(context) { }

        public EditorInputEditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public EditorInputEditText(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected EditorInputEditText(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override bool IsSuggestionsEnabled
        {
            get
            {
                return false;
            }
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            if (WebShellSettings.UseUnmodifiedInputConnection)
            {
                IInputConnection conn = base.OnCreateInputConnection(outAttrs);
                //the flags here are WORKING FLAGS, DO NOT EDIT THEM 🤬
                //flags cause editor not to modify input. It's now RAW
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.ImeOptions |= ImeFlags.NoEnterAction;
                outAttrs.ImeOptions |= ImeFlags.NoExtractUi;
                return conn;
            }
            else if (WebShellSettings.UseAlternativeInputConnection)
            {
                //Alternative, hopefully will work better
                IInputConnection conn = base.OnCreateInputConnection(outAttrs);

                outAttrs.InputType &= ~InputTypes.MaskVariation; //unset variation
                outAttrs.InputType &= ~InputTypes.MaskFlags; //unset flags

                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.InputType |= InputTypes.TextVariationVisiblePassword; //set visible password variation
                outAttrs.ImeOptions |= ImeFlags.NoEnterAction;
                outAttrs.ImeOptions |= ImeFlags.NoExtractUi;
                return conn;
            }
            else
            {
                BaseInputConnection conn = new BaseInputConnection(this, false); //Base input connection = basic

                outAttrs.InputType |= InputTypes.TextVariationVisiblePassword;
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.ImeOptions |= ImeFlags.NoEnterAction;
                outAttrs.ImeOptions |= ImeFlags.NoExtractUi;
                return conn;
            }
        }
    }
}
