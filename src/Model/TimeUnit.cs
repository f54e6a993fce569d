using System;
using System.Globalization;

namespace AudioNote.Model
{
	/// <summary>
	/// Represents an moment or length of time.
	/// </summary>
	struct TimeUnit : IComparable<TimeUnit>
	{
		/// <summary>
		/// The only state. Every operator, comparison, hash and the stored RawValue work on this
		/// count of whole milliseconds.
		/// </summary>
		Int32 milliseconds;

		/// <summary>
		/// Gets a zero length (moment).
		/// </summary>
		public static TimeUnit Zero {
			get {
				// Same value as default(TimeUnit), since a new struct starts at 0 milliseconds.
				var result = new TimeUnit();
				result.milliseconds = 0;
				return result;
			}
		}
		
		/// <summary>
		/// Gets or sets the time in milliseconds. In theory, the native
		/// representation ought to be a 64-bit microseconds value or similar, but
		/// this is fairly useless as the audio is only stored as a compressed WAV anyway.
		/// </summary>
		/// <value>The milliseconds.</value>
		public Int32 Milliseconds { get { return this.milliseconds; } set { this.milliseconds = value; } }
		
		/// <summary>
		/// Gets the time in seconds.
		/// </summary>
		/// <value>The seconds.</value>
		public Double Seconds { get { return this.milliseconds / 1000.0; } }

		/// <summary>
		/// Gets the time in microseconds.
		/// </summary>
        /// <value>The microseconds.</value>
		public Int64 Microseconds { get { return (Int64) milliseconds * System.TimeSpan.MicrosecondsPerMillisecond; } }

		/// <summary>
		/// Gets the time as a System.TimeSpan object.
		/// </summary>
		/// <value>The system.TimeSpan</value>
		public System.TimeSpan TimeSpan { get { return new System.TimeSpan(Microseconds * System.TimeSpan.TicksPerMicrosecond); } }

		/// <summary>
		/// Gets value that's currently used to represent the timespan. Required for data-saving purposes.
		/// </summary>
		/// <value>The current storage value for the time span.</value>
		public Int32 RawValue { get { return this.milliseconds; } }
		
		/// <summary>
		/// Returns the value formatted as a string.
		/// </summary>
		/// <returns>Value formatted as a string.</returns>
		public override string ToString()
		{
			// Uses the current culture's decimal separator, so 1500 ms shows as "1.500 seconds" or
			// "1,500 seconds".
			return string.Format(CultureInfo.CurrentCulture, "{0:0.000} seconds", Seconds);
		}

		/// <summary>
		/// Gets the value that represents the time duration in the same way as RawValue. Required for data loading purposes. 
		/// </summary>
		/// <param name="value">The raw value.</param>
		public static TimeUnit FromRawValue(Int32 value)
		{
			var ret = new TimeUnit();
			ret.milliseconds = value;
			return ret;
		}
		
		/// <summary>
		/// Convert to a time unit from a number in milliseconds.
		/// </summary>
		/// <returns>The milliseconds.</returns>
		/// <param name="milliseconds">milliseconds</param>
		public static TimeUnit FromMilliseconds(Int32 milliseconds)
		{
			var ret = new TimeUnit();
			ret.milliseconds = milliseconds;
			return ret;
		}
		
		/// <summary>
		/// Convert from a fraction to a time unit.
		/// </summary>
		/// <returns>The fraction.</returns>
		/// <param name="numerator">Numerator.</param>
		/// <param name="denominator">Denominator.</param>
		public static TimeUnit FromSecondsFraction(Int64 numerator, Int64 denominator)
		{
			// Non-whole results are truncated toward zero. A zero denominator throws
			// DivideByZeroException from the Int64 division.
			TimeUnit ret = new TimeUnit();
			
			// Per-mille input is already milliseconds, so it is taken without scaling.
			if(denominator == 1000) {
				ret.milliseconds = (Int32)numerator;
			} else {
				// Whole seconds and remainder are scaled apart. For 7/4: seconds 1, remainder 3,
				// giving 1000 + 750 = 1750. For 1/3 the result is 333.
				var seconds = (Int32)(numerator / denominator);
				// The remainder takes the numerator's sign, so -7/4 gives -1000 + -750 = -1750.
				var remainder = (Int32)(numerator % denominator);
				
				ret.milliseconds = (Int32)((Double)seconds * 1000.0) + (Int32)((Double)remainder / (Double)denominator * 1000.0);
			}
			
			return ret;
		}
		
		/// <summary>
		/// Convert from a number of seconds to a time unit.
		/// </summary>
		/// <returns>The double.</returns>
		/// <param name="seconds">Seconds.</param>
		public static TimeUnit FromSecondsDouble(double seconds)
		{
			TimeUnit ret = new TimeUnit();
            // The cast truncates toward zero: 1.2345 s gives 1234 ms, and -1.2345 s gives -1234
            // ms.
            ret.milliseconds = (Int32) (seconds * 1000.0);
			return ret;
		}

