/*
 * Linear RecyclerView layout manager that reports vertical scrolling as impossible, so items lay
 * out normally but the list never scrolls vertically itself.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;

namespace WebShell.Common
{
    public class LinearLayoutManagerNoScroll : LinearLayoutManager
    {
        public LinearLayoutManagerNoScroll(Context context) : base(context)
        {
        }

        public LinearLayoutManagerNoScroll(Context context, int orientation, bool reverseLayout) : base(context,
            orientation, reverseLayout)
        {
        }

        public LinearLayoutManagerNoScroll(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// Used by the Xamarin.Android runtime when wrapping an existing Java instance.
        /// </summary>
        protected LinearLayoutManagerNoScroll(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// RecyclerView consults this before handling vertical drags and flings.
        /// </summary>
        public override bool CanScrollVertically()
        {
            return false;
        }
    }
}
