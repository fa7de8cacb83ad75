// Stand-in for the AVLoadingIndicatorView binding (a plain view).
using Android.Content;
using Android.Views;

namespace Com.Wang.Avi
{
    public class AVLoadingIndicatorView : View
    {
        public AVLoadingIndicatorView(Context context) : base(context) { }
    }
}