		/// <summary>
		/// Converts from a System.TimeSpan.
		/// Note that because this implementation uses a 32-bit value, very large TimeSpans
		/// will be incorrectly represented if they exceed the capabilities of 32-bit milliseconds.
		/// </summary>
		/// <remarks>Note that because this implementation uses a 32-bit value, very large TimeSpans
		/// exceeding a few hours will be incorrectly represented.</remarks>
		/// <returns>The converted TimeSpan.</returns>
		/// <param name="timeSpan">The TimeSpan to convert.</param>
		public static TimeUnit FromTimeSpan(System.TimeSpan timeSpan)
		{
			var ret = new TimeUnit();
			// Any fraction of a millisecond is dropped toward zero.
			ret.milliseconds = (Int32)timeSpan.TotalMilliseconds;
			return ret;
		}
		
		/// <summary>
		/// Adds two TimeUnits objects together.
		/// </summary>
		/// <returns>The sum of the two time unit objects.</returns>
		/// <param name="a">The first time unit.</param>
		/// <param name="b">The second time unit.</param>
		public static TimeUnit operator + (TimeUnit a, TimeUnit b)
		{
			var ret = new TimeUnit();
			ret.milliseconds = a.milliseconds + b.milliseconds;
			return ret;
		}
		
		/// <summary>
		/// Subtracts a TimeUnit object from another.
		/// </summary>
		/// <returns>The difference between the two time unit objects.</returns>
		/// <param name="a">The first time unit.</param>
		/// <param name="b">The second time unit.</param>
		public static TimeUnit operator - (TimeUnit a, TimeUnit b)
		{
			var ret = new TimeUnit();
			ret.milliseconds = a.milliseconds - b.milliseconds;
			return ret;
		}
		
		/// <summary>
		/// Multiplies two TimeUnit objects together.
		/// </summary>
		/// <returns>The product of the two time unit objects.</returns>
		/// <param name="a">The first time unit.</param>
		/// <param name="b">The second time unit.</param>
		public static TimeUnit operator * (TimeUnit a, TimeUnit b)
		{
			var ret = new TimeUnit();
			ret.milliseconds = a.milliseconds * b.milliseconds;
			return ret;
		}
		
		/// <summary>
		/// Multiplies a TimeUnit object by an integer.
		/// </summary>
		/// <returns>The unit multiplied.</returns>
		/// <param name="a">The the time unit being mulitplied</param>
		/// <param name="b">A number to multiply by</param>
		public static TimeUnit operator * (TimeUnit a, Int32 b)
		{
			var ret = new TimeUnit();
			ret.milliseconds = a.milliseconds * b;
			return ret;
		}

		/// <summary>
		/// Multiplies an integer by a TimeUnit.
		/// </summary>
		/// <returns>The unit multiplied.</returns>
		/// <param name="a">A number to multiply by</param>
		/// <param name="b">The time unit being mulitplied</param>
		public static TimeUnit operator *(Int32 a, TimeUnit b)
		{
			var ret = new TimeUnit();
			ret.milliseconds = a * b.milliseconds;
			return ret;
		}
		
		/// <summary>
		/// Divides one TimeUnit object by another.
		/// </summary>
		/// <returns>The quotient of the division.</returns>
		/// <param name="a">The the dividend - the time unit being divided</param>
		/// <param name="b">The divisor - the number to divide by</param>
		public static double operator / (TimeUnit a, TimeUnit b)
		{
			// Gives a plain ratio: 1500 ms / 500 ms = 3.0. A zero divisor gives infinity or NaN
			// rather than an exception.
			return (double)a.milliseconds / (double)b.milliseconds;
		}

		/// <summary>
		/// Divides a TimeUnit object by an integer.
		/// </summary>
		/// <returns>The unit divided.</returns>
		/// <param name="a">The the dividend - the time unit being divided</param>
		/// <param name="b">The divisor - the number to divide by</param>
		public static TimeUnit operator / (TimeUnit a, Int32 b)
		{
			var ret = new TimeUnit();
			// Integer division truncates toward zero: 1999 ms / 2 = 999 ms. Dividing by 0 throws
			// DivideByZeroException.
			ret.milliseconds = a.milliseconds / b;
			return ret;
		}

		/// <summary>
		/// Calculates the modulus when dividing one time unit by another.
		/// </summary>
		/// <returns>The modulus.</returns>
		/// <param name="a">The the dividend - the time unit being divided</param>
		/// <param name="b">The divisor - the number to divide by</param>
		public static TimeUnit operator % (TimeUnit a, TimeUnit b)
		{
			var ret = new TimeUnit();
			// The sign follows the dividend: -1500 ms % 1000 ms = -500 ms. A zero divisor throws
			// DivideByZeroException.
			ret.milliseconds = a.milliseconds % b.milliseconds;
			return ret;
		}

