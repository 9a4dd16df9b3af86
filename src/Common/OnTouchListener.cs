/*
 * Follows a finger through down, move and up events to tell a tap from a drag. It raises Click
 * when the finger lifts, unless the finger moved while down. It returns false for every event, so
 * the view still handles the touch itself.
 */
using System;
using Android.Views;

namespace WebShell.Common
{
    public class OnTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public event EventHandler Click;
        public static int FINGER_RELEASED = 0;
        public static int FINGER_TOUCHED = 1;
        public static int FINGER_DRAGGING = 2;
        public static int FINGER_UNDEFINED = 3;

        /// <summary>
        /// Starts as released: Down then Up raises Click, while Down, Move, Up ends as a drag and
        /// raises no Click.
        /// </summary>
        private int fingerState = FINGER_RELEASED;

        public bool OnTouch(View view, MotionEvent motionEvent)
        {
            switch (motionEvent.Action)
            {
                case MotionEventActions.Down:
                    // A Down that arrives before the previous Up marks the state undefined; a
                    // later Up still raises Click, because only dragging suppresses it.
                    if (fingerState == FINGER_RELEASED)
                        fingerState = FINGER_TOUCHED;
                    else
                        fingerState = FINGER_UNDEFINED;
                    break;

                case MotionEventActions.Up:
                    if (fingerState != FINGER_DRAGGING)
                    {
                        fingerState = FINGER_RELEASED;
                        Click?.Invoke(this, EventArgs.Empty);
                    }
                    else if (fingerState == FINGER_DRAGGING)
                        fingerState = FINGER_RELEASED;
                    else
                        fingerState = FINGER_UNDEFINED;
                    break;

                case MotionEventActions.Move:
                    if (fingerState == FINGER_TOUCHED || fingerState == FINGER_DRAGGING)
                        fingerState = FINGER_DRAGGING;
                    else
                        fingerState = FINGER_UNDEFINED;
                    break;

                // Any other action, such as a cancel, makes the state undefined.
                default:
                    fingerState = FINGER_UNDEFINED;
                    break;
            }
            return false;
        }
    }
}
