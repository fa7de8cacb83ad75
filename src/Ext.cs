/*
 * Converts any object to int, decimal or float by parsing its ToString text with the current
 * culture, returning 0 for null or for text that does not parse.
 */
using Android.Content;

using System;

namespace AndroidGesture
{
    public static class Ext
    {
        public static int ToInt(this object o)
        {
            int i = 0;
            try
            {
                // Example: "42 " gives 42, while "12.5" gives 0 because int parsing rejects a
                // decimal point.
                if (o != null)
                    int.TryParse(o.ToString(), out i);
            }
            catch (Exception)
            {
            }
            return i;

        }
        public static decimal ToDecimal(this object o)
        {
            decimal i = 0;
            try
            {
                if (o != null)
                    decimal.TryParse(o.ToString(), out i);
            }
            catch (Exception)
            {
            }
            return i;
        }
        public static float ToFloat(this object o)
        {
            float i = 0;
            try
            {
                if (o != null)
                    float.TryParse(o.ToString(), out i);
            }
            catch (Exception)
            {
            }
            return i;

        }


    }
}