        // Equality

        /// <summary>
        /// Tests for equality between two TimeUnits.
        /// </summary>
        /// <returns>True if the two TimeUnits are equal, false otherwise.</returns>
        /// <param name="a">The first TimeUnit.</param>
        /// <param name="b">The second TimeUnit.</param>
        public static Boolean operator == (TimeUnit a, TimeUnit b)
		{
			// Equal exactly when the millisecond counts match, the same rule Equals, GetHashCode
			// and CompareTo use.
			return a.Equals(b);
		}

        /// <summary>
        /// Tests for inequality between two TimeUnits.
        /// </summary>
        /// <returns>True if the two TimeUnits are not equal, false otherwise.</returns>
        /// <param name="a">The first TimeUnit.</param>
        /// <param name="b">The second TimeUnit.</param>
        public static Boolean operator != (TimeUnit a, TimeUnit b)
		{
			return (!a.Equals(b));
		}

        // Comparison operators

        /// <summary>
        /// Tests if one TimeUnit is less than another.
        /// </summary>
        /// <returns>True if the first TimeUnit is less than the second.</returns>
        /// <param name="a">The first TimeUnit.</param>
        /// <param name="b">The second TimeUnit.</param>
        public static Boolean operator < (TimeUnit a, TimeUnit b)
		{
			return (a.milliseconds < b.milliseconds);
		}

        /// <summary>
        /// Tests if one TimeUnit is greater than another.
        /// </summary>
        /// <returns>True if the first TimeUnit is greater than the second.</returns>
        /// <param name="a">The first TimeUnit.</param>
        /// <param name="b">The second TimeUnit.</param>
        public static Boolean operator > (TimeUnit a, TimeUnit b)
		{
			return (a.milliseconds > b.milliseconds);
		}

        /// <summary>
        /// Tests if one TimeUnit is less than or equal to another.
        /// </summary>
        /// <returns>True if the first TimeUnit is less than or equal to the second.</returns>
        /// <param name="a">The first TimeUnit.</param>
        /// <param name="b">The second TimeUnit.</param>
        public static Boolean operator <= (TimeUnit a, TimeUnit b)
		{
			return (a.milliseconds <= b.milliseconds);
		}

        /// <summary>
        /// Tests if one TimeUnit is greater than or equal to another.
        /// </summary>
        /// <returns>True if the first TimeUnit is greater than or equal to the second.</returns>
        /// <param name="a">The first TimeUnit.</param>
        /// <param name="b">The second TimeUnit.</param>
        public static Boolean operator >= (TimeUnit a, TimeUnit b)
		{
			return (a.milliseconds >= b.milliseconds);
		}

		// Comparing

		/// <summary>
		/// Checks whether a TimeUnit is greater than another and retrieves the greater.
		/// </summary>
		/// <returns>The larger of the two values.</returns>
		/// <param name="a">The first TimeUnit.</param>
		/// <param name="b">The second TimeUnit.</param>
		public static TimeUnit Max (TimeUnit a, TimeUnit b)
		{
			// On a tie b is returned, which holds the same value as a.
			if (a > b)
				return a;
			else
				return b;
		}

		/// <summary>
		/// Checks whether a TimeUnit is less than another and retrieves the smaller.
		/// </summary>
		/// <returns>The smaller of the two values.</returns>
		/// <param name="a">The first TimeUnit.</param>
		/// <param name="b">The second TimeUnit.</param>
		public static TimeUnit Min (TimeUnit a, TimeUnit b)
		{
			if (a < b)
				return a;
			else
				return b;
		}

        // Object overrides

        /// <summary>
        /// Test if an object is the same as this TimeUnit.
        /// </summary>
        /// <returns>True if the object is equal to the current value.</returns>
        /// <param name="obj">The object to check</param>
        public override Boolean Equals (Object obj)
		{
			// Anything that is not a TimeUnit, including null, is unequal.
			if (obj is TimeUnit) {
				return ((TimeUnit)obj).milliseconds == this.milliseconds;
			}
			return false;
		}

        /// <summary>
        /// Return an absolute value of this TimeUnit.
        /// </summary>
        /// <returns></returns>
        public TimeUnit Abs()
        {
            // Math.Abs throws OverflowException for Int32.MinValue milliseconds.
            return FromRawValue(Math.Abs(RawValue));
        }

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code.</returns>
		public override int GetHashCode ()
		{
			return this.milliseconds.GetHashCode();
		}

        // IComparable
		/// <summary>Compares this instance to an other TimeUnit object.</summary>
		/// <param name="other">A TimeUnit object to compare to.</param>
		public int CompareTo(TimeUnit other)
		{
			// Same order as the < and > operators, so sorting agrees with them.
			return milliseconds.CompareTo(other.milliseconds);
		}
	}
}
