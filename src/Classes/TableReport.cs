/*
 * Holds the display strings of one report row, read by ReportsAdapter.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace AndroidGesture.Classes
{
    public class TableReport
    {
        public String amount;
        public String docNo;
        public String accountOrItem;
        /// <summary>
        /// extra1 is not set by the constructor and stays null until a caller assigns it.
        /// </summary>
        public String date, extra1;

        public TableReport(String docNo, String date, String amount, String accountOrItem)
        {
            this.amount = amount;
            this.accountOrItem = accountOrItem;
            this.docNo = docNo;
            this.date = date;
        }
    }
}
