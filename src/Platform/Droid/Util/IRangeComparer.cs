/*
 * Compares ranges with each other, and compares a range against a single value.
 */
using System;
using System.Collections.Generic;

namespace AudioNote.Platform.Droid.Util
{
	internal interface IRangeComparer<T> : IComparer<Range<T>> where T : IComparable<T>
	{
		int Compare(Range<T> range, T val);
	}
}
