using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Plugin.CurrentActivity;
using System;
using System.Threading.Tasks;
using static Android.Content.ClipData;
using WebShell;
using WebShell.Activities;
using WebShell.Common;

namespace webshell
{
    public class MyWebView : WebView
    {
        public static BaseInputConnection con;
        //a private gesture detector
        GestureDetector gestureDetector;

        RelativeLayout contentView;
        HorizontalScrollView horScrollQuickBar;
        LinearLayout linAdViewAndQuickBar;

        public event OnTouchedHandler OnTouched;
        public event OnTouchedHandler OnDoubleTapPerformed;

        public event EventHandler<EventArgs> OnClick;
        public delegate void OnTouchedHandler(MotionEvent e);


        public MyWebView(Context context)
: base(context)
        {
            {
                var gestureListener = new GestureListener(); //create the new Gesture Distenter called above from the other class
                gestureDetector = new GestureDetector(Context, gestureListener);  //assign variable to class

                gestureListener.OnDoubleTapPerformed += (e) => //make this method available to the event from the other class
                {
                    OnDoubleTapPerformed?.Invoke(e);
                };
            }
        }

        public MyWebView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            {
                var gestureListener = new GestureListener(); //create the new Gesture Distenter called above from the other class
                gestureDetector = new GestureDetector(Context, gestureListener);  //assign variable to class

                gestureListener.OnDoubleTapPerformed += (e) => //make this method available to the event from the other class
                {
                    OnDoubleTapPerformed?.Invoke(e);
                };
            }
        }

