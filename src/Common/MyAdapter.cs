/*
 * Adapter that builds one row view per Entry, showing its name and icon; positions index the same
 * list handed to the base ArrayAdapter.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace WebShell.Common
{
    class MyAdapter : ArrayAdapter
    {
        private Context c;
        private int resource;
        private List<Entry> entries;
        private LayoutInflater inflater;

        public MyAdapter(Context context, int resource, List<Entry> entries) : base(context, resource, entries)
        {
            this.c = context;
            this.resource = resource;
            this.entries = entries;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Looked up on the first call and cached for later rows.
            if (inflater == null)
            {
                inflater = (LayoutInflater)c.GetSystemService(Context.LayoutInflaterService);
            }

            // Recycled rows arrive non-null and are reused; new rows are inflated without
            // attaching, since the list adds them itself.
            if (convertView == null)
            {
                convertView = inflater.Inflate(resource, parent, false);
            }

            TextView txt = convertView.FindViewById<TextView>(Resource.Id.name_txt);
            txt.Text = entries[position].Name;

            MyHolder holder = new MyHolder(convertView);
            holder.NameTxt = txt;
            // Icon is used as a drawable resource id.
            holder.Img.SetImageResource(entries[position].Icon);
            return convertView;
        }
    }
}
