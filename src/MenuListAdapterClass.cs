/*
 * Fills a list with menu rows built from parallel arrays of text and image ids, reusing each row's
 * view holder, and reports the chosen row's text through actionMenuSelected.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;

namespace AndroidGesture
{
    class MenuListAdapterClass : BaseAdapter<string>
    {
        private readonly Activity context;
        private readonly string[] menuTexts;
        /// <summary>
        /// menuTexts sets Count, and menuImages is read at the same positions, so it must be at
        /// least as long as menuTexts.
        /// </summary>
        private readonly int[] menuImages;

        public event Action<string> actionMenuSelected;

        public MenuListAdapterClass(Activity context, string[] menuTexts, int[] menuImages)
        {
            this.context = context;
            this.menuTexts = menuTexts;
            this.menuImages = menuImages;
        }

        public override string this[int position]
        {
            get { return menuTexts[position]; }
        }

        public override int Count
        {
            get { return menuTexts.Length; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            // A recycled view whose Tag is not a MenuListViewHolderClass is treated like no view
            // at all, and a fresh row is inflated.
            MenuListViewHolderClass holder = view == null ? null : view.Tag as MenuListViewHolderClass;
            if (holder == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.MenuRow, null);
                holder = new MenuListViewHolderClass();
                holder.txtMnuText = view.FindViewById<TextView>(Resource.Id.txtMnuText);
                holder.ivMenuImg = view.FindViewById<ImageView>(Resource.Id.ivMenuImg);
                holder.initialize(view);
                view.Tag = holder;
            }
            holder.txtMnuText.Text = menuTexts[position];
            holder.ivMenuImg.SetImageResource(menuImages[position]);
            // The click callback is replaced on every bind, so a recycled row reports the text of
            // the position it now shows, not the position it was first inflated for.
            holder.viewClicked = () => actionMenuSelected?.Invoke(menuTexts[position]);
            return view;
        }
    }
}
