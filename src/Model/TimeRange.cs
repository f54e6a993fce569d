using System;
using System.Globalization;

namespace AudioNote.Model
{
	/// <summary>
	/// Represents a time range measured in floating-point seconds.
	/// </summary>
	struct TimeRange: IComparable<TimeRange>, ICloneable
	{
		TimeUnit start, end;
		
		/// <summary>
		/// Gets the start time.
		/// </summary>
		public TimeUnit Start { get { return this.start; } }

		/// <summary>
		/// Gets the end time.
		/// </summary>
		public TimeUnit End { get { return this.end; } }

		/// <summary>
		/// Gets the length of the range.
		/// </summary>
		public TimeUnit Length { get { return this.end - this.start; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Model.TimeRange"/> struct.
		/// </summary>
		/// <param name="start">Start.</param>
		/// <param name="end">End.</param>
		public TimeRange(TimeUnit start, TimeUnit end)
		{
			this.start = start;
			// The end is clamped to at least start, so Length is never negative. For example,
			// start 5s and end 3s gives the empty range 5-5s.
			this.end = TimeUnit.Max(start, end);
		}

		/// <summary>
		/// Formats this instance as a string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			// The current culture is used, so the decimal separator varies by locale. Up to three
			// decimals are shown, e.g. 1.5 to 2.25 gives "1.5-2.25s".
			return string.Format(CultureInfo.CurrentCulture, "{0:0.###}-{1:0.###}s", this.start.Seconds, this.end.Seconds);
		}
		
		/// <summary>
		/// Equality implementation.
		/// </summary>
		/// <returns><c>true</c>, if this instance equals <c>otherObj</c>.</returns>
		/// <param name="otherObj">Other object.</param>
		public override Boolean Equals (Object otherObj)
		{
			if(otherObj is TimeRange) {
				TimeRange otherRange = (TimeRange)otherObj;
				return (otherRange.Start == this.Start && otherRange.End == this.End);
			}
			return false;
		}
		
		/// <summary>
		/// Checks whether the range contains a specified time.
		/// </summary>
		/// <returns>If the time is contained within the range, <c>true</c></returns>
		/// <param name="time">Time.</param>
		public Boolean Contains(TimeUnit time)
		{
			// The range is half-open: the start is included and the end excluded. An empty range
			// therefore contains no time.
			return (time >= this.start && time < this.end);
		}
		
		/// <summary>
		/// Checks whether the range contains another range.
		/// </summary>
		/// <returns><c>true</c>, if the range contains the specified one, <c>false</c> otherwise.</returns>
		/// <param name="otherRange">Other range.</param>
		public Boolean Contains(TimeRange otherRange)
		{
            // The other start must be inside the half-open range, while its end may equal End. So
            // 2-5 contains 2-5, but does not contain the empty range 2-2, since that end is not
            // past Start.
            var startInRange = Contains(otherRange.Start);
            var endInRange = otherRange.End > Start && otherRange.End <= End;
            return startInRange && endInRange;
		}
		
		/// <summary>
		/// Checks whether the range overlaps another range.
		/// </summary>
		/// <returns><c>true</c>, if this range overlaps the specified one, <c>false</c> otherwise.</returns>
		/// <param name="otherRange">Other range.</param>
		public Boolean Overlaps(TimeRange otherRange)
		{
			Boolean ret = false;
			
			// Both ends are inclusive, unlike Contains. Ranges that only touch, such as 0-2 and
			// 2-4, count as overlapping.
			if (this.Start <= otherRange.End && otherRange.Start <= this.End)
				ret = true;
				
			return ret;
		}
		
		/// <summary>
		/// Compares one TimeRange to another.
		/// </summary>
		/// <param name="other">Other time range.</param>
		public int CompareTo(TimeRange other)
		{
			// Only starts are compared, so 1-2 and 1-9 compare as 0 even though Equals is false.
			return this.Start.CompareTo(other.Start);
		}

		/// <summary>
		/// Copies this instance.
		/// </summary>
		public object Clone()
		{
			// The values already satisfy end >= start, so the constructor's clamp leaves them
			// unchanged. The copy is returned boxed.
			return new TimeRange(this.Start, this.End);
		}
	}
}
