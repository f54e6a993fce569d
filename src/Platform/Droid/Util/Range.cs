using System;
using System.Collections.Generic;

namespace AudioNote.Platform.Droid.Util
{
    /// <summary>
    /// Models a range of values, implemented here as a pair of values
    /// indicating the minimum and a maximum for the range
    /// </summary>
    internal class Range<T> where T : IComparable<T>
    {
        /// <summary>
        /// Gets or sets the minimum value of the range
        /// </summary>
        /// <value>The minimum.</value>
        public T Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum value for the range
        /// </summary>
        /// <value>The max value.</value>
        public T Max { get; set; }

        public Range()
        {
        }

        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public Range(Range<T> range)
        {
            Min = range.Min;
            Max = range.Max;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a valid range. False 
        /// indicates that the range's minimum value is greater than or equal to
        /// its maximum value.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool IsValid()
        {
            // The comparison is strict, so Min equal to Max, as in [5,5), is invalid.
            if (Min.CompareTo(Max) < 0)
            {
                return true;
            }
            return false;
        }

        public override string ToString ()
		{
			return "Range Valid: " + IsValid() + "    Min: " + Min + "    Max: " + Max;
		}
	}

    /// <summary>
    /// Compares a range and a range
    /// 
    /// Compares two ranges x and y: returns -1 if x is "less than" y,
    /// 0 if x falls within y,
    /// 1 if x is "greater than" y
    /// </summary>
    internal class RangeComparer<T> : IRangeComparer<T> where T : IComparable<T>
    {

        /// <summary>
        /// Compares against a single value v: returns -1 if v < from,
        /// 0 if from <= v < to,
        /// 1 if v >= to
        /// </summary>
        /// <returns>The compare.</returns>
        /// <param name="range">Range.</param>
        /// <param name="val">Value.</param>
        public int Compare(Range<T> range, T val)
        {
            // The range is half-open [Min, Max). With Min 0 and Max 10, a value of 0 gives 0 and a
            // value of 10 gives 1.
            if (val.CompareTo(range.Min) < 0)
            {
                return -1;
            }
            else if (val.CompareTo(range.Max) >= 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        #region IComparer implementation

        /// <summary>
        /// Each bound is compared separately. [0,10) vs [5,15) gives -1, but [0,10) vs [2,8) gives
        /// 0 because one range contains the other.
        /// </summary>
        public int Compare(Range<T> x, Range<T> y)
        {
            if (x.IsValid() && y.IsValid())
            {
                if (x.Min.CompareTo(y.Min) < 0 && x.Max.CompareTo(y.Max) < 0)
                    return -1;
                else if (x.Min.CompareTo(y.Min) > 0 && x.Max.CompareTo(y.Max) > 0)
                    return 1;
                else
                    return 0;
            }

            // If either range is invalid, only the minimums decide the order.
            return x.Min.CompareTo(y.Min);
        }

        #endregion
    }
}
