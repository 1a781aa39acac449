using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace LandaRen.Core.Utilities
{
    /// <summary>
    /// Lenient conversions. Most methods return a default instead of throwing on null, empty or
    /// unparsable input.
    /// </summary>
    public static class Change
    {
        /// <summary>
        /// Utility method that determines if the value is an Integer
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsInteger(this string data)
        {
            int n;
            // Uses the current culture and integer style, so null, "1.0" and "1,000" all give
            // false.
            return int.TryParse(data, out n);
        }

        /// <summary>
        /// Utility method that determines if the value is a Double
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsNumeric(this string data)
        {
            double retNum;

            // NumberStyles.Any with invariant culture accepts signs, exponents, thousands
            // separators and surrounding whitespace. Both "1,000" and "1e3" count as numeric.
            return Double.TryParse(
                Convert.ToString(data),
                NumberStyles.Any,
                NumberFormatInfo.InvariantInfo,
                out retNum);
        }

        /// <summary>
        /// Utility method for all of the Convert ToBool methods
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool ToBool(this object o)
        {
            // DBNull gives true here, not false.
            if (o == DBNull.Value)
                return true;

            // Only strings are interpreted. A boxed bool or int becomes null through "as string",
            // so a boxed false or 0 also returns true.
            return ToBool(o as string, true);
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Boolean
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ToBool(this int value)
        {
            // Any non-zero value is true.
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Extension method for converting a string to a bool
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool ToBool(this string s)
        {
            return ToBool(s, true);
        }

        /// <summary>
        /// Utility method for all of the Convert ToBool methods
        /// </summary>
        /// <param name="o"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool ToBool(object o, bool defaultValue)
        {
            if (o == DBNull.Value)
                return defaultValue;

            // Non-string objects arrive as null and return defaultValue.
            return ToBool(o as string, defaultValue);
        }

        /// <summary>
        /// Extension method for converting a string to a bool
        /// </summary>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool ToBool(this string s, bool defaultValue)
        {
            if (string.IsNullOrEmpty(s))
                return defaultValue;

            // Numbers are tried before words, and any integer other than 0 is true, so "2" and
            // "-1" give true.
            int n;

            //Since an Integer should be the result we try that first
            if (Int32.TryParse(s, out n))
                return n != 0;

            //See if the string representation is a boolean
            if (String.Compare(s, "yes", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(s, "y", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(s, "on", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(s, "t", StringComparison.OrdinalIgnoreCase) == 0)
                return true;

            if (String.Compare(s, "no", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(s, "n", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(s, "off", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(s, "f", StringComparison.OrdinalIgnoreCase) == 0)
                return false;

            //Try to parse the string as a bool            
            try
            {
                // Boolean.Parse accepts "true" or "false" in any case, with surrounding
                // whitespace. Anything else falls back to defaultValue.
                return Boolean.Parse(s);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts a string to a Color
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static Color ToColor(string c)
        {
            //See if the value is a named color like black, red, yellow
            Color rv = Color.FromName(c);

            //If the value is not a color name then see if it is an integer and make the color
            if (rv.ToArgb() == 0)
                rv = Color.FromArgb(Convert.ToInt32(c, 16));

            // An unknown name makes FromName return ARGB 0, which triggers the hex fallback. The
            // hex must include alpha: "FFFF0000" is opaque red, while "FF0000" gives alpha 0. Text
            // that is not hex throws FormatException.
            return rv;
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Double
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static double ToDouble(this string s)
        {
            return ToDouble(s, 0.0);
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Double
        /// </summary>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double ToDouble(this string s, double defaultValue)
        {
            // null plus string.Empty is "", so this test catches both null and empty. Whitespace
            // goes on to Parse and ends at defaultValue.
            if (s + string.Empty == string.Empty)
                return defaultValue;

            try
            {
                // This uses the current culture, unlike the invariant culture in IsNumeric, so the
                // two can disagree on separators. "1,5" is 15 under invariant rules but 1.5 in a
                // culture that uses a decimal comma.
                return Double.Parse(s, NumberStyles.Any);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Extension method that converts the value passed in to a Guid
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Guid ToGuid(this string s)
        {
            try
            {
                // Null or malformed input lands in the catch. Guid.Empty therefore means either no
                // usable value or a real empty Guid.
                return new Guid(s);
            }
            catch
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Extension method that converts the value passed in to a Guid
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static Guid ToGuid(this object o)
        {
            //Check to see if the object is a Guid
            if (o is Guid)
                return (Guid)o;

            //Check to see if the object is a string and then convert
            string s = o as string;
            // Only Guid and string are handled. Any other type, including null, gives Guid.Empty.
            if (s != null)
                return ToGuid(s);

            //Just return the empty guid if no conversion
            return Guid.Empty;
        }

        /// <summary>
        /// Utility method that converts the value passed in to an Integer, or returns 0
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int ToInt(this object s)
        {
            // Other objects go through ToString, so a boxed 5 gives 5. A boxed 3.7 becomes "3.7"
            // and returns 0.
            if (s == null || s == DBNull.Value)
            {
                return 0;
            }

            return ToInt(s.ToString(), 0);
        }

        /// <summary>
        /// Utility method that converts the value passed in to an Integer
        /// </summary>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int ToInt(this object s, int defaultValue)
        {
            if (s == null || s == DBNull.Value)
            {
                return defaultValue;
            }

            return ToInt(s.ToString(), defaultValue);
        }

        /// <summary>
        /// Utility method that converts the value passed in to an Integer
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int ToInt(this string s)
        {
            return ToInt(s, 0);
        }

        /// <summary>
        /// Utility method that converts the value passed in to an Integer
        /// </summary>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int ToInt(this string s, int defaultValue)
        {
            if (s + string.Empty == string.Empty)
            {
                return defaultValue;
            }

            try
            {
                // NumberStyles.Any allows a decimal point only when the fractional digits are
                // zero. "3.00" gives 3, while "3.7" and out-of-range values throw and return
                // defaultValue. "1,000" gives 1000 in a culture that uses a thousands comma.
                return Int32.Parse(s, NumberStyles.Any);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Long
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static long ToLong(this string s)
        {
            return ToLong(s, 0L);
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Long
        /// </summary>
        /// <param name="s"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static long ToLong(this string s, long defaultValue)
        {
            if (s + string.Empty == string.Empty)
                return defaultValue;

            try
            {
                // Same rules as ToInt, over the Int64 range.
                return Int64.Parse(s, NumberStyles.Any);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Nullable Bool
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool? ToNullableBool(this string data)
        {
            bool n;
            // Only "true" or "false", in any case, parse. Unlike ToBool, "1" or "yes" give null.
            if (bool.TryParse(data, out n))
                return n;
            else
                return null;
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Nullable Double
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double? ToNullableDouble(this string data)
        {
            double n;
            // Default float style in the current culture. Null or unparsable input gives null
            // rather than 0.
            if (Double.TryParse(data, out n))
                return n;
            else
                return null;
        }

        /// <summary>
        /// Utility method that converts the value passed in to a Nullable integer
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int? ToNullableInt(this string data)
        {
            int n;
            // Integer style only, so "1,000" gives null here while ToInt returns 1000.
            if (int.TryParse(data, out n))
                return n;
            else
                return null;
        }

        public static int? ToNullableInt(this object s)
        {
            // Returns null only for null or DBNull. An unparsable value such as "abc" yields 0,
            // not null.
            if (s == null || s == DBNull.Value)
            {
                return null;
            }

            return ToInt(s.ToString(), 0);
        }

        /// <summary>
        /// Utility method that strips all non-numeric characters from a string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ToNumeric(this string data)
        {
            if (string.IsNullOrEmpty(data))
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                string c = data.Substring(i, 1);

                // Only single digit characters pass, so signs, separators and decimal points are
                // dropped. "-1.5" becomes "15" and "(555) 123-4567" becomes "5551234567".
                if (c.IsNumeric())
                    sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