        public MyWebView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            {
                var gestureListener = new GestureListener(); //create the new Gesture Distenter called above from the other class
                gestureDetector = new GestureDetector(Context, gestureListener);  //assign variable to class

                gestureListener.OnDoubleTapPerformed += (e) => //make this method available to the event from the other class
                {
                    OnDoubleTapPerformed?.Invoke(e);
                };
            }
        }

        protected MyWebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            OnTouched?.Invoke(e);
            if (OnClick != null && e.Action == MotionEventActions.Down)
            {
                OnClick.Invoke(this, EventArgs.Empty);
            }
            gestureDetector.OnTouchEvent(e);
            return base.OnTouchEvent(e);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            //Using the top level activity from the top of MAS / MIS

            if(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is DebugActivity)
            {
                return;
            }

            try
            {
                if (contentView == null)
                {
                    contentView = CodeActivity.codeActivity.FindViewById<RelativeLayout>(Resource.Id.content); //rltMainContent
                }

                int rootViewHeight = contentView.RootView.Height;
                int heightDiff = h > oldh ? h - oldh : oldh - h;

                if (heightDiff > (rootViewHeight * 0.05))
                {
                    if (horScrollQuickBar == null)
                    {
                        horScrollQuickBar = CodeActivity.codeActivity.FindViewById<HorizontalScrollView>(Resource.Id.horScrollQuickBar);
                    }
                    if (linAdViewAndQuickBar == null)
                    {
                        linAdViewAndQuickBar = CodeActivity.codeActivity.FindViewById<LinearLayout>(Resource.Id.linAdViewAndQuickBar);
                    }


                    //Hiding
                    if (oldh > h) //Hiding
                    {
                        Post(() =>
                        {
                            try
                            {
                                int webviewBottomMargin = 0;


                                //Enable quickbar if possible
                                if (WebShellSettings.EnableQuickBar)
                                {
                                    horScrollQuickBar.Visibility = ViewStates.Visible;
                                }

                                //if allowed to, show ad
                                if (WebShellSettings.ShowAds && CodeActivity.codeActivity.adView != null)
                                {
                                    webviewBottomMargin = webviewBottomMargin + CodeActivity.codeActivity.adView.Height;
                                }
                                if (WebShellSettings.EnableQuickBar && CodeActivity.codeActivity.linQuickBar != null)
                                {
                                    webviewBottomMargin = webviewBottomMargin + (int)(CodeActivity.codeActivity.linQuickBar.Height * 1.02);
                                }
                                RelativeLayout.LayoutParams webviewLayoutParams = (RelativeLayout.LayoutParams)CodeActivity.codeActivity.webview.LayoutParameters;
                                webviewLayoutParams.SetMargins(0, 0, 0, webviewBottomMargin);
                                CodeActivity.codeActivity.webview.LayoutParameters = webviewLayoutParams;
                            }
                            catch { }

                            Post(() =>
                            {
                                CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.layout(); })();", null);
                            });
                        });


                    }
                    else if (heightDiff > (rootViewHeight * 0.15)) //Showing
                    {
                        Post(async () =>
                        {
                            try
                            {
                                int webviewBottomMargin = 0;

                                //Disable linear scroll quickbar, if enabled
                                if (WebShellSettings.EnableQuickBar)
                                {
                                    horScrollQuickBar.Visibility = ViewStates.Gone;
                                }

                                //if allowed to, show ad
                                if (WebShellSettings.ShowAds && CodeActivity.codeActivity.adView != null)
                                {
                                    webviewBottomMargin = webviewBottomMargin + CodeActivity.codeActivity.adView.Height;
                                }

                                RelativeLayout.LayoutParams webviewLayoutParams = (RelativeLayout.LayoutParams)CodeActivity.codeActivity.webview.LayoutParameters;
                                webviewLayoutParams.SetMargins(0, 0, 0, webviewBottomMargin);
                                CodeActivity.codeActivity.webview.LayoutParameters = webviewLayoutParams;
                            }
                            catch { }



                            CodeActivity.codeActivity.txtEditorInput.ClearFocus();
                            CodeActivity.codeActivity.webview.ClearFocus();

                            CodeActivity.codeActivity.btnCreateShortcut.Visibility = ViewStates.Visible;


                            CodeActivity.codeActivity.webview.Post(async() =>
                            {
                                try
                                {
                                    CodeActivity.codeActivity.btnCreateShortcut.Visibility = ViewStates.Gone;
                                    CodeActivity.codeActivity.OpenOptionsMenu();
                                    await Task.Delay(2);
                                    CodeActivity.codeActivity.CloseOptionsMenu();

                                    CodeActivity.codeActivity.webview.EvaluateJavascript("(function() { editor.layout(); })();", null);
                                } catch { }
                            });
                        });
                    }



                }
            } catch { }
        }


        private void ShowCustomEditorInput()
        {
            try
            {
                ((InputMethodManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.InputMethodService)).ShowSoftInput(this, ShowFlags.Forced);
            }
            catch { }
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            if(CrossCurrentActivity.Current.Activity is CodeActivity)
            {
                if (WebShellSettings.AllowEditorToControlInput)
                {
                    RequestFocus();
                    PostDelayed(() =>
                    {
                        try
                        {
                            ((InputMethodManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.InputMethodService)).ShowSoftInput(this, ShowFlags.Forced);
                        }
                        catch { }
                    }, 100);
                }
                else
                {
                    CodeActivity.codeActivity.FocusOnEditorInputField(null, null);
                    PostDelayed(() =>
                    {
                        try
                        {
                            ((InputMethodManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.InputMethodService)).ShowSoftInput(CodeActivity.codeActivity.txtEditorInput, ShowFlags.Forced);
                        }
                        catch { }
                    }, 125);
                }
            }
         
            if (WebShellSettings.UseUnmodifiedInputConnection)
            {
                IInputConnection conn = base.OnCreateInputConnection(outAttrs);
                //the flags here are WORKING FLAGS, DO NOT EDIT THEM 🤬
                //flags cause editor not to modify input. It's now RAW
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.ImeOptions |= ImeFlags.NoExtractUi;
                outAttrs.ImeOptions |= ImeFlags.NoFullscreen;
                return conn;
            }
            else if (WebShellSettings.UseAlternativeInputConnection)
            {
                //Alternative, hopefully will work better
                IInputConnection conn = base.OnCreateInputConnection(outAttrs);
                outAttrs.InputType &= ~InputTypes.TextFlagMultiLine; //unset multiline
                outAttrs.InputType &= ~InputTypes.TextVariationPersonName; //unset personname
                outAttrs.InputType &= ~InputTypes.TextFlagCapSentences; //unset capsentence

                outAttrs.InputType &= ~InputTypes.TextFlagMultiLine; //unset multiline
                outAttrs.InputType &= ~InputTypes.TextVariationPersonName; //unset personname
                outAttrs.InputType &= ~InputTypes.TextFlagCapSentences; //unset capsentence

                outAttrs.InputType |= InputTypes.ClassText; //set text class
                outAttrs.InputType |= InputTypes.TextFlagMultiLine;
                outAttrs.InputType |= InputTypes.TextFlagMultiLine;
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.ImeOptions |= ImeFlags.NoExtractUi;
                outAttrs.ImeOptions |= ImeFlags.NoFullscreen;
                return conn;
            }
            else
            {
                BaseInputConnection conn = new BaseInputConnection(this, false); //Base input connection = basic

                outAttrs.InputType &= ~InputTypes.TextFlagMultiLine; //unset multiline
                outAttrs.InputType &= ~InputTypes.TextVariationPersonName; //unset personname
                outAttrs.InputType &= ~InputTypes.TextFlagCapSentences; //unset capsentence

                outAttrs.InputType &= ~InputTypes.TextFlagMultiLine; //unset multiline
                outAttrs.InputType &= ~InputTypes.TextVariationPersonName; //unset personname
                outAttrs.InputType &= ~InputTypes.TextFlagCapSentences; //unset capsentence

                outAttrs.InputType |= InputTypes.ClassText; //set text class
                outAttrs.InputType |= InputTypes.TextFlagMultiLine;
                outAttrs.InputType |= InputTypes.TextFlagMultiLine;
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.InputType |= InputTypes.TextFlagNoSuggestions;
                outAttrs.ImeOptions |= ImeFlags.NoExtractUi;
                outAttrs.ImeOptions |= ImeFlags.NoFullscreen;
                return conn;
            }
        }
    }

    public class MyInputConnection : Android.Views.InputMethods.BaseInputConnection
    {
        public MyInputConnection(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public MyInputConnection(View targetView, bool fullEditor) : base(targetView, fullEditor)
        {
        }

        public override bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            if (beforeLength == 1 && afterLength == 0)
            {
                return base.SendKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del))
                        && base.SendKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Del));
            }

            return base.DeleteSurroundingText(beforeLength, afterLength);
        }
    }

    public class MyInputConnectionWrapper : InputConnectionWrapper
    {
        public static event OnKeyEventHandler OnKeyPress;
        public delegate void OnKeyEventHandler(object source, KeyEvent e);

        public MyInputConnectionWrapper(IInputConnection target, bool mutable) : base(target, mutable)
        {
        }

        protected MyInputConnectionWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            if (beforeLength == 1 && afterLength == 0)
            {
                return base.SendKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del))
                        && base.SendKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Del));
            }

            return base.DeleteSurroundingText(beforeLength, afterLength);
        }

        public override bool SendKeyEvent(KeyEvent ev)
        {
            OnKeyPress?.Invoke(this, ev);
            if (ev.KeyCode == Keycode.Del)
            {
                return MyWebView.con.SendKeyEvent(ev);
            }
            return base.SendKeyEvent(ev);
        }
    }
}
