/*
 * Shows TableReport rows and filters them by document number. The full list lives in items,
 * exposed as AllItems, while MatchItems holds the latest filter result; the indexer, Count and
 * GetView read MatchItems when it is set and the full list otherwise. The nested filter builds
 * matches off the UI thread in PerformFiltering, then PublishResults stores them and asks the list
 * to redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace AndroidGesture.Classes
{
    class ReportsAdapter : BaseAdapter<TableReport>, IFilterable
    {
        private List<TableReport> items;
        private Activity context;

        private class TableReportFilter : Filter
        {
            private readonly ReportsAdapter _adapter;

            public TableReportFilter(ReportsAdapter adapter)
            {
                _adapter = adapter;
            }

            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                FilterResults returnObj = new FilterResults();
                var results = new List<TableReport>();
                // AllItems is set in the constructor, so it is null only when the adapter was
                // built with a null list; the current matches then become the full list.
                if (_adapter.AllItems == null)
                    _adapter.AllItems = _adapter.MatchItems;
                // A null constraint returns results with no Values, which PublishResults turns
                // into a null MatchItems, so every item is shown.
                if (constraint == null)
                    return returnObj;

                // Matching is a case-insensitive substring test, so "12" keeps document numbers
                // containing 123 or 512 but not 130, and an empty constraint keeps every row.
                if (_adapter.AllItems != null && _adapter.AllItems.Any())
                    // Compare constraint to all document numbers lowercased. 
                    // If they are contained they are added to results.
                    results.AddRange(
                        _adapter.AllItems.Where(
                            t => t.docNo.ToLower().Contains
                                (constraint.ToString().ToLower())));

                // Matches are wrapped in a JavaList so they can pass through the Java
                // FilterResults object and be cast back in PublishResults.
                returnObj.Values = new JavaList<TableReport>(results);
                returnObj.Count = results.Count;

                constraint.Dispose();
                return returnObj;
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                // The matches are shown until the next filtering; no constraint shows all items.
                _adapter.MatchItems = results.Values == null ? null : ((JavaList<TableReport>)results.Values).ToList();
                _adapter.NotifyDataSetChanged();

                // Releases the resources used by the Java object.
                constraint.Dispose();
                results.Dispose();
            }
        }

        /// <summary>
        /// Null means no filter is active; only PublishResults sets it.
        /// </summary>
        public List<TableReport> MatchItems;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override TableReport this[int position]
        {
            get { return (MatchItems ?? items)[position]; }
        }

        public override int Count
        {
            get { return (MatchItems ?? items).Count; }
        }

        public List<TableReport> AllItems
        {
            get { return items; }
            set { items = value; }
        }

        public Filter Filter { get; private set; }

        public ReportsAdapter(Activity context, List<TableReport> items)
        {
            this.context = context;
            this.items = items;
            // The filter holds a reference to this adapter, so it writes straight into this
            // instance's MatchItems.
            Filter = new TableReportFilter(this);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reading through the indexer keeps the displayed row in step with the filtered list.
            var item = this[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.TableRow, null);
            // Field names do not follow the view ids: amount fills Heading, date fills textView2,
            // docNo textView1, accountOrItem Amount and extra1 textView3.
            view.FindViewById<TextView>(Resource.Id.Heading).Text = item.amount;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = item.date;
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.docNo;
            view.FindViewById<TextView>(Resource.Id.Amount).Text = item.accountOrItem;
            view.FindViewById<TextView>(Resource.Id.textView3).Text = item.extra1;

            view.FindViewById<TextView>(Resource.Id.Heading).TextDirection = Android.Views.TextDirection.RtlLocale;
            view.FindViewById<TextView>(Resource.Id.textView2).TextDirection = Android.Views.TextDirection.RtlLocale;
            view.FindViewById<TextView>(Resource.Id.Amount).TextDirection = Android.Views.TextDirection.RtlLocale;
            view.FindViewById<TextView>(Resource.Id.textView1).TextDirection = Android.Views.TextDirection.RtlLocale;
            view.FindViewById<TextView>(Resource.Id.textView3).TextDirection = Android.Views.TextDirection.RtlLocale;
            return view;
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }
    }
}
