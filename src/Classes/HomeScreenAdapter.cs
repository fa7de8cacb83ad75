/*
 * Binds a list of TableItem rows to list rows, filling three text views per row from the list
 * passed in by the caller; the adapter holds that same list object, so later changes to it show up
 * on the next redraw.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AndroidGesture.Classes
{
    class HomeScreenAdapter : BaseAdapter<TableItem>
    {
        private List<TableItem> items;
        private Activity context;

        public HomeScreenAdapter(Activity context, List<TableItem> items)
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The position doubles as the row id, so ids change when the list order changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override TableItem this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            // A recycled convertView already has the row layout, so only its texts and text
            // directions are reset below.
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.TableHomeScreen, null);
            // Field names do not follow the view ids: item fills PostingDate, unit fills
            // DocumentNo and qty fills Amount.
            view.FindViewById<TextView>(Resource.Id.PostingDate).Text = item.item;
            view.FindViewById<TextView>(Resource.Id.DocumentNo).Text = item.unit;
            view.FindViewById<TextView>(Resource.Id.Amount).Text = item.qty;

            view.FindViewById<TextView>(Resource.Id.PostingDate).TextDirection = Android.Views.TextDirection.RtlLocale;
            view.FindViewById<TextView>(Resource.Id.DocumentNo).TextDirection = Android.Views.TextDirection.RtlLocale;
            view.FindViewById<TextView>(Resource.Id.Amount).TextDirection = Android.Views.TextDirection.RtlLocale;

            return view;
        }
    }
}
