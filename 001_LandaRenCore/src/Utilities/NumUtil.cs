/*
 * Number helpers: a near-integer test, and a parser that expands page text such as "1-3,5" into 1,
 * 2, 3, 5.
 */
using System;
using System.Linq;

namespace LandaRen.Core.Utilities
{
    public static class NumUtil
    {
        public static bool IsInteger(this double inValue)
        {
            // Only values at or just above a whole number pass: 3.00005 floors to 3 (gap 0.00005),
            // but 2.99999 floors to 2 (gap 0.99999); values outside int range throw.
            if (Math.Abs(Convert.ToInt32(Math.Floor(inValue)) - inValue) < 0.0001)
                return true;
            else
                return false;
        }

        public static int[] ParsePageRange(string pageRange)
        {
            return pageRange.Split(',').SelectMany(GetRangeNumbers).ToArray();
        }

        private static int[] GetRangeNumbers(string range)
        {
            var ret = range.Split('-')
                           .Select(t => new string(t.Where(char.IsDigit).ToArray()))
                           .Where(t => !string.IsNullOrWhiteSpace(t))
                           .Select(t => int.Parse(t))
                           .ToArray();

            // "7" and "1-2-3" are returned as parsed, while "5-2" expands to 2 through 5.
            if (!ret.Length.Equals(2)) return ret;

            return Enumerable.Range(ret.Min(), ret.Max() + 1 - ret.Min()).ToArray();
        }
    }
}
