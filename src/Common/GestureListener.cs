/*
 * Turns a double tap seen by a GestureDetector into the OnDoubleTapPerformed event, handing the
 * tap's MotionEvent to any subscriber.
 */
using Android.Views;

namespace WebShell.Common
{
    class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        public delegate void MotionEventHandler(MotionEvent e);
        public event MotionEventHandler OnDoubleTapPerformed;

        /// <summary>
        /// Returns true even when nothing is subscribed, so the detector treats every double tap as
        /// consumed.
        /// </summary>
        public override bool OnDoubleTap(MotionEvent e)
        {
            if(OnDoubleTapPerformed != null)
            {
                OnDoubleTapPerformed(e);
            }
            return true;
        }
    }
}
