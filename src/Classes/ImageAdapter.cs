/*
 * Supplies an AbsListView with one image per entry of a fixed table of drawable ids, building
 * 85-pixel square ImageViews and reusing recycled ones. The table's length sets the item count,
 * and its order sets which picture appears at each position.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Java.Lang;

namespace AndroidGesture.Classes
{
    public class ImageAdapter : BaseAdapter
    {
        private Context context;
        /// <summary>
        /// Twenty-two entries with several drawables repeated; position n shows thumbIds[n], so
        /// reordering or removing entries shifts every later picture.
        /// </summary>
        private int[] thumbIds = { Resource.Drawable.cashsales,
            Resource.Drawable.salesorder,
              Resource.Drawable.higherorderinfo,
              Resource.Drawable.cashposorder,
              Resource.Drawable.salesinvoice,
              Resource.Drawable.cashsalesreturnproduct,
              Resource.Drawable.customers,
              Resource.Drawable.customerslog ,
              Resource.Drawable.agingreport,
              Resource.Drawable.vendorcardstatement ,
              Resource.Drawable.vendors,
              Resource.Drawable.vendorcardstatement,
              Resource.Drawable.customerslog,
              Resource.Drawable.salesinvoice,
              Resource.Drawable.home , Resource.Drawable.salesorder,
              Resource.Drawable.higherorderinfo,
              Resource.Drawable.cashposorder,
              Resource.Drawable.cashsalesreturnproduct,
              Resource.Drawable.customers,
              Resource.Drawable.customerslog ,
              Resource.Drawable.customers
        };

        public ImageAdapter(Context c)
        {
            context = c;
        }

        public override int Count
        {
            get { return thumbIds.Length; }
        }

        /// <summary>
        /// No item object or distinct id is given, so callers can only rely on the position itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        // create a new ImageView for each item referenced by the Adapter
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView;
            if (convertView == null)
            {  // if it's not recycled, initialize some attributes
                imageView = new ImageView(context);
                // Size, crop and padding are set only on new views; a recycled view keeps them and
                // just receives a new image.
                imageView.LayoutParameters = new AbsListView.LayoutParams(85, 85);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetPadding(8, 8, 8, 8);
            }
            else
            {
                imageView = (ImageView)convertView;
            }

            // Positions 0 to 21 index the table directly.
            imageView.SetImageResource(thumbIds[position]);
            return imageView;
        }
    }
}
