/*
 * Holds the three display strings of one home-screen row.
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
    public class TableItem
    {
        public String item;
        public String unit;
        public String qty;

        /// <summary>
        /// The Heading argument is stored in the item field.
        /// </summary>
        public TableItem(String Heading, String unit, String qty)
        {
            this.item = Heading;
            this.unit = unit;
            this.qty = qty;
        }
    }
}
