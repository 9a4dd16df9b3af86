/*
 * Looks up a row view's name text and icon image views once, so callers can set them directly.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
namespace WebShell.Common
{
    class MyHolder
    {
        public TextView NameTxt;
        public ImageView Img;

        public MyHolder(View v)
        {
            NameTxt = v.FindViewById<TextView>(Resource.Id.name_txt);
            Img = v.FindViewById<ImageView>(Resource.Id.icon_img);
        }
    }
}
