// Stand-in for Android.Widget: the widgets, adapters, toasts and filters the app uses.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        internal override ViewGroup.LayoutParams NewLayoutParams(int w, int h) => new LayoutParams(w, h);
        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        internal override ViewGroup.LayoutParams NewLayoutParams(int w, int h) => new LayoutParams(w, h);
        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        internal override ViewGroup.LayoutParams NewLayoutParams(int w, int h) => new LayoutParams(w, h);
        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } }

    public class TextView : View
    {
        string text = "";
        internal string Hint;
        public TextView(Context context) : base(context) { }
        public string Text
        {
            get => text;
            set { text = value ?? ""; TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text)); }
        }
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal override void PerformClick() { Checked = !Checked; base.PerformClick(); }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

    public class ImageView : View
    {
        internal int ImageResource;
        public ImageView(Context context) : base(context) { }
        public void SetImageResource(int resId) => ImageResource = resId;
        /// <summary>
        /// The scale type is ignored in this stub, while on Android it sets how the image is
        /// resized to fit the view.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public enum ScaleType { CenterCrop }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.Boxed(this[position]);
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly IList<T> objects;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; resource = textViewResourceId; this.objects = objects; }
        /// <summary>
        /// The drop-down layout is ignored in this stub, while Android's ArrayAdapter keeps it for
        /// the rows of an open spinner list.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.Boxed(objects[position]);
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? Device.Inflate(context, resource, null);
            // With this constructor, Android needs the inflated view itself to be a TextView and
            // throws IllegalStateException otherwise; this stub also takes the first TextView
            // among its descendants and throws InvalidOperationException.
            var text = view as TextView ?? Device.Descendants(view).Find(v => v is TextView) as TextView
                ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = objects[position]?.ToString();
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        public AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= DataChanged;
                adapter = value;
                if (adapter != null) adapter.Changed += DataChanged;
                AdapterSet();
            }
        }

        internal virtual void AdapterSet() => DataChanged();
        internal virtual void DataChanged() { }
        /// <summary>
        /// Past the last position this stub returns null, while Android checks only for a missing
        /// adapter or a negative position and passes larger ones to the adapter.
        /// </summary>
        public Java.Lang.Object GetItemAtPosition(int position) => adapter == null || position < 0 || position >= adapter.Count ? null : adapter.GetItem(position);

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        internal void RaiseItemClick(View view, int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, adapter.GetItemId(position)));
        internal void RaiseItemSelected(View view, int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, adapter.GetItemId(position)));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id) { TargetView = targetView; Position = position; Id = id; }
            public View TargetView { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        bool layoutPending;
        public AbsListView(Context context) : base(context) { }
        internal override ViewGroup.LayoutParams NewLayoutParams(int w, int h) => new LayoutParams(w, h);

        // Rows are (re)built from the adapter in a posted layout pass, as Android does.
        internal override void DataChanged()
        {
            if (layoutPending) return;
            layoutPending = true;
            Device.PostUi(() =>
            {
                layoutPending = false;
                Children.Clear();
                // Every row is built here, always with a null convertView, unlike Android's
                // ListView, which asks only for visible rows and hands back recycled views.
                for (int i = 0; Adapter != null && i < Adapter.Count; i++) AddView(Adapter.GetView(i, null, this));
            }, Context);
        }

        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public class ListView : AbsListView { public ListView(Context context) : base(context) { } }

    public class Spinner : AdapterView
    {
        internal int Selected = -1;
        int reported = -1;
        bool checkPending;
        public Spinner(Context context) : base(context) { }

        internal override void AdapterSet()
        {
            reported = -1;
            Selected = Adapter != null && Adapter.Count > 0 ? 0 : -1;
            ScheduleCheck();
        }

        public void SetSelection(int position) { Selected = position; ScheduleCheck(); }
        public int SelectedItemPosition => Selected;

        // ItemSelected is raised from the posted layout pass, once, for the final selection.
        void ScheduleCheck()
        {
            if (checkPending) return;
            checkPending = true;
            Device.PostUi(() =>
            {
                checkPending = false;
                if (Selected == reported || Adapter == null || Selected < 0 || Selected >= Adapter.Count) return;
                reported = Selected;
                RaiseItemSelected(Adapter.GetView(Selected, null, this), Selected);
            }, Context);
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        Context context;
        string text;
        // As on Android, only a thread with a looper (here the UI thread) can make a toast.
        public static Toast MakeText(Context context, string text, ToastLength duration) => Device.OnUiThread
            ? new Toast { context = context, text = text }
            : throw new Java.Lang.RuntimeException("Can't toast on a thread that has not called Looper.prepare()");
        /// <summary>
        /// The duration given to MakeText is dropped, while on Android it sets how long the toast
        /// stays on screen.
        /// </summary>
        public void Show() => Device.AddToast(text, context);
    }

    public class FilterResults : Java.Lang.Object
    {
        public int Count { get; set; }
        public Java.Lang.Object Values { get; set; }
    }

    public abstract class Filter : Java.Lang.Object
    {
        /// <summary>
        /// Unlike Android's Filter, this stub has no public filter call that runs PerformFiltering
        /// and then PublishResults.
        /// </summary>
        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }
}
